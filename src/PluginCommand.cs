/*
 * Describes one command that a plug-in registers: names, command and component-class IDs, a
 * default-application flag, a scope, and an optional program ID and device-template name. The
 * primary constructor checks the scope and the values that scope requires before storing anything.
 * The other five overloads only cast integer IDs to the enums and may supply null for the program
 * ID and template name. Because of that, the short overloads always throw when given a
 * device-template or LonMark-object scope. A constructed command has passed the check, but its
 * public fields can be reassigned afterwards.
 */
using System;
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Configuration data for a plugin command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PluginCommand
    {
        #region Public Fields

        /// <summary>
        /// Name of the command
        /// </summary>
        public string Name;

        /// <summary>
        /// Details about the command
        /// </summary>
        public string Description;

        /// <summary>
        /// Command ID for executing with LNS SDK 
        /// </summary>
        public EnumCommandIds CommandId;

        /// <summary>
        /// Device type which is taken here LCA::LonMark, LCA::LonMark External.
        /// </summary>
        public EnumClassIds ComponentClassId;

        /// <summary>
        /// Registration status
        /// </summary>
        public bool DefaultAppFlag;

        /// <summary>
        /// Scope in which this command can execute
        /// </summary>
        public ComponentAppScope Scope;

        /// <summary>
        /// Program ID of device template to use when executing commands with LNS SDK.
        /// </summary>
        public string ProgramId;

        /// <summary>
        /// Name of the device template used to execute commands with LNS SDK.
        /// </summary>
        public string DeviceTemplateName;

        #endregion Public Fields

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        /// <param name="programId">The program id.</param>
        /// <param name="deviceTemplateName">Name of the device template.</param>
        public PluginCommand(
            string name,
            string description,
            EnumCommandIds commandId,
            EnumClassIds componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope,
            string programId,
            string deviceTemplateName
            )
        {
            // Validation runs before any field is set, so a failed check throws before anything is
            // stored.
            switch (scope)
            {
                case ComponentAppScope.DeviceTemplate:      /* A specific device template (programId, progName) */
                case ComponentAppScope.LonMarkObject:      /* All devices of a LonMark type */
                    // IsNullOrEmpty rejects an empty string the same as null, and both are
                    // reported as ArgumentNullException. The program ID is checked first, so when
                    // both values are missing the exception names programId.
                    if (string.IsNullOrEmpty(programId))
                    {
                        throw new ArgumentNullException("programId");
                    }
                    // Reached only with a usable programId, so this check fails only on a missing
                    // template name.
                    if (string.IsNullOrEmpty(deviceTemplateName))
                    {
                        throw new ArgumentNullException("deviceTemplateName");
                    }
                    break;
                case ComponentAppScope.ObjectServer:       /* Nothing to execute in, so no program ID */
                case ComponentAppScope.System:       /* Nothing to execute in, so no program ID */
                    // These scopes accept any programId and deviceTemplateName, null included, and
                    // store them unchanged.
                    break;
                default:
                    // Any other scope is rejected, including an integer cast to ComponentAppScope
                    // that matches none of the listed cases.
                    throw new ArgumentOutOfRangeException("scope");
            }

            this.Name = name;
            this.Description = description;
            // Command and class IDs get no range check; the integer overloads cast directly, so an
            // int that names no EnumCommandIds member is still stored.
            this.CommandId = commandId;
            this.ComponentClassId = componentClassId;
            this.DefaultAppFlag = defaultAppFlag;
            this.Scope = scope;
            // For the two template scopes these are non-empty here; for ObjectServer and System
            // they may be null or anything the caller passed.
            this.ProgramId = programId;
            this.DeviceTemplateName = deviceTemplateName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        public PluginCommand(
            string name,
            string description,
            EnumCommandIds commandId,
            EnumClassIds componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope
            )
            : this(name, description, commandId, componentClassId, defaultAppFlag, scope,
                null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        /// <param name="programId">The program id.</param>
        /// <param name="deviceTemplateName">Name of the device template.</param>
        public PluginCommand(
            string name,
            string description,
            int commandId,
            short componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope,
            string programId,
            string deviceTemplateName
            )
            : this(name, description, (EnumCommandIds)commandId, (EnumClassIds)componentClassId, defaultAppFlag, scope,
                programId, deviceTemplateName)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        public PluginCommand(
            string name,
            string description,
            int commandId,
            short componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope
            )
            : this(name, description, (EnumCommandIds)commandId, (EnumClassIds)componentClassId, defaultAppFlag, scope,
                null, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        /// <param name="programId">The program id.</param>
        /// <param name="deviceTemplateName">Name of the device template.</param>
        public PluginCommand(
            string name,
            string description,
            int commandId,
            EnumClassIds componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope,
            string programId,
            string deviceTemplateName
            )
            : this(name, description, (EnumCommandIds)commandId, componentClassId, defaultAppFlag, scope,
                programId, deviceTemplateName)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="componentClassId">The component class id.</param>
        /// <param name="defaultAppFlag">if set to <c>true</c> [default application flag].</param>
        /// <param name="scope">The scope.</param>
        public PluginCommand(
            string name,
            string description,
            int commandId,
            EnumClassIds componentClassId,
            bool defaultAppFlag,
            ComponentAppScope scope
            )
            : this(name, description, (EnumCommandIds)commandId, componentClassId, defaultAppFlag, scope,
                null, null)
        {
        }
        #endregion Construction
    }
}

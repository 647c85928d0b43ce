/*
 * Bundles one command request into a single value for execution: command ID, component class,
 * object name and the object it acts on.
 */
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Facilitates passing data to <see cref="Garmetec.LNS.Plugin.Main.Execute(Garmetec.LNS.Plugin.PluginAction)"/> method.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PluginAction
    {
        #region Public Fields
        /// <summary>
        /// Command ID
        /// </summary>
        public EnumCommandIds CommandId;

        /// <summary>
        /// Component class ID
        /// </summary>
        public EnumClassIds ComponentClassId;

        /// <summary>
        /// Object name
        /// </summary>
        public string ObjectName;

        /// <summary>
        /// LonMark Object, Device templates, network variable type, etc, etc.
        /// </summary>
        public object LcaObject;

        public PluginAction(EnumCommandIds commandId, EnumClassIds componentClassId, string objectName, object lcaObject)
        {
            // Values are stored as given; LcaObject may be any object, including null.
            this.CommandId = commandId;
            this.ComponentClassId = componentClassId;
            this.ObjectName = objectName;
            this.LcaObject = lcaObject;
        }
        /// <summary>
        /// componentClassId is narrowed to short before the enum cast, so in an unchecked context
        /// only its low 16 bits survive; for example, 65537 becomes 1.
        /// </summary>
        public PluginAction(int commandId, int componentClassId, string objectName, object lcaObject)
            : this((EnumCommandIds)commandId, (EnumClassIds)(short)componentClassId, objectName, lcaObject)
        {
        }
        #endregion
    }
}

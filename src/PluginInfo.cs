/*
 * Holds the registration description of one plug-in component: names, description, required
 * version, scope, three feature settings and the type used as its factory. The constructors chain
 * from shortest to longest, each supplying the values it lacks, and only the longest assigns
 * fields. The seven-argument form marks all three features Unsupported, and the ten-argument form
 * names PluginFactoryBase itself as the factory type. All fields are public and stay writable
 * after construction.
 */
using System;
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Plugin component configuration information.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PluginInfo
    {
        #region Public Fields

        /// <summary>
        /// Name of plugin
        /// </summary>
        public string PluginName;

        /// <summary>
        /// Plugin detail description
        /// </summary>
        public string Description;

        /// <summary>
        /// Minimum SMNP CLA version required by plugin
        /// </summary>
        public string LcaVersion;

        /// <summary>
        /// The name of the manufacturer of the component.
        /// </summary>
        public string ManufacturerName;

        /// <summary>
        /// The name of the actual component.  This name
        /// cannot contain spaces and should be unique within the manufacturer
        /// (i.e., if a component plugs into both the LNS Network Manager
        /// and here LNS utility it will have the same name in both).
        /// </summary>
        public string Name;

        /// <summary>
        /// The scope in which this component applies, after
        /// which it will no longer be activated or displayed.
        /// </summary>
        public ComponentAppScope Scope;

        /// <summary>
        /// Basic plugin version number
        /// </summary>
        public string Version;

        /// <summary>
        /// Indicates whether the component supports multiple object instances
        /// </summary>
        public Feature MultiObject;

        /// <summary>
        /// Indicates whether the component supports a single instance of the object
        /// </summary>
        public Feature SingleInstance;

        /// <summary>
        /// Indicates whether the plugin implementation starts Server and Network
        /// </summary>
        public Feature Prelaunch;

        /// <summary>
        /// Implements plugin factory. Must extend <see cref="Garmetec.LNS.Plugin.PluginFactoryBase"/> class.
        /// </summary>
        /// <seealso cref="System.Activator.CreateInstance"/>
        public Type PluginFactoryType;

        #endregion Public Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginInfo"/> class.
        /// </summary>
        /// <param name="pluginName">The name of the plugin.</param>
        /// <param name="description">The description.</param>
        /// <param name="lcaVersion">The LCA version.</param>
        /// <param name="manufacturerName">Name of the manufacturer.</param>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="version">The version.</param>
        public PluginInfo(
            string pluginName,
            string description,
            string lcaVersion,
            string manufacturerName,
            string name,
            ComponentAppScope scope,
            string version
            )
            : this(pluginName, description, lcaVersion, manufacturerName, name, scope, version,
            Feature.Unsupported, Feature.Unsupported, Feature.Unsupported)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginInfo"/> class.
        /// </summary>
        /// <param name="pluginName">The name of the plugin.</param>
        /// <param name="description">The description.</param>
        /// <param name="lcaVersion">The LCA version.</param>
        /// <param name="manufacturerName">Name of the manufacturer.</param>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="version">The version.</param>
        /// <param name="multiObject">The multi object.</param>
        /// <param name="singleInstance">The single instance.</param>
        /// <param name="prelaunch">The prelaunch.</param>
        public PluginInfo(
            string pluginName,
            string description,
            string lcaVersion,
            string manufacturerName,
            string name,
            ComponentAppScope scope,
            string version,
            Feature multiObject,
            Feature singleInstance,
            Feature prelaunch
            )
            : this(pluginName, description, lcaVersion,
                manufacturerName, name, scope, version,
                multiObject, singleInstance, prelaunch, typeof(PluginFactoryBase))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginInfo"/> class.
        /// </summary>
        /// <param name="pluginName">The name of the plugin.</param>
        /// <param name="description">The description.</param>
        /// <param name="lcaVersion">The LCA version.</param>
        /// <param name="manufacturerName">Name of the manufacturer.</param>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="version">The version.</param>
        /// <param name="multiObject">The multi object.</param>
        /// <param name="singleInstance">The single instance.</param>
        /// <param name="prelaunch">The prelaunch.</param>
        /// <param name="pluginFactoryType">Type of the plugin factory.</param>
        public PluginInfo(
            string pluginName,
            string description,
            string lcaVersion,
            string manufacturerName,
            string name,
            ComponentAppScope scope,
            string version,
            Feature multiObject,
            Feature singleInstance,
            Feature prelaunch,
            Type pluginFactoryType
            )
        {
            // Every argument is copied as given; nothing here rejects null or empty strings.
            this.PluginName = pluginName;
            this.Description = description;
            // LcaVersion and Version stay plain strings; no parsing or comparison happens here.
            this.LcaVersion = lcaVersion;
            this.ManufacturerName = manufacturerName;
            // Name is stored as given, even if it contains spaces, which its field description
            // rules out.
            this.Name = name;
            // Scope is stored without the range check that PluginCommand applies to its own scope.
            this.Scope = scope;
            this.Version = version;
            // With the seven-argument constructor, MultiObject, SingleInstance and Prelaunch all
            // arrive as Feature.Unsupported.
            this.MultiObject = multiObject;
            this.SingleInstance = singleInstance;
            this.Prelaunch = prelaunch;
            // With the shorter constructors this is PluginFactoryBase itself; a type passed in is
            // stored without checking that it extends PluginFactoryBase.
            this.PluginFactoryType = pluginFactoryType;
        }

        #endregion Construction
    }
}

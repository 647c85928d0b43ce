/*
 * Pairs a plug-in's implementing type with its COM class ID, program ID and PluginInfo
 * configuration, so they travel together as one record.
 */
using System;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Associates a plugin type with its COM class ID, program ID and configuration.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PluginTypeInfo
    {
        #region Public Fields

        /// <summary>
        /// Type implementing the plugin
        /// </summary>
        public Type tPlugin;

        /// <summary>
        /// COM class ID of the plugin
        /// </summary>
        public string ClassId;

        /// <summary>
        /// COM program ID of the plugin
        /// </summary>
        public string sProgId;

        /// <summary>
        /// Plugin configuration information
        /// </summary>
        public PluginInfo info;

        #endregion Public Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginTypeInfo"/> class.
        /// </summary>
        /// <param name="tPlugin">Type implementing the plugin.</param>
        /// <param name="sClsId">COM class ID.</param>
        /// <param name="sProgId">COM program ID.</param>
        /// <param name="info">Plugin configuration information.</param>
        public PluginTypeInfo(Type tPlugin, string sClsId, string sProgId, PluginInfo info)
        {
            // Each argument is stored as given; nothing ties the IDs to the type or rejects null,
            // and the public fields stay writable.
            this.tPlugin = tPlugin;
            this.ClassId = sClsId;
            this.sProgId = sProgId;
            this.info = info;
        }

        #endregion Construction
    }
}

namespace Garmetec.LNS.Plugin.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garmetec.LNS.Plugin.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string IDS_ERR_BAD_PLUGIN
        {
            get { return ResourceManager.GetString("IDS_ERR_BAD_PLUGIN", resourceCulture); }
        }

        internal static string IDS_ERR_COMMAND_NOT_SUPPORTED
        {
            get { return ResourceManager.GetString("IDS_ERR_COMMAND_NOT_SUPPORTED", resourceCulture); }
        }

        internal static string IDS_ERR_NO_INTERFACE
        {
            get { return ResourceManager.GetString("IDS_ERR_NO_INTERFACE", resourceCulture); }
        }

        internal static string IDS_ERR_NO_PLUGINS
        {
            get { return ResourceManager.GetString("IDS_ERR_NO_PLUGINS", resourceCulture); }
        }

        internal static string IDS_ERR_NOT_IMPLEMENTED
        {
            get { return ResourceManager.GetString("IDS_ERR_NOT_IMPLEMENTED", resourceCulture); }
        }

        internal static string IDS_ERR_PLUGIN_INCOMPLETE
        {
            get { return ResourceManager.GetString("IDS_ERR_PLUGIN_INCOMPLETE", resourceCulture); }
        }

        internal static string IDS_ERR_PROP_NOW_READONLY_FORMAT
        {
            get { return ResourceManager.GetString("IDS_ERR_PROP_NOW_READONLY_FORMAT", resourceCulture); }
        }

        internal static string IDS_ERR_SCOPE_INVALID
        {
            get { return ResourceManager.GetString("IDS_ERR_SCOPE_INVALID", resourceCulture); }
        }

        internal static string IDS_ERR_SCOPE_NOT_SUPPORTED
        {
            get { return ResourceManager.GetString("IDS_ERR_SCOPE_NOT_SUPPORTED", resourceCulture); }
        }

        internal static string IDS_LNS_APPLICATION_NAME
        {
            get { return ResourceManager.GetString("IDS_LNS_APPLICATION_NAME", resourceCulture); }
        }

        internal static string IDS_THREAD_NAME_GARBAGE
        {
            get { return ResourceManager.GetString("IDS_THREAD_NAME_GARBAGE", resourceCulture); }
        }

        internal static string IDS_THREAD_NAME_SERVER
        {
            get { return ResourceManager.GetString("IDS_THREAD_NAME_SERVER", resourceCulture); }
        }
    }
}

using System;
using System.Reflection;
using System.Windows.Forms;

namespace Garmetec.LNS.Plugin
{
    public class PluginFormBase : System.Windows.Forms.Form
    {
        private PluginObjectBase _Plugin;

        public PluginObjectBase Plugin
        {
            get
            {
                return _Plugin;
            }

            internal set
            {
                _Plugin = value;
            }
        }

        public PluginFormBase() : base()
        {
            PluginFramework.Debug("PluginFormBase created. (TID: {0})", PluginServerBase.GetCurrentThreadId());

            // force the handle to be allocated (HACK!)
            // after subclassing a control in the designer,
            // this may be a problem.
            IntPtr hWnd = Handle;
        }

        ~PluginFormBase()
        {
            Dispose(false);

            PluginFramework.Debug("PluginFormBase destroyed.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Plugin != null)
                {
                    // set backlink reference to null
                    Plugin.PluginForm = null;

                    // free the weak reference, whether there or not
                    Plugin = null;
                }
            }

            // allow base class to clean itself up
            base.Dispose (disposing);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            PluginFramework.Debug("PluginFormBase attempting to close ({0}).", e.CloseReason);

            if (Plugin != null && Plugin.MultiUse)
            {
                // Multi-use PlugIns share a single form instance: do not dispose this 
                // form, rather, just hide it.

                PluginFramework.Info("Hiding plug-in form.");

                Hide();
                Plugin = null;

                // cancel the close request
                e.Cancel = true;
            }
            else
            {
                base.OnFormClosing(e);
            }
        }

        // Called when a plug-in is activated.
        protected virtual void ActivatePlugin()
        {
            return;
        }

        // Called by base plug-in object to get properties from the form
        internal object GetProperty (string sPropertyName)
        {
            PluginFramework.Debug("PluginFormBase.GetProperty({0}) called on thread {1}.",
                                  sPropertyName, PluginServerBase.GetCurrentThreadId());

            if (InvokeRequired)
            {
                GetPropertyDelegate d = new GetPropertyDelegate(GetProperty);
                return Invoke(d, new object[] {sPropertyName});
            }
            else
            {
                Type t = this.GetType();
                PropertyInfo pi = t.GetProperty(sPropertyName);

                if (pi == null)
                {
                    PluginFramework.Error("Failed to find public property: {0}!", sPropertyName);
                    return null;
                }

                return pi.GetValue(this, null);
            }
        }

        // Called by base plug-in object to set properties on the form
        internal void SetProperty (string sPropertyName, object value)
        {            
            PluginFramework.Debug("PluginFormBase.SetProperty({0}) called on thread {1}.",
                                  sPropertyName, PluginServerBase.GetCurrentThreadId());

            if (InvokeRequired)
            {
                SetPropertyDelegate d = new SetPropertyDelegate(SetProperty);
                Invoke(d, new object[] {sPropertyName, value});
            }
            else
            {
                Type t = this.GetType();
                PropertyInfo pi = t.GetProperty(sPropertyName);

                if (pi == null)
                {
                    PluginFramework.Error("Failed to find public property: {0}!", sPropertyName);
                    return;
                }

                pi.SetValue(this, value, null);
            }
        }

        // Called by base plug-in object to call methods on the form
        internal void CallMethod (string sMethodName, params object[] parameters)
        {
            PluginFramework.Debug("PluginFormBase.CallMethod({0}) called on thread {1}.",
                                 sMethodName, PluginServerBase.GetCurrentThreadId());

            if (InvokeRequired)
            {
                // marshal the call if coming from another thread
                
                CallMethodDelegate d = new CallMethodDelegate(CallMethod);
                Invoke(d, new object[] { sMethodName, parameters});
            }
            else
            {
                Type t = this.GetType();
                
                // capture the parameter types
                Type[] paramTypes = new Type[parameters.Length];

                int index = 0;
                foreach (object obj in parameters)
                {
                    paramTypes[index++] = obj.GetType();
                }

                // locate the desired form-specific method
                MethodInfo mi = t.GetMethod(sMethodName,
                                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy,
                                            null,
                                            paramTypes,
                                            null);
                if (mi == null)
                {
                    PluginFramework.Error("Failed to find public method: {0}!", sMethodName);
                    return;
                }

                // invoke the form-specific method
                mi.Invoke(this, parameters);
            }
        }


        // If some base class wants to cause the plugin to be activated, this methid should be called
        public void ActivatePlugin(PluginObjectBase plugin)
        {
            Plugin = plugin;
            ActivatePlugin();
        }

        // Private definitions for overriding method calls
        delegate void CallMethodDelegate(string sMethodName, params object[] parameters);
        delegate object GetPropertyDelegate (string sPropertyName);
        delegate void SetPropertyDelegate(string sPropertyName, object value);

    }
}

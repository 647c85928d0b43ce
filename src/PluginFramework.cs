/*
 * Sends the framework's diagnostic messages to one TraceSource named "LnsPluginFramework" at four
 * severity levels, each with a plain-message and a format-string overload, always with event id 0.
 * PluginServerBase flushes and closes this source when the server stops. The nested Registration
 * class adds and removes the LNS Plug-Ins component category under HKEY_CLASSES_ROOT when the
 * assembly is registered or unregistered for COM, as RegisterCOM and UnregisterCOM do.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Garmetec.LNS.Plugin
{

    [ComVisible(false)]
    public class PluginFramework
    {
        internal static TraceSource FrameworkTrace = new TraceSource("LnsPluginFramework");
        internal static TraceSwitch TraceLevel = new TraceSwitch("TraceLevel", "LNS Plug-In Framework");

        /// <summary>
        /// Conditional("TRACE") removes the calls themselves, including evaluation of their
        /// arguments, from any calling code compiled without TRACE, so none of these wrappers may
        /// carry side effects that callers rely on.
        /// </summary>
        [Conditional("TRACE")]
        internal static void Debug(string message)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Verbose, 0, message);
        }

        [Conditional("TRACE")]
        internal static void Debug(string format, params object[] args)
        {
            // The args array goes to TraceEvent unchanged, and TraceEvent fills the numbered
            // placeholders in format with it.
            FrameworkTrace.TraceEvent(TraceEventType.Verbose, 0, format, args);
        }

        [Conditional("TRACE")]
        internal static void Info(string message)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Information, 0, message);
        }

        [Conditional("TRACE")]
        internal static void Info(string format, params object[] args)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Information, 0, format, args);
        }

        [Conditional("TRACE")]
        internal static void Warning(string message)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Warning, 0, message);
        }

        [Conditional("TRACE")]
        internal static void Warning(string format, params object[] args)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        [Conditional("TRACE")]
        internal static void Error(string message)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Error, 0, message);
        }

        [Conditional("TRACE")]
        internal static void Error(string format, params object[] args)
        {
            FrameworkTrace.TraceEvent(TraceEventType.Error, 0, format, args);
        }

        /// <summary>
        /// My activation and registration definitions
        /// </summary>
        [Guid("8b8cb212-f9aa-3840-ac6b-13f1deeb9ae7")]
        [ComVisible(true)]
        public class Registration
        {
            // The LNS Plug-Ins Category Id
            public const string CATID_LnsPlugin = "{EE7131DD-AF66-4E4C-9394-8445627C9910}";

            /// <summary>
            /// Runs during COM registration of the assembly; the category key is shared by every
            /// plug-in, so rerunning it just rewrites the same value.
            /// </summary>
            [ComRegisterFunction]
            static void RegisterFramework(Type tClass)
            {
                // Add the LNS Plug-Ins Category to the 'Component Categories' key
                RegistryKey catKey = Registry.ClassesRoot.CreateSubKey("Component Categories\\" + CATID_LnsPlugin);

                // If no key is returned, the method logs the failure and stops, leaving the
                // category without a name.
                if (catKey == null)
                {
                    PluginFramework.Error("Failed to register the LNS Plug-Ins Component Category '{0}'", CATID_LnsPlugin);
                    return;
                }

                // Add a localized name for the category
                catKey.SetValue("409", "Garmetec LNS Plug-Ins");
                // The value name is the hexadecimal locale id of the description, as COM category
                // names use.
                catKey.Close();

                PluginFramework.Info("Registered the LNS Plug-Ins Component Category '{0}'", CATID_LnsPlugin);
            }

            /// <summary>
            /// DeleteSubKey is passed false, so removing a category that is already gone does not
            /// throw and unregistering twice is harmless.
            /// </summary>
            [ComUnregisterFunction]
            static void UnregisterFramework(Type tClass)
            {
                // Remove the LNS Plug-Ins Category from the 'Component Categories' key
                Registry.ClassesRoot.DeleteSubKey("Component Categories\\" + CATID_LnsPlugin, false);

                PluginFramework.Info("Unregistered the LNS Plug-Ins Component Category '{0}'", CATID_LnsPlugin);
            }
        }
    }
}

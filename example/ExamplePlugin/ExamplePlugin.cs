/*
 * Declares the example plug-in as the assembly's only COM-exposed class, because the assembly-wide
 * ComVisible(false) is overridden here alone. It has a fixed CLSID and ProgId, one shared
 * PluginInfo, two commands, and a form of its own for each instance.
 */
using System.Runtime.InteropServices;
using Garmetec.LNS.Plugin;

[assembly: ComVisible(false)]

namespace Garmetec.LNS.Example
{
    /// <summary>
    /// The example plug-in: Browse on an application device, Monitor on a network variable.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B7C2A4E-3D1F-4E8A-9C6B-2F0A1D3E4B57")]
    [ProgId("Garmetec.ExamplePlugin")]
    public class ExamplePlugin : PluginObjectBase
    {
        private static readonly PluginInfo s_PluginInfo = new PluginInfo(
            "Garmetec Example Plug-In", "Browses devices and monitors network variables.", "3.20",
            "Garmetec", "ExamplePlugin", ComponentAppScope.ObjectServer, "1.0");

        /// <summary>
        /// Each command targets a different class at a different scope. Browse is for an
        /// application device at object-server scope. Monitor is for a network variable at system
        /// scope.
        /// </summary>
        private static readonly PluginCommand[] s_Commands = new PluginCommand[]
        {
            new PluginCommand("Example Browser", "Browses an application device.",
                EnumCommandIds.Browse, EnumClassIds.AppDevice, false, ComponentAppScope.ObjectServer),
            new PluginCommand("Example Monitor", "Monitors a network variable.",
                EnumCommandIds.Monitor, EnumClassIds.NetworkVariable, false, ComponentAppScope.System)
        };

        /// <summary>
        /// Static, so the description can be read from the type without creating a plug-in object.
        /// </summary>
        public static PluginInfo PluginInfo
        {
            get { return s_PluginInfo; }
        }

        /// <summary>
        /// A new form per instance, so two plug-in objects never share a window or its list.
        /// </summary>
        public ExamplePlugin()
        {
            PluginForm = new ExampleForm();
        }

        public override PluginCommand[] PluginCommands
        {
            get { return s_Commands; }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Threading;
using Garmetec.LNS.Plugin;

namespace Garmetec.LNS.Plugin.Tests
{
    /// <summary>
    /// A plug-in as a program builds one: Browse on an app device at object-server scope, Monitor
    /// on a network variable at system scope.
    /// </summary>
    [ComVisible(true)]
    [Guid("0E3F5C11-7A42-4B9D-8E21-6C5D4B3A2F10")]
    public class TestPlugin : PluginObjectBase
    {
        public static PluginInfo PluginInfo
        {
            get
            {
                return new PluginInfo("Garmetec Test Plug-In", "Tests the framework.", "3.20", "Garmetec",
                    "TestPlugin", ComponentAppScope.ObjectServer, "1.5");
            }
        }

        public static readonly PluginCommand Browser = new PluginCommand("Browser", "Browses a device.",
            EnumCommandIds.Browse, EnumClassIds.AppDevice, true, ComponentAppScope.ObjectServer);

        public static readonly PluginCommand Monitor = new PluginCommand("Monitor", "Monitors a variable.",
            EnumCommandIds.Monitor, EnumClassIds.NetworkVariable, false, ComponentAppScope.System);

        public PluginCommand[] Commands = new PluginCommand[] { Browser, Monitor };

        public int Activations;

        public override PluginCommand[] PluginCommands
        {
            get { return Commands; }
        }

        public override void ActivatePlugin()
        {
            Activations++;
        }

        /// <summary>
        /// Creates a plug-in through its class factory, as the host does, and releases the COM
        /// reference (Mono keeps an object reachable while the thread that released it lives).
        /// </summary>
        public static TestPlugin Create(IClassFactory factory)
        {
            Guid iid = typeof(ILnsPlugin).GUID;
            IntPtr unknown;
            factory.CreateInstance(IntPtr.Zero, ref iid, out unknown);
            TestPlugin plugin = (TestPlugin)Marshal.GetObjectForIUnknown(unknown);
            Thread release = new Thread(delegate() { Marshal.Release(unknown); });
            release.Start();
            release.Join();
            return plugin;
        }

        public static TestPlugin Create()
        {
            TestServer server = new TestServer();
            server.Extract(typeof(TestPlugin));
            return Create(new PluginFactoryBase(server.PluginTypes[0]));
        }
    }

    /// <summary>
    /// A plug-in program's server, serving TestPlugin.
    /// </summary>
    public class TestServer : PluginServerBase
    {
        public void Start(params string[] args)
        {
            StartPluginServer(args, new Type[] { typeof(TestPlugin) });
        }

        public void Extract(params Type[] types)
        {
            ExtractPluginInfo(types);
        }

        public System.Collections.Generic.List<PluginTypeInfo> PluginTypes
        {
            get { return Plugins; }
        }
    }

    /// <summary>
    /// Records the framework's log, which the test program's .config switches on.
    /// </summary>
    public class RecordingListener : System.Diagnostics.TraceListener
    {
        public static readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();

        public override void Write(string message)
        {
            lock (Log) Log.Append(message);
        }

        public override void WriteLine(string message)
        {
            lock (Log) Log.AppendLine(message);
        }
    }
}

/*
 * Stand-in for the LNS host program, which this machine lacks: it does the host's part and no
 * more. It serves the example plug-in in its own process (ExampleServer.Main with -embedding), and
 * once the server's message loop runs, gets the class factory through ole32's CoGetClassObject,
 * creates the plug-in, opens the network named by its first argument, sends each further triple
 * of arguments as SendCommand(commandId, classId, objectName), lists the object server's
 * ComponentApps and shows the plug-in. Closing the window lets the plug-in go, and the server ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Garmetec.LNS.Interop;
using Garmetec.LNS.Plugin;

namespace Garmetec.LNS.Example
{
    public static class ExampleHost
    {
        [DllImport("ole32.dll")]
        private static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IClassFactory ppv);

        private static string[] s_Args;

        [STAThread]
        public static void Main(string[] args)
        {
            s_Args = args;
            Application.Idle += OnIdle;
            ExampleServer.Main(new string[] { "-embedding" });
        }

        private static void OnIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnIdle;

            Guid clsid = typeof(ExamplePlugin).GUID;
            Guid iidClassFactory = typeof(IClassFactory).GUID;
            IClassFactory factory;
            Marshal.ThrowExceptionForHR(CoGetClassObject(ref clsid, (uint)CLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero,
                ref iidClassFactory, out factory));

            Guid iidPlugin = typeof(ILnsPlugin).GUID;
            IntPtr unknown;
            factory.CreateInstance(IntPtr.Zero, ref iidPlugin, out unknown);
            ILnsPlugin plugin = (ILnsPlugin)Marshal.GetObjectForIUnknown(unknown);
            // Mono keeps an object reachable while the thread that released its COM wrapper lives.
            Thread release = new Thread(delegate() { Marshal.Release(unknown); });
            release.Start();
            release.Join();

            if (s_Args.Length > 0)
            {
                plugin.NetworkName = s_Args[0];
            }
            for (int i = 1; i + 2 < s_Args.Length; i += 3)
            {
                try
                {
                    plugin.SendCommand(int.Parse(s_Args[i]), int.Parse(s_Args[i + 1]), s_Args[i + 2]);
                }
                catch (COMException exc)
                {
                    Console.WriteLine("SendCommand({0}, {1}, \"{2}\") refused: {3} (0x{4:X8})",
                        s_Args[i], s_Args[i + 1], s_Args[i + 2], exc.Message, exc.ErrorCode);
                }
            }

            LcaComponentApps apps = LcaClass.Instance().ComponentApps;
            for (int i = 1; i <= apps.Count; ++i)
            {
                LcaComponentApp app = (LcaComponentApp)apps[i];
                Console.WriteLine("ComponentApp \"{0}\": command {1}, class {2}, server {3}",
                    app.Name, app.CommandId, app.ComponentClassId, app.RegisteredServer);
            }

            plugin.Visible = true;
        }
    }
}

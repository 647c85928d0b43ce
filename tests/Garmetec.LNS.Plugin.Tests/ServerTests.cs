using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Garmetec.LNS.Plugin;
using Microsoft.Win32;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    public class ServerTests
    {
        const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        [DllImport("ole32.dll")]
        private static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IClassFactory ppv);

        [Fact]
        public void EmbeddingServesUntilTheLastObjectAndLockAreReleased()
        {
            // Run as a plug-in program, in a domain of its own with fresh counts: Mono's Windows
            // Forms ends the message loop of the thread that used it first.
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(ServerTests).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("server", null, setup);
            domain.ExecuteAssembly(typeof(ServerTests).Assembly.Location, new string[] { "-embedding" });

            Assert.Equal("created TestPlugin; served while locked; ended; revoked", domain.GetData("result"));
        }

        /// <summary>
        /// The test plug-in program: serves TestPlugin while a host thread creates one plug-in,
        /// locks the server, lets the plug-in go and unlocks the server.
        /// </summary>
        public static void Main(string[] args)
        {
            bool ended = false;
            Thread host = new Thread(delegate()
            {
                string result = "";
                IClassFactory factory = GetClassFactory(10000);
                Thread client = new Thread(delegate()
                {
                    result += "created " + TestPlugin.Create(factory).PluginType.tPlugin.Name;
                });
                client.Start();
                client.Join();
                factory.LockServer(true);

                for (int i = 0; i < 100 && PluginServerBase.ObjectsCount > 0; i++)
                {
                    Thread.Sleep(100);
                }
                result += PluginServerBase.ObjectsCount == 0 && !ended ? "; served while locked" : "; not locked";

                factory.LockServer(false);
                for (int i = 0; i < 100 && !ended; i++)
                {
                    Thread.Sleep(100);
                }
                result += ended ? "; ended" : "; still running";
                result += GetClassFactory(0) == null ? "; revoked" : "; still registered";
                AppDomain.CurrentDomain.SetData("result", result);
            });
            host.Start();

            new TestServer().Start(args);
            ended = true;
            host.Join();
        }

        private static IClassFactory GetClassFactory(int timeout)
        {
            Guid clsid = typeof(TestPlugin).GUID;
            Guid iid = typeof(IClassFactory).GUID;
            IClassFactory factory;
            for (int waited = 0; ; waited += 100)
            {
                int hr = CoGetClassObject(ref clsid, (uint)CLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero, ref iid, out factory);
                if (hr != REGDB_E_CLASSNOTREG || waited >= timeout)
                {
                    return factory;
                }
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void RegpluginWritesThePluginKeyAndUnregpluginRemovesIt()
        {
            const string sKey = "SOFTWARE\\LonWorks\\LCA\\Plug-Ins\\Garmetec Test Plug-In";

            new TestServer().Start("-regplugin");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sKey))
            {
                Assert.Equal(Marshal.GenerateProgIdForType(typeof(TestPlugin)), key.GetValue(null));
                Assert.Equal("Tests the framework.", key.GetValue("Description"));
                Assert.Equal("3.20", key.GetValue("LcaVersion"));
                Assert.Equal("Garmetec", key.GetValue("ManufacturerName"));
                Assert.Equal("TestPlugin", key.GetValue("Name"));
                Assert.Equal("1.5", key.GetValue("Version"));
                Assert.Equal("1", key.GetValue("Scope"));
                Assert.Equal("-1", key.GetValue("MultiObject"));
                Assert.Equal("-1", key.GetValue("SingleInstance"));
                Assert.Equal("-1", key.GetValue("Prelaunch"));
            }

            new TestServer().Start("-unregplugin");
            Assert.Null(Registry.LocalMachine.OpenSubKey(sKey));
        }
    }
}

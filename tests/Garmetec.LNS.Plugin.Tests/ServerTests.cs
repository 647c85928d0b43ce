/*
 * Runs this test assembly as a plug-in program, with Main as its entry point, in a fresh AppDomain
 * for each run. Main passes what it saw back through AppDomain.SetData. The command line picks the
 * mode: no arguments shows the registration window, which an Idle handler drives; -embedding
 * serves TestPlugin over COM to a host simulated on other threads; any other argument goes
 * straight to StartPluginServer, and then the registry is read. The tests read the results with
 * GetData on the domain they get back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Garmetec.LNS.Plugin;
using Microsoft.Win32;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Fetches a class object from the COM runtime the way a host does, so the tests can see
        /// whether a running server has registered the TestPlugin class.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IClassFactory ppv);

        /// <summary>
        /// Runs the test plug-in program with its .config, in a domain of its own with fresh counts:
        /// Mono's Windows Forms ends the message loop of the thread that used it first.
        /// </summary>
        private static AppDomain RunProgram(params string[] args)
        {
            AppDomainSetup setup = new AppDomainSetup();
            // The base directory is the test output folder, so the framework and the test
            // assemblies resolve from there.
            setup.ApplicationBase = Path.GetDirectoryName(typeof(ServerTests).Assembly.Location);
            // The .config switches on the framework's trace log and sends it to RecordingListener.
            setup.ConfigurationFile = typeof(ServerTests).Assembly.Location + ".config";
            AppDomain domain = AppDomain.CreateDomain("program", null, setup);
            // ExecuteAssembly blocks until Main returns. The domain is returned without being
            // unloaded, so its data can still be read.
            domain.ExecuteAssembly(typeof(ServerTests).Assembly.Location, args);
            return domain;
        }

        [Fact]
        public void EmbeddingServesUntilTheLastObjectAndLockAreReleased()
        {
            AppDomain domain = RunProgram("-embedding");

            // Each part of the string is added by Main or by its host thread, in the order the
            // server's life runs.
            Assert.Equal("created TestPlugin; served while locked; ended; revoked; logged", domain.GetData("result"));
        }

        /// <summary>
        /// The test plug-in program. With -embedding, it serves TestPlugin: once its message loop
        /// runs, the host's calls, which COM makes on the server's thread, create a plug-in and lock
        /// the server; then a thread of the host's sends a refused command, lets the plug-ins go and
        /// unlocks the server.
        /// </summary>
        private static void Main(string[] args)
        {
            // With no arguments the server opens its registration window, and this handler clicks
            // through it once the message loop is idle.
            if (args.Length == 0)
            {
                Application.Idle += PressRegisterThenUnregister;
            }
            // Every mode except -embedding runs to completion inside Start, after which the
            // registry as left by that mode is recorded.
            if (args.Length == 0 || args[0] != "-embedding")
            {
                new TestServer().Start(args);
                AppDomain.CurrentDomain.SetData("registry", ReadRegistration());
                return;
            }

            // These three are shared among the server's thread, the host thread and the Idle
            // handler; ended is set only after Start returns, which marks the end of the server's
            // message loop.
            string result = "";
            bool ended = false;
            IClassFactory factory = null;
            Thread host = new Thread(delegate()
            {
                // a refused command, whose PluginException is logged, from a plug-in of its own
                Thread refused = new Thread(delegate()
                {
                    try
                    {
                        // TestPlugin offers only Browse and Monitor, so an Online command is
                        // refused with a PluginException, which the framework should log.
                        TestPlugin.Create(factory).SendCommand(EnumCommandIds.Online, EnumClassIds.AppDevice, "Plant");
                    }
                    catch (PluginException)
                    {
                    }
                });
                refused.Start();
                refused.Join();

                // Polls for up to 100 × 100 ms = 10 s while the plug-ins are released and the
                // object count falls to zero.
                for (int i = 0; i < 100 && PluginServerBase.ObjectsCount > 0; i++)
                {
                    Thread.Sleep(100);
                }
                // With no objects left but the lock still held, the server must still be running;
                // that is what "served while locked" records.
                result += PluginServerBase.ObjectsCount == 0 && !ended ? "; served while locked" : "; not locked";

                // Dropping the last lock should let the server shut down and Start return.
                factory.LockServer(false);
                for (int i = 0; i < 100 && !ended; i++)
                {
                    Thread.Sleep(100);
                }
                if (!ended)
                {
                    result += "; still running";
                    // If the server never ended, the message loop is stopped so that Start returns
                    // and Main can still report what happened.
                    Application.Exit();
                    return;
                }
                result += "; ended";
                // After the server has stopped, its class object must no longer be registered with
                // COM.
                result += GetClassFactory() == null ? "; revoked" : "; still registered";
                string log = RecordingListener.Log.ToString();
                // The log must hold both the refused command and the framework's stop message.
                result += log.Contains("doesn't support the command Online") && log.Contains("Framework Server stopped.") ? "; logged" : "; not logged";
            });

            EventHandler create = null;
            // Runs once, at the first idle, which is when the server's message loop is running and
            // its class object can be fetched.
            create = delegate
            {
                // Removes itself so later idle events do nothing.
                Application.Idle -= create;
                factory = GetClassFactory();
                TestPlugin plugin = TestPlugin.Create(factory);
                result += "created " + plugin.PluginType.tPlugin.Name;
                // Holds the server open independently of the plug-in objects, so that releasing
                // all of them does not end it.
                factory.LockServer(true);
                host.Start();
            };
            Application.Idle += create;

            // Blocks on the server's message loop until it ends or is stopped.
            new TestServer().Start(args);
            ended = true;
            // Waits for the host thread so that result is complete before it is published.
            host.Join();
            AppDomain.CurrentDomain.SetData("result", result);
        }

        /// <summary>
        /// Once the registration window is up, presses its buttons as the user does, records the
        /// registry and the status line after each, then closes the window.
        /// </summary>
        private static void PressRegisterThenUnregister(object sender, EventArgs e)
        {
            // Unsubscribes first so the clicks run only once.
            Application.Idle -= PressRegisterThenUnregister;
            // The registration window is taken to be the only open form.
            Form form = Application.OpenForms[0];
            foreach (string button in new string[] { "Register", "Unregister" })
            {
                Control status = null;
                foreach (Control control in form.Controls)
                {
                    // Clicking happens synchronously, so the registry read below already reflects
                    // the button.
                    if (control.Text == button)
                    {
                        ((Button)control).PerformClick();
                    }
                    // The status line is taken to be the last Label among the form's controls.
                    status = control is Label ? control : status;
                }
                AppDomain.CurrentDomain.SetData(button, ReadRegistration());
                AppDomain.CurrentDomain.SetData(button + " status", status.Text);
            }
            // Closing the window ends the message loop, so Start returns and Main records the
            // registry.
            form.Close();
        }

        private static IClassFactory GetClassFactory()
        {
            Guid clsid = typeof(TestPlugin).GUID;
            Guid iid = typeof(IClassFactory).GUID;
            IClassFactory factory;
            // The HRESULT is not checked; the tests read a null factory as no class object being
            // registered.
            CoGetClassObject(ref clsid, (uint)CLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero, ref iid, out factory);
            return factory;
        }

        [Fact]
        public void AnUnknownArgumentStartsNothing()
        {
            // The argument matches no mode, so Start returns without registering a class object.
            new TestServer().Start("-bogus");

            Assert.Null(GetClassFactory());
        }

        /// <summary>
        /// The plug-in's values under LCA's Plug-Ins key, then its COM server's: LocalServer32, the
        /// LNS Plug-Ins category, InprocServer32; null where missing. Read in the program's domain,
        /// since Mono's registry writes its changes out later.
        /// </summary>
        private static string[] ReadRegistration()
        {
            // Slots 0 to 9 hold the LCA plug-in values, slot 10 holds the LocalServer32 path, slot
            // 11 is "category" when the class is in the LNS Plug-Ins category, and slot 12 is
            // "inproc" when InprocServer32 exists.
            string[] values = new string[13];
            string sClassKey = "CLSID\\" + typeof(TestPlugin).GUID.ToString("B");
            // The key is named after the first argument of TestPlugin's PluginInfo.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LonWorks\\LCA\\Plug-Ins\\Garmetec Test Plug-In"))
            {
                // The empty name reads the key's default value.
                string[] names = { "", "Description", "LcaVersion", "ManufacturerName", "Name", "Version",
                                   "Scope", "MultiObject", "SingleInstance", "Prelaunch" };
                // If the key is missing, slots 0 to 9 stay null.
                for (int i = 0; key != null && i < names.Length; i++)
                {
                    values[i] = (string)key.GetValue(names[i]);
                }
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(sClassKey + "\\LocalServer32"))
            {
                values[10] = key == null ? null : (string)key.GetValue(null);
            }
            values[11] = Registry.ClassesRoot.OpenSubKey(sClassKey + "\\Implemented Categories\\" + PluginFramework.Registration.CATID_LnsPlugin) == null ? null : "category";
            values[12] = Registry.ClassesRoot.OpenSubKey(sClassKey + "\\InprocServer32") == null ? null : "inproc";
            return values;
        }

        [Fact]
        public void RegpluginRegistersTheServerAndThePluginAndUnregpluginRemovesThem()
        {
            // The default value is the class's ProgID and is followed by the PluginInfo strings
            // and the feature settings. The server registers as a local server in the category,
            // with no in-process entry.
            Assert.Equal(new string[] { Marshal.GenerateProgIdForType(typeof(TestPlugin)), "Tests the framework.", "3.20",
                                        "Garmetec", "TestPlugin", "1.5", "1", "-1", "-1", "-1",
                                        typeof(TestPlugin).Assembly.Location, "category", null },
                RunProgram("-regplugin").GetData("registry"));

            // An array of all nulls means that every value and key was removed.
            Assert.Equal(new string[13], RunProgram("-unregplugin").GetData("registry"));
        }

        [Fact]
        public void TheRegistrationWindowRegistersAndUnregisters()
        {
            // No arguments means the window mode, where Main clicks Register and then Unregister.
            AppDomain domain = RunProgram();

            string[] registered = (string[])domain.GetData("Register");
            // Picks out the plug-in name, the LocalServer32 path and the category marker from the
            // registry as read after Register.
            Assert.Equal(new string[] { "TestPlugin", typeof(TestPlugin).Assembly.Location, "category" },
                new string[] { registered[4], registered[10], registered[11] });
            Assert.Equal("Registered 1 plug-in(s).", domain.GetData("Register status"));
            Assert.Equal(new string[13], domain.GetData("Unregister"));
            Assert.Equal("Unregistered 1 plug-in(s).", domain.GetData("Unregister status"));
        }

        [Fact]
        public void RegisterRegistersTheServerAloneAndUnregisterRemovesIt()
        {
            // Only the COM server's slots are expected to be filled; the LCA Plug-Ins key stays
            // absent.
            string[] server = new string[13];
            server[10] = typeof(TestPlugin).Assembly.Location;
            server[11] = "category";
            Assert.Equal(server, RunProgram("-register").GetData("registry"));

            Assert.Equal(new string[13], RunProgram("-unregister").GetData("registry"));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Garmetec.LNS.Plugin.Properties;
using Microsoft.Win32;

namespace Garmetec.LNS.Plugin
{
    [ComVisible(false)]
    public class PluginServerBase
    {
        const string CATID_LnsPlugin = "{EE7131DD-AF66-4E4C-9394-8445627C9910}";

        protected enum ServerMode
        {
            SERVERMODE_SERVER,
            SERVERMODE_REGISTER,
            SERVERMODE_STANDALONE
        };

        readonly Type[] NoParameters = new Type[0];

        protected List<PluginTypeInfo> Plugins;

        [DllImport("ole32.dll")]
        private static extern int CoInitializeEx(IntPtr pvReserved, uint dwCoInit);

        [DllImport("ole32.dll")]
        private static extern void CoUninitialize();

        [DllImport("kernel32")]
        public static extern uint GetCurrentThreadId();

        public PluginServerBase()
        {
            PluginFramework.Debug("PluginServerBase created. (PID: {0}, TID: {1})",
                                  Process.GetCurrentProcess().Id, GetCurrentThreadId());
        }

        protected void ExtractPluginInfo(Type[] tPlugins)
        {
            PluginFramework.Debug("Extracting information from {0} plug-in(s)", tPlugins.Length);

            if (tPlugins.Length < 1)
            {
                throw new ArgumentException(Resources.IDS_ERR_NO_PLUGINS, "tPlugins");
            }

            Plugins = new List<PluginTypeInfo>();

            int i = 0;
            foreach (Type tPlugin in tPlugins)
            {
                if (false == tPlugin.IsSubclassOf(typeof(PluginObjectBase)))
                {
                    PluginFramework.Error("Specified plug-in #{0} ({1}) doesn't derive from PluginObjectBase", i, tPlugin);
                    throw new ArgumentException(Resources.IDS_ERR_BAD_PLUGIN, "tPlugins[" + i + "]");
                }

                string sClsid = tPlugin.GUID.ToString("B");
                string sProgID = Marshal.GenerateProgIdForType(tPlugin);

                PropertyInfo pi = tPlugin.GetProperty("PluginInfo", BindingFlags.Static|BindingFlags.Public);

                if (null==pi)
                {
                    PluginFramework.Error("Specified plug-in #{0} ({1}) doesn't supply a usable property 'public static PluginInfo'", i, tPlugin);
                    throw new ArgumentException(String.Format(Resources.IDS_ERR_PLUGIN_INCOMPLETE,
                                                              String.Format("public static {0}.PluginInfo", tPlugin.Name)),
                                                              "tPlugins["+i+"]");
                }

                PluginInfo pluginInfo = (PluginInfo) pi.GetValue(null, null);

                Plugins.Add(new PluginTypeInfo(tPlugin, sClsid, sProgID, pluginInfo));
                ++i;
            }

            PluginFramework.Debug("Successfully extracted information from {0} plug-in(s)", Plugins.Count);
        }

        protected void StartPluginServer(string[] args, Type[] tPlugins)
        {
            PluginFramework.Info("Starting .NET LNS Plug-In Framework Server. (TID: {0})", GetCurrentThreadId());

            // name the main UI thread
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = Resources.IDS_THREAD_NAME_SERVER;
            }

            // extract plug-in information
            ExtractPluginInfo(tPlugins);

            // process the command-line arguments
            ServerMode mode = ProcessArguments(args);

            // if arguments requested something other than start the server, we are 
            // done here
            if (mode == ServerMode.SERVERMODE_REGISTER)
            {
                return;
            }

            // create the objects that know how to provide COM interfaces to the plugins
            PluginFramework.Debug("Creating all class factories.");

            // create a collection to track all of the created factory objects
            Stack<PluginFactoryBase> classFactories = new Stack<PluginFactoryBase>();

            // create a class factory for each plug-in
            foreach (PluginTypeInfo pluginTypeInfo in Plugins)
            {
                PluginFactoryBase classFactory;
                Type factoryType = pluginTypeInfo.info.PluginFactoryType;

                // create the class factory
                classFactory =
                    (PluginFactoryBase) Activator.CreateInstance(factoryType, pluginTypeInfo);

                classFactory.ClassContext = (uint) (CLSCTX.CLSCTX_LOCAL_SERVER);
                classFactory.Flags |= (uint) (REGCLS.REGCLS_SUSPENDED);

                // register the plug-in CLSID with class factory
                classFactory.RegisterClassObject();

                // push the factory onto the stack so that we can revoke the registration later
                classFactories.Push(classFactory);

                // clear the reference since we already pushed a reference onto the
                // stack (this is to avoid needing to later remove it when revoking)
                classFactory = null;

                PluginFramework.Info("Created class factory for '{0}'.", pluginTypeInfo.info.PluginName);
            }

            // allow clients to request the plug-ins
            PluginFactoryBase.ResumeClassObjects();

            PluginFramework.Debug("All class factories ready.");

            // spin up a thread to call GC.Collect at predefined intervals
            GarbageCollection gc = new GarbageCollection(1000);

            PluginFramework.Info(".NET LNS Plug-In Framework Server started serving {0} plug-in(s)", Plugins.Count);

            if (mode == ServerMode.SERVERMODE_STANDALONE)
            {
                // stand-alone mode, do UI interaction
                PluginFramework.Info(".NET LNS Plug-In running in standalone mode.");
                RunStandalone();
            }
            else
            {
                // enter the message loop
                Application.Run();
            }

            PluginFramework.Info("Stopping .NET LNS Plug-In Framework Server.");

            // revoke plug-in registrations and destroy the class factories
            PluginFramework.Debug("Revoking all class factories.");

            while (classFactories.Count > 0)
            {
                PluginFactoryBase classFactory = classFactories.Pop();

                // revoke the class object only--no need to release the reference
                classFactory.RevokeClassObject();

                classFactory = null;
            }

            // done records all of the now-revoked references--deallocate it
            classFactories = null;

            PluginFramework.Info("All class factories revoked.");

            PluginFramework.Debug("Stopping garbage collector thread.");

            // tell the GC thread to terminate (nicely) 
            // and wait for it to respond (max timeout)
            gc.StopThread();
            gc.WaitForThreadToStop();

            PluginFramework.Debug("Garbage collector thread stopped.");

            PluginFramework.Info(".NET LNS Plug-In Framework Server stopped.");

            // Make sure the Framework trace is flushed and closed
            PluginFramework.FrameworkTrace.Flush();
            PluginFramework.FrameworkTrace.Close();
        }

        protected ServerMode ProcessArguments(string[] args)
        {
            PluginFramework.Debug("Processing command-line arguments.");

            // start stand-alone if nothing was passed on the command line
            if (args.Length == 0)
            {
                return ServerMode.SERVERMODE_STANDALONE;
            }
            // start as out-of-process COM server if /embedding or -embedding was passed as 1st argument
            else if ((args.Length >= 1) &&
                     (args[0].ToLower() == "/embedding" || args[0].ToLower() == "-embedding"))
            {
                PluginFramework.Debug("Request to start as out-of-process COM server.");
                return ServerMode.SERVERMODE_SERVER;
            }
            else if ((args.Length >= 1) &&
                    (args[0].ToLower() == "/register" ||
                    args[0].ToLower() == "-register" ||
                    args[0].ToLower() == "/regserver" ||
                    args[0].ToLower() == "-regserver"))
            {
                // register the assembly as out-of-process COM server
                RegisterCOM();

                return ServerMode.SERVERMODE_REGISTER;
            }
            else if ((args.Length >= 1) &&
                    (args[0].ToLower() == "/unregister" ||
                    args[0].ToLower() == "-unregister" ||
                    args[0].ToLower() == "/unregserver" ||
                    args[0].ToLower() == "-unregserver" ||
                    args[0].ToLower() == "/deregister" ||
                    args[0].ToLower() == "-deregister" ||
                    args[0].ToLower() == "/deregserver" ||
                    args[0].ToLower() == "-deregserver"))
            {
                // unregister the assembly as out-of-process COM server
                UnregisterCOM();

                return ServerMode.SERVERMODE_REGISTER;
            }
            else if ((args.Length >= 1) &&
                    (args[0].ToLower() == "/regplugin" ||
                    args[0].ToLower() == "-regplugin" ||
                    args[0].ToLower() == "/regplugins" ||
                    args[0].ToLower() == "-regplugins"))
            {
                // register the plug-ins for activation in LCA's plug-in manager
                PluginFramework.Debug("Registering {0} LNS Plug-In(s).", Plugins.Count);

                RegisterCOM();
                RegisterPlugIns();

                return ServerMode.SERVERMODE_REGISTER;
            }
            else if ((args.Length >= 1) &&
                    (args[0].ToLower() == "/unregplugin" ||
                    args[0].ToLower() == "-unregplugin" ||
                    args[0].ToLower() == "/deregplugin" ||
                    args[0].ToLower() == "-deregplugin" ||
                    args[0].ToLower() == "/unregplugins" ||
                    args[0].ToLower() == "-unregplugins" ||
                    args[0].ToLower() == "/deregplugins" ||
                    args[0].ToLower() == "-deregplugins"))
            {
                // deregister the plug-ins from activation in LCA's plug-in manager
                PluginFramework.Debug("Unregistering {0} LNS Plug-In(s).", Plugins.Count);

                UnregisterPlugIns();
                UnregisterCOM();

                return ServerMode.SERVERMODE_REGISTER;
            }
            else if ((args.Length >= 1) &&
                    (args[0].ToLower() == "/lock" || 
                    args[0].ToLower() == "-lock"))
            {
                PluginFramework.Debug("Locking server.");

                // lock server and start as an out-of-process COM server
                InterlockedIncrementServerLockCount();

                PluginFramework.Debug("Request to start as out-of-process COM server.");
                return ServerMode.SERVERMODE_SERVER;
            }
            else
            {
                // unknown programmatic argument
                PluginFramework.Warning("Unknown argument: {0}\nValid arguments are: -register, -unregister, -regplugin, -unregplugin and -embedding", args[0]);
                return ServerMode.SERVERMODE_REGISTER;
            }
        }

        protected virtual void RunStandalone()
        {
            // provide UI so that user can manage registration state
            Application.Run(new RegistrationForm(this));
        }

        // Shared variables
        public static Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
        public static Guid IID_IDispatch = new Guid("{00020400-0000-0000-C000-000000000046}");

        protected static int s_iObjsInUse = 0;
        protected static int s_iServerLocks = 0;

        // Server object functionality

        // Methods to track when objects are created and released
        public static int InterlockedIncrementObjectsCount()
        {
            PluginFramework.Debug("InterlockedIncrementObjectsCount()");
            return Interlocked.Increment(ref s_iObjsInUse);
        }

        public static int InterlockedDecrementObjectsCount()
        {
            PluginFramework.Debug("InterlockedDecrementObjectsCount()");
            return Interlocked.Decrement(ref s_iObjsInUse);
        }

        // Return number of objects in use
        public static int ObjectsCount
        {
            get
            {
                Monitor.Enter(typeof(PluginServerBase));

                try
                {
                    return s_iObjsInUse;
                }
                finally
                {
                    Monitor.Exit(typeof(PluginServerBase));
                }
            }
        }

        // Methods to track when server is locked
        public static int InterlockedIncrementServerLockCount()
        {
            PluginFramework.Debug("InterlockedIncrementServerLockCount()");
            return Interlocked.Increment(ref s_iServerLocks);
        }

        public static int InterlockedDecrementServerLockCount()
        {
            PluginFramework.Debug("InterlockedDecrementServerLockCount()");
            return Interlocked.Decrement(ref s_iServerLocks);
        }

        // Return number of server locks
        public static int ServerLockCount
        {
            get
            {
                Monitor.Enter(typeof(PluginServerBase));

                try
                {
                    return s_iServerLocks;
                }
                finally
                {
                    Monitor.Exit(typeof(PluginServerBase));
                }
            }
        }

        // If there are no objects in use and server is not locked, exit EXE
        public static void AttemptToTerminateServer()
        {
            //
            // Use a critical section because multiple threads could all attempt to
            // terminate the server if called at the same time by multiple objects.
            //
            Monitor.Enter(typeof(PluginServerBase));
            try
            {
                // check condition that would cause server to attempt shutdown
                PluginFramework.Debug("AttemptToTerminateServer()");

                int objectsInUse = PluginServerBase.ObjectsCount;
                int serverLocks = PluginServerBase.ServerLockCount;

                PluginFramework.Info("Objects In Use: {0}, Server Locks: {1}", 
                                     objectsInUse,
                                     serverLocks);

                if (objectsInUse > 0 || serverLocks > 0)
                {
                    PluginFramework.Debug("There are still referenced objects or the server lock count is non-zero.");
                }
                else
                {
                    PluginFramework.Info("There are no more referenced objects and the server lock count is zero - terminating server.");

                    Application.Exit();
                }
            }
            finally
            {
                Monitor.Exit(typeof(PluginServerBase));
            }
        }

        //#####################################################
        //#### LNS Plugin binary component registration. 
        //#####################################################
        //
        // 1. The class is enlisted in the "LNS Plug-Ins" component category
        //      at the time of registration.
        // 2. The class is registered to be hosted by this executable as an
        //      out-of-process server.

        public static void RegisterOutOfProcessClass(Type tClass, bool bOutOfProcessOnly)
        {
            // get the ProgId and CLSID of the class being registered
            string sProgId = Marshal.GenerateProgIdForType(tClass);
            Guid cls = Marshal.GenerateGuidForType(tClass);
            string sClsId = cls.ToString("B");

            String sAssemblyLocation = tClass.Assembly.Location;

            System.Diagnostics.Trace.Assert(sClsId == tClass.GUID.ToString("B"));

            try
            {
                // create registry path to HKCR/CLSID/<clsid>/LocalServer32 key
                RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey("CLSID\\" + sClsId);
                if (clsidKey != null)
                {
                    RegistryKey serverKey = clsidKey.CreateSubKey("LocalServer32");
                    if (serverKey != null)
                    {
                        serverKey.SetValue(null, sAssemblyLocation);
                        serverKey.Close();
                    }

                    // update Implemented Categories for class to include
                    // that it implements the CATID_LnsPlugin category
                    RegistryKey catKey = clsidKey.CreateSubKey("Implemented Categories");
                    if (catKey != null)
                    {
                        catKey.CreateSubKey(CATID_LnsPlugin).Close();
                        catKey.Close();
                    }

                    // delete the InProcServer32 sub-key reserved for InterOp
                    if (bOutOfProcessOnly)
                    {
                        clsidKey.DeleteSubKeyTree("InprocServer32");
                    }

                    PluginFramework.Info("Registered the class '{0}' for out-of-process COM interop: '{1}' {2}",
                                         tClass.ToString(), sProgId, sClsId);
                    clsidKey.Close();
                }
            }
            catch (Exception e)
            {
                PluginFramework.Error("Error while registering the class '{0}' for out-of-process COM interop!\n   {1}",
                                      tClass.ToString(), e.ToString());
            }
        }

        public static void UnregisterOutOfProcessClass(Type tClass)
        {            
            // ClassID and ProgId of the class we want to unregister
            string sProgId = Marshal.GenerateProgIdForType(tClass);
            string sClsId = Marshal.GenerateGuidForType(tClass).ToString("B");

            try
            {
                // open registry path to HKCR/CLSID/<clsid>/LocalServer32 key
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + sClsId, true);
                if (key != null)
                {
                    // remove registration only
                    key.DeleteSubKeyTree("LocalServer32");
                    key.Close();
                }

                PluginFramework.Info("Unregistered the class '{0}' for out-of-process COM interop: '{1}' {2}",
                                     tClass.ToString(), sProgId, sClsId);
            }
            catch (Exception e)
            {
                PluginFramework.Error("Error while unregistering the class '{0}' for out-of-process COM interop!\n   {1}",
                                      tClass.ToString(), e.ToString());
            }
        }

        public static bool RegisterCOM()
        {
            // retrieve the assembly from the program entry-point: may be an EXE or DLL
            Assembly assemblyToRegister = Assembly.GetEntryAssembly();

            PluginFramework.Debug("Registering assembly '{0}' as out-of-process COM server.",
                                  assemblyToRegister.Location);

            // activate the registration services to begin reading attributes
            RegistrationServices rs = new RegistrationServices();

            bool retVal = rs.RegisterAssembly(assemblyToRegister, AssemblyRegistrationFlags.None);

            if (retVal)
            {
                PluginFramework.Info("Registered assembly.");
            }
            else
            {
                PluginFramework.Warning("Assembly '{0}' contains no registerable types.", 
                                        assemblyToRegister.Location);
            }

            return retVal;
        }

        public static bool UnregisterCOM()
        {
            // retrieve the assembly from the program entry-point: may be an EXE or DLL
            Assembly assemblyToUnregister = Assembly.GetEntryAssembly();

            PluginFramework.Debug("Unregistering assembly '{0}' as out-of-process COM server.",
                                  assemblyToUnregister.Location);

            // unregister the assembly
            RegistrationServices rs = new RegistrationServices();

            bool retVal = rs.UnregisterAssembly(assemblyToUnregister);

            if (retVal)
            {
                PluginFramework.Info("Unregistered assembly.");
            }
            else
            {
                PluginFramework.Warning("Assembly '{0}' contains no unregisterable types.", 
                                        assemblyToUnregister.Location);
            }

            return retVal;
        }

        public int RegisterPlugIns()
        {
            int count = 0;

            foreach (PluginTypeInfo pluginTypeInfo in Plugins)
            {
                PluginInfo info = pluginTypeInfo.info;

                try
                {                    
                    // open registry path to HKLM/Software/LonWorks/LCA/Plug-Ins/{PlugIn Name} key
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LonWorks\\LCA\\Plug-Ins\\" + info.PluginName))
                    {
                        key.SetValue(null, pluginTypeInfo.sProgId);
                        key.SetValue("Description", info.Description);
                        key.SetValue("LcaVersion", info.LcaVersion);
                        key.SetValue("ManufacturerName", info.ManufacturerName);
                        key.SetValue("Name", info.Name);
                        key.SetValue("Version", info.Version);
                        key.SetValue("Scope", ((int) info.Scope).ToString(), RegistryValueKind.String);
                        key.SetValue("MultiObject", ((int) info.MultiObject).ToString(), RegistryValueKind.String);
                        key.SetValue("SingleInstance", ((int) info.SingleInstance).ToString(), RegistryValueKind.String);
                        key.SetValue("Prelaunch", ((int) info.Prelaunch).ToString(), RegistryValueKind.String);
                    }

                    PluginFramework.Info("Registered the LNS Plug-In '{0}'.", info.PluginName);
                    count++;
                }
                catch (Exception e)
                {
                    PluginFramework.Error("Error while registering the LNS Plug-In '{0}'!\n   {1}",
                                          info.PluginName, e.ToString());
                }
            }

            return count;
        }

        public int UnregisterPlugIns()
        {
            int count = 0;

            foreach (PluginTypeInfo pluginTypeInfo in Plugins)
            {
                PluginInfo info = pluginTypeInfo.info;

                try
                {
                    // open registry path to HKLM/Software/LonWorks/LCA/Plug-Ins/{PlugIn Name} key
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LonWorks\\LCA\\Plug-Ins", true))
                    {
                        key.DeleteSubKeyTree(info.PluginName);
                    }

                    PluginFramework.Info("Unregistered the LNS Plug-In '{0}'", info.PluginName);
                    count++;
                }
                catch (Exception e)
                {
                    PluginFramework.Error("Error while unregistering the LNS Plug-In '{0}'!\n   {1}",
                                          info.PluginName, e.ToString());
                }
            }

            return count;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Threading;

// Plugin Activatior interface

namespace Garmetec.LNS.Plugin
{
    [ComVisible(false)]
    public class PluginFactoryBase : IClassFactory
    {
        protected uint _ClassContext = (uint) (CLSCTX.CLSCTX_LOCAL_SERVER);
        protected uint _Flags = (uint) (REGCLS.REGCLS_MULTIPLEUSE);

        protected PluginTypeInfo _PluginType;
        protected uint _Cookie;

        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(
            [In]ref Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
            uint dwClsContext, uint flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);

        public PluginFactoryBase(PluginTypeInfo pluginType)
        {
            _PluginType = pluginType;
            PluginFramework.Debug("PluginFactoryBase({0}) created. (TID: {1})", 
                                  _PluginType.tPlugin.Name, PluginServerBase.GetCurrentThreadId());
        }

        public bool RegisterClassObject()
        {
            Guid rclsid = _PluginType.tPlugin.GUID;

            int hr = CoRegisterClassObject(ref rclsid, this, ClassContext, Flags, out _Cookie);

            return hr==0;
        }

        public bool RevokeClassObject()
        {
            int hr = CoRevokeClassObject(_Cookie);

            return hr==0;
        }

        public static bool ResumeClassObjects()
        {
            int hr = CoResumeClassObjects();

            return hr==0;
        }

        public uint ClassContext
        {
            get { return _ClassContext; }
            set { _ClassContext = value; }
        }

        public uint Flags
        {
            get { return _Flags; }
            set { _Flags = value; }
        }

        // COM interface methods
        public virtual void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            PluginFramework.Debug("PluginFactoryBase({0}) servicing request to create object and return interface '{1}' (TID: {2})",
                                  _PluginType.tPlugin.Name, riid.ToString(), PluginServerBase.GetCurrentThreadId());

            ppvObject = IntPtr.Zero;

            if (riid != typeof(ILnsPlugin).GUID &&
                riid != PluginServerBase.IID_IDispatch &&
                riid != PluginServerBase.IID_IUnknown)
            {
                // No known interface supported (E_NOINTERFACE)
                throw new COMException(Properties.Resources.IDS_ERR_NO_INTERFACE, unchecked((int) 0x80004002));
            }

            // Create the instance of the plug-in type
            PluginObjectBase po = CreatePlugin(_PluginType.tPlugin);

            // Assign the PluginType
            po.PluginType = _PluginType;

            // provide the created object to the underlying plug-in type
            ppvObject = GetComInterfaceForPlugin(po);
        }

        // Mono keeps an object reachable for as long as the thread that AddRef'd its COM wrapper
        // lives, so a released plug-in would never be finalized and the server never end: the
        // interface is taken on a short-lived thread.
        private static IntPtr GetComInterfaceForPlugin(PluginObjectBase po)
        {
            IntPtr pItf = IntPtr.Zero;
            Thread thread = new Thread(delegate() { pItf = Marshal.GetComInterfaceForObject(po, typeof(ILnsPlugin)); });
            thread.Start();
            thread.Join();
            return pItf;
        }

        public void LockServer(bool bLock)
        {
            PluginFramework.Debug("PluginFactoryBase({0}) servicing request to {1} the server (TID: {2})",
                                  _PluginType.tPlugin.Name, bLock ? "lock" : "unlock", PluginServerBase.GetCurrentThreadId());

            // lock or unlock server
            if (bLock)
            {
                PluginServerBase.InterlockedIncrementServerLockCount();
            }
            else
            {
                PluginServerBase.InterlockedDecrementServerLockCount();
            }

            // Attempt to terminate in case Unlock is last action on server
            PluginServerBase.AttemptToTerminateServer();
        }

        protected virtual PluginObjectBase CreatePlugin(Type tPlugin)
        {
            return (PluginObjectBase) Activator.CreateInstance(tPlugin);
        }
    }
}

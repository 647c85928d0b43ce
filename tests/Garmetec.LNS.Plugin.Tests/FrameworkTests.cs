/*
 * Tests the plug-in framework's core pieces one at a time: the class factory, the check that
 * decides whether a type is a plug-in, command scopes, exceptions, registration of the LNS
 * Plug-Ins category and the properties a host sets. Plug-ins are made the way a host makes them: a
 * TestServer extracts plug-in type info, a PluginFactoryBase wraps it, and TestPlugin.Create asks
 * the factory for an instance. The category test writes to and then clears the registry under
 * HKEY_CLASSES_ROOT.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Garmetec.LNS.Plugin;
using Microsoft.Win32;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    /// <summary>
    /// A plug-in without the static PluginInfo property.
    /// </summary>
    public class PluginWithoutInfo : PluginObjectBase
    {
        public override PluginCommand[] PluginCommands
        {
            get { return new PluginCommand[0]; }
        }
    }

    public class FrameworkTests
    {
        /// <summary>
        /// Matches the native signature of IClassFactory::CreateInstance, with the interface
        /// pointer passed first, so a vtable slot can be called the way a native client calls it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreateInstanceSlot(IntPtr self, IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [Fact]
        public void TheClassFactoryCreatesPluginsForILnsPluginOnly()
        {
            TestServer server = new TestServer();
            server.Extract(typeof(TestPlugin));
            PluginFactoryBase factory = new PluginFactoryBase(server.PluginTypes[0]);

            // A request through the factory for ILnsPlugin yields a plug-in whose PluginType is
            // the very type info the factory was built from.
            Assert.Same(server.PluginTypes[0], TestPlugin.Create(factory).PluginType);

            Guid iid = typeof(IClassFactory).GUID;
            IntPtr unknown;
            // Asking for any other interface, here IClassFactory itself, makes the managed call
            // throw a COMException.
            COMException error = Assert.Throws<COMException>(() => factory.CreateInstance(IntPtr.Zero, ref iid, out unknown));
            Assert.Equal(unchecked((int)0x80004002), error.ErrorCode);

            // a native client reads the HRESULT that CreateInstance returns through the factory's vtable
            IntPtr pFactory = Marshal.GetComInterfaceForObject(factory, typeof(IClassFactory));
            // Slot 3 of the vtable follows the three IUnknown methods, so it holds CreateInstance;
            // the expected HRESULT shows the COM wrapper returns the exception's ErrorCode rather
            // than letting it escape.
            CreateInstanceSlot createInstance = (CreateInstanceSlot)Marshal.GetDelegateForFunctionPointer(
                Marshal.ReadIntPtr(Marshal.ReadIntPtr(pFactory), 3 * IntPtr.Size), typeof(CreateInstanceSlot));
            Assert.Equal(unchecked((int)0x80004002), createInstance(pFactory, IntPtr.Zero, ref iid, out unknown));
        }

        [Fact]
        public void ExtractPluginInfoRefusesWhatIsNoPlugin()
        {
            TestServer server = new TestServer();

            // With no types at all, extraction refuses.
            Assert.Throws<ArgumentException>(() => server.Extract());
            // PluginFormBase is not a plug-in, and the error names the offending element of the
            // array by index.
            Assert.Equal("tPlugins[0]", Assert.Throws<ArgumentException>(() => server.Extract(typeof(PluginFormBase))).ParamName);
            // A plug-in class that lacks the static PluginInfo property is refused, and the
            // message names the property it expects.
            ArgumentException error = Assert.Throws<ArgumentException>(() => server.Extract(typeof(PluginWithoutInfo)));
            Assert.Contains("public static PluginWithoutInfo.PluginInfo", error.Message);
        }

        [Fact]
        public void TemplateScopesNeedAProgramIdAndATemplateName()
        {
            // The DeviceTemplate scope passes a null program ID, and the error reports programId.
            Assert.Equal("programId", Assert.Throws<ArgumentNullException>(() => new PluginCommand("T", "", EnumCommandIds.Browse,
                EnumClassIds.DeviceTemplate, false, ComponentAppScope.DeviceTemplate, null, "Thermostat")).ParamName);
            // An empty template name counts as missing, just as a null one does.
            Assert.Equal("deviceTemplateName", Assert.Throws<ArgumentNullException>(() => new PluginCommand("T", "", EnumCommandIds.Browse,
                EnumClassIds.LonMarkObject, false, ComponentAppScope.LonMarkObject, "9F:FF:FF:05:00:00:00:00", "")).ParamName);
            // A scope value outside the enum is rejected as out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PluginCommand("T", "", EnumCommandIds.Browse,
                EnumClassIds.AppDevice, false, (ComponentAppScope)7));
        }

        [Fact]
        public void PluginExceptionTakesItsHresultFromTheComponentError()
        {
            PluginException error = new PluginException(EnumComponentErrs.ScopeInvalid, "Scope {0} of \"{1}\"", 7, "Browser");

            // ErrorCode comes from the component error alone, whatever the message arguments are.
            Assert.Equal(unchecked((int)0x80044E29), error.ErrorCode);
            // Message formats its arguments the way string.Format does: {0} becomes 7 and {1}
            // becomes Browser.
            Assert.Equal("Scope 7 of \"Browser\"", error.Message);
        }

        [Fact]
        public void RegisteringTheFrameworkAddsTheLnsPluginsCategory()
        {
            const string sKey = "Component Categories\\{EE7131DD-AF66-4E4C-9394-8445627C9910}";
            RegistrationServices regasm = new RegistrationServices();

            // Registering the framework assembly must create the category key, and unregistering
            // must remove it again, so the test leaves the registry as it found it.
            regasm.RegisterAssembly(typeof(PluginFramework).Assembly, AssemblyRegistrationFlags.None);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(sKey))
            {
                Assert.Equal("Garmetec LNS Plug-Ins", key.GetValue("409"));
            }

            regasm.UnregisterAssembly(typeof(PluginFramework).Assembly);
            Assert.Null(Registry.ClassesRoot.OpenSubKey(sKey));
        }

        [Fact]
        public void TheHostsPropertiesAreStoredAndReturned()
        {
            ILnsPlugin plugin = TestPlugin.Create();

            plugin.UserName = "operator";
            plugin.UserPrivileges = "admin";
            plugin.UserSubsystem = 3;
            plugin.Options = 5;
            plugin.Language = "en";
            plugin.Prelaunch = "1";
            plugin.Batch = "0";
            plugin.DevelopmentProgramId = "9F:FF:FF:05:00:00:00:00";

            // Both arrays hold boxed values and are compared element by element, so the two ints
            // are checked as ints and not as strings.
            Assert.Equal(new object[] { "operator", "admin", 3, 5, "en", "1", "0", "9F:FF:FF:05:00:00:00:00" },
                new object[] { plugin.UserName, plugin.UserPrivileges, plugin.UserSubsystem, plugin.Options,
                               plugin.Language, plugin.Prelaunch, plugin.Batch, plugin.DevelopmentProgramId });
            // Version reports the entry assembly's version and is not one of the values set above.
            Assert.Equal(Assembly.GetEntryAssembly().GetName().Version.ToString(), plugin.Version);
        }
    }
}

/*
 * xUnit tests that drive a TestPlugin through ILnsPlugin.SendCommand against the object server
 * from LcaClass.Instance(). Some tests check what Register and Unregister, sent for the
 * object-server class, do to the component apps in the global list and the system's list. Others
 * check that other commands are either refused or queued as PluginActions carrying the database
 * object their name decodes to. The constructor empties both app lists before each test. Send
 * passes the enums to SendCommand as ints.
 */
using System.Linq;
using Garmetec.LNS.Interop;
using Garmetec.LNS.Plugin;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    public class CommandTests
    {
        private readonly LcaClass _Lca = LcaClass.Instance();
        private readonly TestPlugin _Plugin = TestPlugin.Create();
        private readonly LcaComponentApps _Apps;
        private readonly LcaComponentApps _SystemApps;

        /// <summary>
        /// Both lists are emptied so each test starts with no apps at either scope. Removing index
        /// 1 until Count is 0 works because the collections are 1-based and shift down: with two
        /// apps, the second becomes number 1 once the first goes.
        /// </summary>
        public CommandTests()
        {
            _Lca.CloseGlobal();
            _Plugin.NetworkName = "Plant";
            _Apps = _Lca.ComponentApps;
            _SystemApps = _Lca.System.ComponentApps;
            foreach (LcaComponentApps apps in new LcaComponentApps[] { _Apps, _SystemApps })
            {
                while (apps.Count > 0)
                {
                    apps.Remove(1);
                }
            }
        }

        /// <summary>
        /// SendCommand is reached through the ILnsPlugin interface and takes plain ints, so the
        /// enums are cast here.
        /// </summary>
        private void Send(EnumCommandIds commandId, EnumClassIds classId, string objectName)
        {
            ((ILnsPlugin)_Plugin).SendCommand((int)commandId, (int)classId, objectName);
        }

        /// <summary>
        /// Lookup by name of an app the list lacks throws a COMException rather than giving null,
        /// so a missing app fails the test at this call.
        /// </summary>
        private LcaComponentApp App(LcaComponentApps apps, string name)
        {
            return (LcaComponentApp)apps[name];
        }

        [Fact]
        public void RegisterCreatesTheAppsAtTheirScopes()
        {
            // One Register for the object-server class puts Browser in the global list and Monitor
            // in the system's list, one app in each. Their fields come from the test plug-in's
            // info and commands.
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");

            LcaComponentApp browser = App(_Apps, "Browser");
            Assert.Equal(1, _Apps.Count);
            Assert.Equal((int)EnumCommandIds.Browse, browser.CommandId);
            Assert.Equal((short)EnumClassIds.AppDevice, browser.ComponentClassId);
            Assert.True(browser.DefaultAppFlag);
            Assert.Equal("Browses a device.", browser.Description);
            Assert.Equal("Garmetec", browser.ManufacturerId);
            Assert.Equal(_Plugin.PluginType.sProgId, browser.RegisteredServer);
            Assert.Equal("1.5", browser.VersionNumber);

            LcaComponentApp monitor = App(_SystemApps, "Monitor");
            Assert.Equal(1, _SystemApps.Count);
            Assert.Equal((int)EnumCommandIds.Monitor, monitor.CommandId);
            Assert.Equal((short)EnumClassIds.NetworkVariable, monitor.ComponentClassId);
        }

        [Fact]
        public void RegisterAgainUpdatesTheApps()
        {
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");
            App(_Apps, "Browser").Description = "Changed.";

            // The second Register finds the existing Browser app and rewrites its fields,
            // restoring the description, instead of adding a second app.
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");

            Assert.Equal(1, _Apps.Count);
            Assert.Equal("Browses a device.", App(_Apps, "Browser").Description);
        }

        [Fact]
        public void ANameHeldByAnotherServerGetsTheManufacturer()
        {
            // A Browser app owned by another ProgId is kept, so this plug-in's app takes the
            // manufacturer suffix, "Browser (Garmetec)".
            _Apps.Add("Browser", "Other.Plugin", (short)EnumClassIds.AppDevice);
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");
            Assert.Equal(_Plugin.PluginType.sProgId, App(_Apps, "Browser (Garmetec)").RegisteredServer);

            _Apps.Remove("Browser (Garmetec)");
            // Re-adding the suffixed name under Other.Plugin makes it taken too, so the next
            // Register falls to "Browser (Garmetec #1)".
            _Apps.Add("Browser (Garmetec)", "Other.Plugin", (short)EnumClassIds.AppDevice);
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");
            Assert.Equal(_Plugin.PluginType.sProgId, App(_Apps, "Browser (Garmetec #1)").RegisteredServer);
        }

        [Fact]
        public void ANewerVersionsAppIsNeitherUpdatedNorRemoved()
        {
            // Add sets only the name, server and class id, so the command id is set here to make
            // this app match the plug-in's Browse command.
            LcaComponentApp newer = _Apps.Add("Browser", _Plugin.PluginType.sProgId, (short)EnumClassIds.AppDevice);
            newer.CommandId = (int)EnumCommandIds.Browse;
            newer.VersionNumber = "9.0";

            // With version 9.0 against the plug-in's 1.5, Register leaves this app alone: the
            // count stays 1, and Description, never set, stays null.
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");
            Assert.Equal(1, _Apps.Count);
            Assert.Equal("9.0", newer.VersionNumber);
            Assert.Null(newer.Description);

            // Unregister keeps the newer app at index 1, while the system list still ends empty.
            Send(EnumCommandIds.Unregister, EnumClassIds.ObjectServer, "");
            Assert.Same(newer, _Apps[1]);
            Assert.Equal(0, _SystemApps.Count);
        }

        [Fact]
        public void UnregisterRemovesTheApps()
        {
            Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, "");

            Send(EnumCommandIds.Unregister, EnumClassIds.ObjectServer, "");

            Assert.Equal(0, _Apps.Count);
            Assert.Equal(0, _SystemApps.Count);
        }

        [Fact]
        public void TemplateScopesAreRefused()
        {
            _Plugin.Commands = new PluginCommand[]
            {
                new PluginCommand("Template", "", EnumCommandIds.Browse, EnumClassIds.DeviceTemplate, false,
                    ComponentAppScope.DeviceTemplate, "9F:FF:FF:05:00:00:00:00", "Thermostat")
            };

            // A DeviceTemplate-scope command makes Register throw with this exact code, and no app
            // at all is created.
            PluginException error = Assert.Throws<PluginException>(() => Send(EnumCommandIds.Register, EnumClassIds.ObjectServer, ""));

            Assert.Equal(unchecked((int)0x80044E28), error.ErrorCode);
            Assert.Equal(0, _Apps.Count);
        }

        [Fact]
        public void ACommandThePluginDoesNotOfferIsRefused()
        {
            // Online on an application device is not among the plug-in's commands, so SendCommand
            // throws and nothing joins the queue.
            PluginException error = Assert.Throws<PluginException>(() => Send(EnumCommandIds.Online, EnumClassIds.AppDevice, "Plant"));

            Assert.Equal(unchecked((int)0x80044E23), error.ErrorCode);
            Assert.Empty(_Plugin.Actions);
        }

        [Fact]
        public void OfferedCommandsQueueTheirDecodedObjects()
        {
            _Plugin.Commands = new PluginCommand[]
            {
                new PluginCommand("Network", "", EnumCommandIds.Browse, EnumClassIds.Network, false, ComponentAppScope.ObjectServer),
                new PluginCommand("System", "", EnumCommandIds.Browse, EnumClassIds.System, false, ComponentAppScope.ObjectServer),
                TestPlugin.Browser,
                TestPlugin.Monitor,
                new PluginCommand("ConfigProp", "", EnumCommandIds.Browse, EnumClassIds.ConfigProp, false, ComponentAppScope.ObjectServer)
            };

            // Names are slash paths from the network down: network, system, subsystem, device,
            // then a variable and its config property. One extra segment before the variable, as
            // Sensor here, makes it a variable of that LonMark object instead of the device
            // interface's.
            Send(EnumCommandIds.Browse, EnumClassIds.Network, "Plant");
            Send(EnumCommandIds.Browse, EnumClassIds.System, "Plant/Plant");
            Send(EnumCommandIds.Browse, EnumClassIds.AppDevice, "Plant/Plant/Floor1/Thermostat");
            Send(EnumCommandIds.Monitor, EnumClassIds.NetworkVariable, "Plant/Plant/Floor1/Thermostat/nvoTemp");
            Send(EnumCommandIds.Browse, EnumClassIds.ConfigProp, "Plant/Plant/Floor1/Thermostat/nvoTemp/SCPTmaxSendTime");
            Send(EnumCommandIds.Monitor, EnumClassIds.NetworkVariable, "Plant/Plant/Floor1/Thermostat/Sensor/nvoValue");
            Send(EnumCommandIds.Browse, EnumClassIds.ConfigProp, "Plant/Plant/Floor1/Thermostat/Sensor/nvoValue/SCPTminDelta");

            // The object server creates a named object on its first lookup and returns the same
            // one after that, and a new network holds a system of its own name, hence
            // "Plant/Plant". These lookups therefore reach the very objects the plug-in decoded.
            // Assert.Equal compares them by reference, since LcaObject does not override Equals,
            // and in send order.
            LcaNetwork network = (LcaNetwork)_Lca.Networks["Plant"];
            LcaSystem system = (LcaSystem)network.Systems["Plant"];
            LcaAppDevice device = (LcaAppDevice)((LcaSubsystem)system.Subsystems["Floor1"]).AppDevices["Thermostat"];
            LcaNetworkVariable variable = (LcaNetworkVariable)device.Interface.NetworkVariables["nvoTemp"];
            LcaNetworkVariable objectVariable = (LcaNetworkVariable)((LcaLonMarkObject)device.Interface.LonMarkObjects["Sensor"]).NetworkVariables["nvoValue"];
            Assert.Equal(new object[] { network, system, device, variable, variable.ConfigProperties["SCPTmaxSendTime"],
                                        objectVariable, objectVariable.ConfigProperties["SCPTminDelta"] },
                _Plugin.Actions.Select(action => action.LcaObject));
            // Index 3 is the fourth action, the first Monitor, which keeps its ids and its full
            // object name.
            PluginAction monitor = _Plugin.Actions.ElementAt(3);
            Assert.Equal(EnumCommandIds.Monitor, monitor.CommandId);
            Assert.Equal(EnumClassIds.NetworkVariable, monitor.ComponentClassId);
            Assert.Equal("Plant/Plant/Floor1/Thermostat/nvoTemp", monitor.ObjectName);
        }

        [Fact]
        public void ActivationStartsANewQueue()
        {
            Send(EnumCommandIds.Browse, EnumClassIds.AppDevice, "Plant/Plant/Floor1/Thermostat");
            ((ILnsPlugin)_Plugin).Visible = true;

            // Setting Visible activates the plug-in, which starts a new queue, so only the Valve
            // action sent afterwards is left.
            Send(EnumCommandIds.Browse, EnumClassIds.AppDevice, "Plant/Plant/Floor1/Valve");

            Assert.Equal("Plant/Plant/Floor1/Valve", Assert.Single(_Plugin.Actions).ObjectName);
        }
    }
}

/*
 * Tests the LcaClass singleton: OpenGlobal sets the mode and the object-server flags from the
 * transport, OpenNetwork records the current network and system, and CloseGlobal tears everything
 * down. Every test shares the one instance, so each starts by closing it.
 */
using Garmetec.LNS.Interop;
using Garmetec.LNS.Plugin;
using Xunit;

// The framework keeps process-wide state (the LcaClass singleton, object and lock counts, the
// registry), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garmetec.LNS.Plugin.Tests
{
    public class LcaClassTests
    {
        /// <summary>
        /// Instance hands back the same process-wide object to every test class.
        /// </summary>
        private readonly LcaClass _Lca = LcaClass.Instance();

        public LcaClassTests()
        {
            // xUnit builds a new test-class object for each test, so this reset runs before every
            // test and no state carries over from the one before.
            _Lca.CloseGlobal();
        }

        [Theory]
        [InlineData(RemoteTransportFlags.REMOTE_LOCAL, false, 2048)]
        [InlineData(RemoteTransportFlags.REMOTE_NSI_FLAG, true, 2048 | 32)]
        [InlineData(RemoteTransportFlags.REMOTE_IP_FLAG, true, 2048 | 16)]
        public void OpenGlobalSetsModeAndFlagsFromTheTransport(RemoteTransportFlags transport, bool remote, int flags)
        {
            Assert.True(_Lca.OpenGlobal(transport));

            Assert.True(_Lca.IsOpen);
            Assert.False(_Lca.SingleUserMode);
            Assert.Equal(remote, _Lca.RemoteFlag);
            Assert.Equal(flags, _Lca.Flags);
        }

        [Fact]
        public void OpenNetworkRecordsNetworkAndSystemAndSetsTheInterface()
        {
            _Lca.OpenGlobal(RemoteTransportFlags.REMOTE_LOCAL);
            LcaSystem system = (LcaSystem)((LcaNetwork)_Lca.Networks["Plant"]).Systems[1];
            // Clearing the name lets the last assertion show that OpenNetwork fills it in again.
            system.ApplicationName = null;

            Assert.True(_Lca.OpenNetwork("Plant", "LON1", false));

            // The lookup uses "plant" against the name "Plant", so the Networks collection is
            // expected to match names without regard to case.
            Assert.Same(_Lca.Networks["plant"], _Lca.Network);
            Assert.Same(system, _Lca.System);
            Assert.True(_Lca.Network.IsOpen);
            Assert.True(system.IsOpen);
            // Passing "LON1" binds that interface to the system's network service device.
            Assert.Same(_Lca.NetworkInterfaces["LON1"], system.NetworkServiceDevice.NetworkInterface);
            Assert.False(string.IsNullOrEmpty(system.ApplicationName));
        }

        [Fact]
        public void OpeningAnotherNetworkClosesTheFirst()
        {
            _Lca.OpenGlobal(RemoteTransportFlags.REMOTE_LOCAL);
            // A null interface name is accepted when the network is opened.
            _Lca.OpenNetwork("Plant", null, false);
            LcaNetwork first = _Lca.Network;
            LcaSystem firstSystem = _Lca.System;

            // Opening a second network while the first is still open must close the first network
            // and its system.
            Assert.True(_Lca.OpenNetwork("Office", null, false));

            Assert.False(first.IsOpen);
            Assert.False(firstSystem.IsOpen);
            Assert.Equal("Office", _Lca.Network.Name);
        }

        [Fact]
        public void CloseGlobalClosesAll()
        {
            _Lca.OpenGlobal(RemoteTransportFlags.REMOTE_LOCAL);
            _Lca.OpenNetwork("Plant", null, false);
            LcaNetwork network = _Lca.Network;
            LcaSystem system = _Lca.System;

            Assert.True(_Lca.CloseGlobal());

            Assert.False(system.IsOpen);
            Assert.False(network.IsOpen);
            Assert.False(_Lca.IsOpen);
            Assert.Null(_Lca.Network);
            Assert.Null(_Lca.System);
        }
    }
}

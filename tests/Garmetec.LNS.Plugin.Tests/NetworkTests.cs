/*
 * Drives network opening through the properties a host sets on a plug-in. Setting NetworkName
 * opens the LcaClass singleton and the named network, using whatever interface, remote and
 * transport settings were stored before it. Once the network is open, those settings accept only
 * their current values. Each test gets a fresh plug-in and starts with the singleton closed.
 */
using System.Reflection;
using Garmetec.LNS.Interop;
using Garmetec.LNS.Plugin;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    public class NetworkTests
    {
        private readonly LcaClass _Lca = LcaClass.Instance();
        private readonly ILnsPlugin _Plugin = TestPlugin.Create();

        public NetworkTests()
        {
            _Lca.CloseGlobal();
        }

        [Fact]
        public void NetworkNameOpensTheNetworkRemotelyThroughTheNamedInterface()
        {
            // The interface name must be stored before NetworkName, since the NetworkName setter
            // is what opens the network.
            _Plugin.NetworkInterfaceName = "LON1";
            _Plugin.NetworkName = "Plant";

            Assert.True(_Lca.IsOpen);
            Assert.Equal("Plant", _Lca.Network.Name);
            Assert.True(_Lca.System.IsOpen);
            Assert.True(_Plugin.Remote);
            Assert.Same(_Lca.NetworkInterfaces["LON1"], _Lca.ActiveRemoteNI);
        }

        [Theory]
        [InlineData("NetworkName")]
        [InlineData("NetworkInterfaceName")]
        [InlineData("Remote")]
        [InlineData("RemoteTransport")]
        public void NetworkPropertiesAreReadOnlyOnceTheNetworkIsOpen(string property)
        {
            _Plugin.NetworkName = "Plant";
            PropertyInfo pi = typeof(ILnsPlugin).GetProperty(property);
            object value = pi.GetValue(_Plugin, null);
            // Builds a value that differs from the current one: a bool is flipped, an int goes up
            // by one (for example a transport of 16 becomes 17), and anything else becomes
            // "Office".
            object other = value is bool ? (object)!(bool)value : value is int ? (object)((int)value + 1) : "Office";

            // Setting a property to the value it already has is allowed even after the network is
            // open.
            pi.SetValue(_Plugin, value, null);
            // PropertyInfo.SetValue wraps any exception the setter throws, so the PluginException
            // is found as the inner exception.
            TargetInvocationException exc = Assert.Throws<TargetInvocationException>(() => pi.SetValue(_Plugin, other, null));

            PluginException error = Assert.IsType<PluginException>(exc.InnerException);
            Assert.Equal(LcaClass.LcaErrorCode + 20000, error.ErrorCode);
            Assert.Contains(property, error.Message);
            // The refused set leaves the property unchanged.
            Assert.Equal(value, pi.GetValue(_Plugin, null));
        }

        [Theory]
        [InlineData(false, RemoteTransportFlags.REMOTE_UNKNOWN, 2048)]
        [InlineData(true, RemoteTransportFlags.REMOTE_UNKNOWN, 2048 | 32)]
        [InlineData(false, RemoteTransportFlags.REMOTE_IP_FLAG, 2048 | 16)]
        public void RemoteAndRemoteTransportChooseTheObjectServerFlags(bool remote, RemoteTransportFlags transport, int flags)
        {
            _Plugin.Remote = remote;
            // REMOTE_UNKNOWN stands for "leave RemoteTransport unset", so that row tests Remote on
            // its own.
            if (transport != RemoteTransportFlags.REMOTE_UNKNOWN)
            {
                _Plugin.RemoteTransport = (int)transport;
            }

            _Plugin.NetworkName = "Plant";

            Assert.Equal(flags, _Lca.Flags);
            // Either the Remote property or an explicit transport makes the connection remote.
            Assert.Equal(remote || transport != RemoteTransportFlags.REMOTE_UNKNOWN, _Lca.RemoteFlag);
        }
    }
}

/*
 * Keeps one shared object-server instance per process and drives the plug-in's open and close
 * sequence on it. OpenGlobal sets the server's mode and flags from the remote-transport setting
 * and opens it. OpenNetwork opens a named network and its system, can point the system's network
 * service device at a named network interface, and records both in the Network and System
 * properties. CloseNetwork closes the system and then the network, and CloseGlobal runs
 * CloseNetwork before closing the server. Each step judges success by reading IsOpen after the
 * call, and logs through PluginFramework.
 */
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// <para>
    /// <see cref="Garmetec.LNS.Interop.LcaObjectServerClass"/> singleton object.
    /// </para>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class LcaClass : Garmetec.LNS.Interop.LcaObjectServerClass
    {
        #region Constants

        /// <summary>
        /// Base error code for LCA errors.
        /// Used by the <see cref="Garmetec.LNS.Plugin.PluginException"/> constructor.
        /// </summary>
        public const int LcaErrorCode = unchecked((int)0x80040000);

        #endregion Constants

        #region Fields

        // Instance of LcaClass
        private static LcaClass _Instance = null;

        /// <summary>
        /// Network Object, which is used by entire plug-in.
        /// </summary>
        private LcaNetwork _Network = null;

        /// <summary>
        /// <para>
        /// System object, which is used by entire plug-in.
        /// </para>
        /// <para>Note: there can only be one <see cref="Garmetec.LNS.Interop.LcaSystem"/>
        /// open in a <see cref="Garmetec.LNS.Interop.LcaNetwork"/> at a time.</para>
        /// </summary>
        private LcaSystem _System = null;

        #endregion Fields

        #region Construction

        /// <summary>
        /// <para>
        /// Prevent clients from explicitly acquiring instances of <see cref="Garmetec.LNS.Plugin.LcaClass"/>.
        /// </para>
        /// <para>
        /// Use <see cref="Instance()"/> method to get access to  the singleton instance of this class,
        /// <see cref="Garmetec.LNS.Plugin.LcaClass"/>.
        /// </para>
        /// </summary>
        private LcaClass()
            : base()
        {
        }

        /// <summary>
        /// Acquire the singleton instance of this class, <see cref="Garmetec.LNS.Plugin.LcaClass"/>.
        /// </summary>
        /// <returns>Instance of <see cref="Garmetec.LNS.Plugin.LcaClass"/></returns>
        public static LcaClass Instance()
        {
            // The lock makes the null check and the creation one step, so threads racing on the
            // first call all get the same instance and the creation message is logged once.
            lock (typeof(LcaClass))
            {
                if (_Instance == null)
                {
                    PluginFramework.Info("Creating LCA Object Server.");
                    _Instance = new LcaClass();
                }
                // Later calls return the stored instance; nothing in this class resets it to null.
                return _Instance;
            }
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// <para>
        /// Getter/Setter for <see cref="Garmetec.LNS.Plugin.LcaClass.Network"/> property.
        /// </para>
        /// </summary>
        public LcaNetwork Network
        {
            // Null until OpenNetwork has opened a network, and null again after CloseNetwork
            // closes it; a network whose system then failed to open stays recorded here.
            get { return _Network; }
            internal set { _Network = value; }
        }

        /// <summary>
        /// <para>
        /// Getter/Setter for <see cref="Garmetec.LNS.Plugin.LcaClass.System"/> property.
        /// </para>
        /// </summary>
        public LcaSystem System
        {
            get { return _System; }
            internal set { _System = value; }
        }

        #endregion Properties

        #region LcaObjectServer

        /// <summary>
        /// Open LCA Object
        /// </summary>
        /// <param name="remoteFlag">were we invoked as a remote transport appliation?</param>
        /// <returns>True if success, false if failed.</returns>
        public bool OpenGlobal(RemoteTransportFlags remoteFlag)
        {
            // An open server returns true at once, so a later call with a different remoteFlag
            // changes neither the mode nor the flags.
            if (IsOpen)
            {
                return true;
            }

            SingleUserMode = false;
            // Any value other than REMOTE_LOCAL counts as remote.
            RemoteFlag = (remoteFlag != RemoteTransportFlags.REMOTE_LOCAL);

            // Base flag value used for every open; the remote bits below are ORed onto it.
            int lcaFlags = 2048;

            // A nonzero remoteFlag adds exactly one of two bits: 16 when the IP flag is present,
            // 32 otherwise. For example, a flag with the IP bit gives 2048 | 16 = 2064, and any
            // other nonzero flag gives 2048 | 32 = 2080.
            if (remoteFlag != 0)
            {
                if ((remoteFlag & RemoteTransportFlags.REMOTE_IP_FLAG) != 0)
                {
                    lcaFlags |= 16;
                }
                else
                {
                    lcaFlags |= 32;
                }
            }
            Flags = lcaFlags;

            /*----------------------
            | Open LCA Object
            |---------------------*/
            PluginFramework.Debug("Opening LNS ObjectServer.");

            Open();

            // The `Open` function might succeed even if the Lca Object is unable to open.
            // For instance, if this plugin attempts to open the lca object remotely but there
            // is a local lns server running on the machine.
            if (IsOpen == false)
            {
                // Failure shows only in the false return and the log; nothing is thrown, and the
                // mode and flags set above stay assigned.
                PluginFramework.Error("Failed to open LNS ObjectServer!");
                return false;
            }

            PluginFramework.Info("Successfully opened LNS ObjectServer.");
            return true;
        }

        /// <summary>
        /// Open Network and System object
        /// </summary>
        /// <param name="sNetworkName">Name of the network which plugin needs to open.</param>
        /// <param name="sNetworkInterfaceName">Name of the network interface card from which plugin needs to access network. 
        /// 'NetworkInterfaceName' param is ignored when 'strNetwork' path goes on device.</param>
        /// <param name="bRemote">if this plugin needs to use the'Remote Transport' technology for accessing LONWORKS Network</param>
        /// <returns>True if success, false if failed.</returns>
        public bool OpenNetwork(string sNetworkName, string sNetworkInterfaceName, bool bRemote)
        {
            // close any other open network
            if (Network != null && Network.IsOpen && string.Compare(Network.Name, sNetworkName, true) != 0)
            {
                // Reached only when a network with a different name, compared ignoring case, is
                // open, so asking for "Plant" while "PLANT" is open keeps it. If this close fails,
                // the old Network and System stay recorded until replaced below.
                CloseNetwork(); // ignore errors
            }

            // A null or empty name leaves the device's interface setting alone, and in remote mode
            // makes the active remote interface null.
            bool noNetworkInterface = string.IsNullOrEmpty(sNetworkInterfaceName);
            LcaNetworkInterface networkInterface = null;
            if (!noNetworkInterface)
            {
                // find the network interface
                LcaNetworkInterfaces networkInterfaces = (LcaNetworkInterfaces)NetworkInterfaces;
                // Looked up by name in the server's collection and cast to LcaNetworkInterface
                // without a check.
                networkInterface = (LcaNetworkInterface)networkInterfaces[sNetworkInterfaceName];
            }

            // Save remote LCA NI
            if (bRemote)
            {
                // The remote interface is recorded before the network is opened.
                this.ActiveRemoteNI = networkInterface;
            }

            /*------------------------------
            | Open LCA Network
            |-----------------------------*/
            LcaNetworks networks = (LcaNetworks)Networks;
            LcaNetwork network = (LcaNetwork)networks[sNetworkName];
            // A network that is already open is reused without calling Open again.
            if (network.IsOpen == false)
            {
                PluginFramework.Debug("Opening LNS Network(\"{0}\").", network.Name);
                network.Open();
                if (network.IsOpen == false)
                {
                    PluginFramework.Error("Failed to open LNS Network(\"{0}\")!", network.Name);
                    // Network is not updated on this path, so it keeps its previous value, or null
                    // if a different network was closed above.
                    return false;
                }
                else
                {
                    PluginFramework.Info("Successfully opened LNS Network(\"{0}\").", network.Name);
                }
            }
            // Save newly opened network
            this.Network = network;

            // Get the default system, which as of this writing is the only system available in a network
            LcaSystems systems = (LcaSystems)network.Systems;
            // Takes the entry at index 1, which the code treats as the network's single default
            // system.
            LcaSystem system = (LcaSystem)systems[1];

            // Remote mode skips the network service device entirely; its interface is neither read
            // nor set.
            if (bRemote == false)
            {
                // Retrieve the network service device
                LcaNetworkServiceDevice networkServiceDevice = (LcaNetworkServiceDevice)system.NetworkServiceDevice;

                /*-------------------------------
                | Check network service device
                | network interface.
                |------------------------------*/
                LcaNetworkInterface prevNetworkInterface = null;
                // Only the read of the current interface is guarded; a COMException leaves
                // prevNetworkInterface null, the same as having no interface.
                try
                {
                    if (noNetworkInterface)
                    {
                        prevNetworkInterface = (LcaNetworkInterface)networkServiceDevice.NetworkInterface;
                    }
                }
                catch (global::System.Runtime.InteropServices.COMException)
                {
                    // No NI is set, this is okay, drop this exception
                }

                // Three outcomes: a given name assigns the looked-up interface; no name with an
                // existing interface leaves the device unchanged; no name and no readable
                // interface assigns null.
                if (!noNetworkInterface)
                {
                    networkServiceDevice.NetworkInterface = networkInterface;
                }
                /*-------------------------------
                | network service device
                | network interface is not defined.
                |------------------------------*/
                else if (prevNetworkInterface == null)
                {
                    networkServiceDevice.NetworkInterface = null;
                }
            }

            /*------------------------------
            | Open LCA System
            |-----------------------------*/
            // people can change the name, so do this quick fix:
            if (string.IsNullOrEmpty(system.ApplicationName))
            {
                // An empty application name is filled from the resource string before the system
                // opens.
                system.ApplicationName = Properties.Resources.IDS_LNS_APPLICATION_NAME;
            }

            if (system.IsOpen == false)
            {
                PluginFramework.Debug("Opening LNS System(\"{0}\").", system.Name);
                system.Open();
                if (system.IsOpen == false)
                {
                    PluginFramework.Error("Failed to open LNS System(\"{0}\")!", system.Name);
                    // Network was already recorded, so it stays open and set while System keeps
                    // its old value; CloseNetwork undoes the network.
                    return false;
                }
                else
                {
                    PluginFramework.Info("Successfully opened LNS System(\"{0}\").", system.Name);
                }
            }
            // Save newly opened system
            this.System = system;

            // done
            return true;
        }

        /// <summary>
        /// Close Network and System object
        /// </summary>
        /// <returns>True if success, false if failed.</returns>
        public bool CloseNetwork()
        {
            // The system is closed before the network it came from; with neither recorded, both
            // blocks are skipped and the result is true.
            if (this.System != null)
            {
                /*------------------------------
                | Close LCA System
                |-----------------------------*/
                if (this.System.IsOpen)
                {
                    PluginFramework.Debug("Closing LNS System(\"{0}\").", this.System.Name);
                    this.System.Close();
                    if (this.System.IsOpen)
                    {
                        PluginFramework.Error("Failed to close LNS System(\"{0}\")!", this.System.Name);
                        // Returning here leaves System and Network both recorded, so a later call
                        // retries from the system.
                        return false;
                    }
                    else
                    {
                        PluginFramework.Info("Successfully closed LNS System(\"{0}\").", this.System.Name);
                    }
                }
                // The reference is cleared even when the system was not open.
                this.System = null;
            }

            if (Network != null)
            {
                /*------------------------------
                | Close LCA Network
                |-----------------------------*/
                if (Network.IsOpen)
                {
                    PluginFramework.Debug("Closing LNS Network(\"{0}\").", Network.Name);
                    Network.Close();
                    if (Network.IsOpen)
                    {
                        PluginFramework.Error("Failed to close LNS Network(\"{0}\")!", Network.Name);
                        // System is already null here, but Network stays recorded and open.
                        return false;
                    }
                    else
                    {
                        PluginFramework.Info("Successfully closed LNS Network(\"{0}\").", Network.Name);
                    }
                }
                Network = null;
            }
            // done
            return true;
        }

        /// <summary>
        /// Close LCA Object
        /// </summary>
        /// <returns>True if success, false if failed.</returns>
        public bool CloseGlobal()
        {
            // If the system or network stays open, the server is left open and false is returned.
            if (!CloseNetwork())
            {
                return false;
            }

            /*------------------------------
            | Close LCA Object
            |-----------------------------*/
            if (IsOpen)
            {
                PluginFramework.Debug("Closing LNS ObjectServer.");
                Close();
                // A server that was not open skips this block, and the method returns true.
                if (IsOpen)
                {
                    PluginFramework.Error("Failed to close LNS ObjectServer!");
                    return false;
                }
                else
                {
                    PluginFramework.Info("Successfully closed ObjectServer.");
                }
            }

            // done
            return true;
        }

        #endregion LcaObjectServer
    }
}

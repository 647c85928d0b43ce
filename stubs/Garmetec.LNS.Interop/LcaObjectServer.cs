/*
 * Stand-in for the LNS Object Server's COM interop (Garmetec.LNS.Interop), which this machine
 * can't have: an in-memory object server with only the members that the plug-in framework calls.
 * Its database holds whatever the caller names: a network, system, subsystem, device, variable and
 * so on that isn't there yet is created with that name on its first lookup by name, and the same
 * object comes back after that. A new network holds one system named like it. Open and Close only
 * set IsOpen. ComponentApps is a real registry: Add creates an app, Remove deletes it, and a name
 * that isn't there throws the COMException that the object server throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Garmetec.LNS.Interop
{
    /// <summary>
    /// A named object of the database.
    /// </summary>
    public class LcaObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// An object that is opened before use and closed after it.
    /// </summary>
    public class LcaOpenObject : LcaObject
    {
        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    /// <summary>
    /// A collection indexed by a 1-based number or by a name compared ignoring case.
    /// </summary>
    public class LcaCollection<T> where T : LcaObject, new()
    {
        private readonly List<T> _Items = new List<T>();

        public int Count
        {
            get { return _Items.Count; }
        }

        public object this[object index]
        {
            get { return Find(index); }
        }

        internal T Create(string name)
        {
            T item = new T();
            item.Name = name;
            _Items.Add(item);
            return item;
        }

        internal void Delete(object index)
        {
            _Items.Remove(Find(index));
        }

        /// <summary>
        /// Called for a name that isn't there yet: creates the object.
        /// </summary>
        protected virtual T Missing(string name)
        {
            return Create(name);
        }

        private T Find(object index)
        {
            string name = index as string;
            if (name == null)
            {
                int number = Convert.ToInt32(index);
                if (number < 1 || number > _Items.Count)
                {
                    // DISP_E_BADINDEX
                    throw new COMException("Index " + number + " is out of range.", unchecked((int)0x8002000B));
                }
                return _Items[number - 1];
            }

            T item = _Items.Find(delegate(T candidate) { return string.Compare(candidate.Name, name, true) == 0; });
            return item ?? Missing(name);
        }
    }

    public class LcaNetworkInterfaces : LcaCollection<LcaNetworkInterface>
    {
    }

    public class LcaSystems : LcaCollection<LcaSystem>
    {
    }

    public class LcaNetworks : LcaCollection<LcaNetwork>
    {
        protected override LcaNetwork Missing(string name)
        {
            LcaNetwork network = Create(name);
            network.Systems.Create(name);
            return network;
        }
    }

    public class LcaComponentApps : LcaCollection<LcaComponentApp>
    {
        public LcaComponentApp Add(string name, string registeredServer, short componentClassId)
        {
            LcaComponentApp app = Create(name);
            app.RegisteredServer = registeredServer;
            app.ComponentClassId = componentClassId;
            return app;
        }

        public void Remove(object index)
        {
            Delete(index);
        }

        protected override LcaComponentApp Missing(string name)
        {
            throw new COMException("ComponentApp \"" + name + "\" not found.", unchecked((int)0x8004426E));
        }
    }

    /// <summary>
    /// The object server: its network interfaces, networks and global component apps.
    /// </summary>
    public class LcaObjectServerClass : LcaOpenObject
    {
        private readonly LcaNetworkInterfaces _NetworkInterfaces = new LcaNetworkInterfaces();
        private readonly LcaNetworks _Networks = new LcaNetworks();
        private readonly LcaComponentApps _ComponentApps = new LcaComponentApps();

        public bool SingleUserMode { get; set; }

        public bool RemoteFlag { get; set; }

        public int Flags { get; set; }

        public LcaNetworkInterface ActiveRemoteNI { get; set; }

        public LcaNetworkInterfaces NetworkInterfaces
        {
            get { return _NetworkInterfaces; }
        }

        public LcaNetworks Networks
        {
            get { return _Networks; }
        }

        public LcaComponentApps ComponentApps
        {
            get { return _ComponentApps; }
        }
    }

    public class LcaComponentApp : LcaObject
    {
        public string VersionNumber { get; set; }
        public short ComponentClassId { get; set; }
        public int CommandId { get; set; }
        public string RegisteredServer { get; set; }
        public bool DefaultAppFlag { get; set; }
        public string Description { get; set; }
        public string ManufacturerId { get; set; }
    }

    public class LcaNetworkInterface : LcaObject
    {
    }

    public interface ILcaNetwork
    {
        LcaCollection<LcaObject> Channels { get; }
        LcaCollection<LcaNetworkServiceDevice> NetworkServiceDevices { get; }
        LcaSystems Systems { get; }
    }

    public class LcaNetwork : LcaOpenObject, ILcaNetwork
    {
        private readonly LcaCollection<LcaObject> _Channels = new LcaCollection<LcaObject>();
        private readonly LcaCollection<LcaNetworkServiceDevice> _NetworkServiceDevices = new LcaCollection<LcaNetworkServiceDevice>();
        private readonly LcaSystems _Systems = new LcaSystems();

        public LcaCollection<LcaObject> Channels
        {
            get { return _Channels; }
        }

        public LcaCollection<LcaNetworkServiceDevice> NetworkServiceDevices
        {
            get { return _NetworkServiceDevices; }
        }

        public LcaSystems Systems
        {
            get { return _Systems; }
        }
    }

    public interface ILcaSystem
    {
        LcaTemplateLibrary TemplateLibrary { get; }
        LcaNetworkServiceDevice NetworkServiceDevice { get; }
        LcaCollection<LcaObject> Connections { get; }
        LcaCollection<LcaObject> Subnets { get; }
        LcaCollection<LcaSubsystem> Subsystems { get; }
    }

    public class LcaSystem : LcaOpenObject, ILcaSystem
    {
        private readonly LcaTemplateLibrary _TemplateLibrary = new LcaTemplateLibrary();
        private readonly LcaNetworkServiceDevice _NetworkServiceDevice = new LcaNetworkServiceDevice();
        private readonly LcaCollection<LcaObject> _Connections = new LcaCollection<LcaObject>();
        private readonly LcaCollection<LcaObject> _Subnets = new LcaCollection<LcaObject>();
        private readonly LcaCollection<LcaSubsystem> _Subsystems = new LcaCollection<LcaSubsystem>();
        private readonly LcaComponentApps _ComponentApps = new LcaComponentApps();

        public string ApplicationName { get; set; }

        public LcaTemplateLibrary TemplateLibrary
        {
            get { return _TemplateLibrary; }
        }

        public LcaNetworkServiceDevice NetworkServiceDevice
        {
            get { return _NetworkServiceDevice; }
        }

        public LcaCollection<LcaObject> Connections
        {
            get { return _Connections; }
        }

        public LcaCollection<LcaObject> Subnets
        {
            get { return _Subnets; }
        }

        public LcaCollection<LcaSubsystem> Subsystems
        {
            get { return _Subsystems; }
        }

        public LcaComponentApps ComponentApps
        {
            get { return _ComponentApps; }
        }
    }

    public interface ILcaNetworkServiceDevice
    {
        LcaNetworkInterface NetworkInterface { get; set; }
    }

    public class LcaNetworkServiceDevice : LcaObject, ILcaNetworkServiceDevice
    {
        public LcaNetworkInterface NetworkInterface { get; set; }
    }

    public interface ILcaTemplateLibrary
    {
        LcaCollection<LcaObject> ConnectDescTemplates { get; }
        LcaCollection<LcaObject> DeviceTemplates { get; }
    }

    public class LcaTemplateLibrary : LcaObject, ILcaTemplateLibrary
    {
        private readonly LcaCollection<LcaObject> _ConnectDescTemplates = new LcaCollection<LcaObject>();
        private readonly LcaCollection<LcaObject> _DeviceTemplates = new LcaCollection<LcaObject>();

        public LcaCollection<LcaObject> ConnectDescTemplates
        {
            get { return _ConnectDescTemplates; }
        }

        public LcaCollection<LcaObject> DeviceTemplates
        {
            get { return _DeviceTemplates; }
        }
    }

    public interface ILcaSubsystem
    {
        LcaCollection<LcaSubsystem> Subsystems { get; }
        LcaCollection<LcaAppDevice> AppDevices { get; }
        LcaCollection<LcaObject> RouterDevices { get; }
    }

    public class LcaSubsystem : LcaObject, ILcaSubsystem
    {
        private readonly LcaCollection<LcaSubsystem> _Subsystems = new LcaCollection<LcaSubsystem>();
        private readonly LcaCollection<LcaAppDevice> _AppDevices = new LcaCollection<LcaAppDevice>();
        private readonly LcaCollection<LcaObject> _RouterDevices = new LcaCollection<LcaObject>();

        public LcaCollection<LcaSubsystem> Subsystems
        {
            get { return _Subsystems; }
        }

        public LcaCollection<LcaAppDevice> AppDevices
        {
            get { return _AppDevices; }
        }

        public LcaCollection<LcaObject> RouterDevices
        {
            get { return _RouterDevices; }
        }
    }

    public interface ILcaAppDevice
    {
        LcaInterface Interface { get; }
    }

    public class LcaAppDevice : LcaObject, ILcaAppDevice
    {
        private readonly LcaInterface _Interface = new LcaInterface();

        public LcaInterface Interface
        {
            get { return _Interface; }
        }
    }

    public interface ILcaInterface
    {
        LcaCollection<LcaLonMarkObject> LonMarkObjects { get; }
        LcaCollection<LcaObject> MessageTags { get; }
        LcaCollection<LcaNetworkVariable> NetworkVariables { get; }
        LcaCollection<LcaObject> ConfigProperties { get; }
    }

    public class LcaInterface : LcaObject, ILcaInterface
    {
        private readonly LcaCollection<LcaLonMarkObject> _LonMarkObjects = new LcaCollection<LcaLonMarkObject>();
        private readonly LcaCollection<LcaObject> _MessageTags = new LcaCollection<LcaObject>();
        private readonly LcaCollection<LcaNetworkVariable> _NetworkVariables = new LcaCollection<LcaNetworkVariable>();
        private readonly LcaCollection<LcaObject> _ConfigProperties = new LcaCollection<LcaObject>();

        public LcaCollection<LcaLonMarkObject> LonMarkObjects
        {
            get { return _LonMarkObjects; }
        }

        public LcaCollection<LcaObject> MessageTags
        {
            get { return _MessageTags; }
        }

        public LcaCollection<LcaNetworkVariable> NetworkVariables
        {
            get { return _NetworkVariables; }
        }

        public LcaCollection<LcaObject> ConfigProperties
        {
            get { return _ConfigProperties; }
        }
    }

    public interface ILcaNetworkVariable
    {
        LcaCollection<LcaObject> ConfigProperties { get; }
    }

    public class LcaNetworkVariable : LcaObject, ILcaNetworkVariable
    {
        private readonly LcaCollection<LcaObject> _ConfigProperties = new LcaCollection<LcaObject>();

        public LcaCollection<LcaObject> ConfigProperties
        {
            get { return _ConfigProperties; }
        }
    }

    public interface ILcaLonMarkObject
    {
        LcaCollection<LcaNetworkVariable> NetworkVariables { get; }
        LcaCollection<LcaObject> ConfigProperties { get; }
    }

    public class LcaLonMarkObject : LcaObject, ILcaLonMarkObject
    {
        private readonly LcaCollection<LcaNetworkVariable> _NetworkVariables = new LcaCollection<LcaNetworkVariable>();
        private readonly LcaCollection<LcaObject> _ConfigProperties = new LcaCollection<LcaObject>();

        public LcaCollection<LcaNetworkVariable> NetworkVariables
        {
            get { return _NetworkVariables; }
        }

        public LcaCollection<LcaObject> ConfigProperties
        {
            get { return _ConfigProperties; }
        }
    }
}

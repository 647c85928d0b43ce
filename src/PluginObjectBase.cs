/*
 * Base class for a COM-exposed plug-in object that a host drives through numbered dispatch
 * properties and SendCommand. Window properties (Height, Left, Top, Width, Minimized, Visible)
 * keep a cached field and, once a PluginForm is attached, read from and write to that form by
 * property name. The network properties NetworkInterfaceName, Remote and RemoteTransport are
 * writable until setting NetworkName opens the global object and the network through LcaClass;
 * after that, a write with a different value throws. SendCommand either registers or unregisters
 * the subclass's PluginCommands as ComponentApps, or checks the command, resolves its
 * slash-separated object name with DecodeObjectName and queues a PluginAction. NetworkName must
 * therefore be set after the settings it reads, and before any command that needs Lca.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// Hidden from COM type export itself; the registration hooks below receive the concrete Type
	/// being registered.
	/// </summary>
	[ComVisible(false)]
	public abstract class PluginObjectBase : ReferenceCountedObjectBase, ILnsPlugin
	{
		#region Constructors / Destructor

		/// <summary>
		/// Logs the native thread id so each plug-in object can be matched to the thread that
		/// created it.
		/// </summary>
		protected PluginObjectBase()
		{
			PluginFramework.Info("PluginObjectBase created. (TID: {0})", PluginServerBase.GetCurrentThreadId());
		}

		/// <summary>
		/// The finalizer only logs; the object holds nothing of its own to release here.
		/// </summary>
		~PluginObjectBase()
		{
			PluginFramework.Info("PluginObjectBase destroyed.");
		}

		#endregion // Constructors / Destructor

		#region Static Functions

		/// <summary>
		/// Runs during COM registration with the Type being registered and records it as an
		/// out-of-process class, passing true as the second argument.
		/// </summary>
		[ComRegisterFunction]
		[SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods")]
		protected static void RegisterClass(Type tClass)
		{
			PluginServerBase.RegisterOutOfProcessClass(tClass, true);
		}

		/// <summary>
		/// Counterpart of RegisterClass, run during COM unregistration.
		/// </summary>
		[ComUnregisterFunction]
		[SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods")]
		protected static void UnregisterClass(Type tClass)
		{
			PluginServerBase.UnregisterOutOfProcessClass(tClass);
		}

		#endregion // Static Functions

		#region Private Member Variables

		/// <summary>
		/// Assigned from outside through PluginType. MultiUse, command registration and
		/// FindMatchingComponentApp all dereference it, so it must be set before any of them run.
		/// </summary>
		private PluginTypeInfo m_PluginType = null;
		/// <summary>
		/// Stays null until the NetworkName setter runs. DecodeObjectName and the scope lookups
		/// read it, so they depend on NetworkName having been set first.
		/// </summary>
		private LcaClass m_Lca = null;
		/// <summary>
		/// Set when Visible becomes true. The next queued command clears the queue and resets this
		/// flag.
		/// </summary>
		private bool m_Activated = false;
		/// <summary>
		/// Holds the commands SendCommand accepted, in arrival order.
		/// </summary>
		private Queue<PluginAction> m_Actions = new Queue<PluginAction>();

		#endregion // Private Member Variables

		#region Protected Member Variables

		/// <summary>
		/// The geometry and window fields are the values reported while no form is attached; with a
		/// form, each getter overwrites them from the live form.
		/// </summary>
		protected int m_Height = 0;
		/// <summary>
		/// Fields that have no setter in this class (LcaVersion, ManufacturerID, ManufacturerName,
		/// Name) keep these initial values unless a subclass assigns them.
		/// </summary>
		protected string m_LcaVersion = null;
		protected int m_Left = 0;
		protected string m_ManufacturerID = null;
		protected string m_ManufacturerName = null;
		protected bool m_Minimized = false;
		protected string m_Name = null;
		protected string m_NetworkInterfaceName = null;
		protected string m_NetworkName = null;
		protected bool m_Remote = false;
		protected int m_Top = 0;
		protected string m_UserName = null;
		protected string m_UserPrivileges = null;
		/// <summary>
		/// Reported by Version; taken from the version of the process's entry assembly rather than
		/// this library's.
		/// </summary>
		protected string m_Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
		protected bool m_Visible = false;
		protected int m_Width = 0;
		protected int m_UserSubsystem = 0;
		/// <summary>
		/// REMOTE_UNKNOWN makes RemoteFlag derive the transport from m_Remote instead of using this
		/// field.
		/// </summary>
		protected RemoteTransportFlags m_RemoteTransport = RemoteTransportFlags.REMOTE_UNKNOWN;
		protected int m_Options = -1;
		protected string m_Language = null;
		protected string m_Prelaunch = null;
		protected string m_Batch = null;
		protected string m_DevelopmentProgramId = null;
		/// <summary>
		/// Becomes true only when both OpenGlobal and OpenNetwork succeed. From then on, the
		/// network properties accept only their current value.
		/// </summary>
		protected bool m_NetworkIsOpen = false;
		/// <summary>
		/// Records an explicit write to Remote or RemoteTransport, so NetworkInterfaceName stops
		/// deriving m_Remote.
		/// </summary>
		protected bool m_RemoteSet = false;

		#endregion // Protected Member Variables

		#region Public Properties

		#region Action Properties

		public PluginTypeInfo PluginType
		{
			get { return m_PluginType; }
			set { m_PluginType = value; }
		}

		/// <summary>
		/// Only the NetworkName setter assigns this property.
		/// </summary>
		protected LcaClass Lca
		{
			get { return m_Lca; }
			private set { m_Lca = value; }
		}

		/// <summary>
		/// The private setter keeps the queue instance fixed; callers can still dequeue from it or
		/// clear it.
		/// </summary>
		public Queue<PluginAction> Actions
		{
			get { return m_Actions; }
			private set { m_Actions = value; }
		}

		#endregion // Action Properties

		#region Custom Code

		/// <summary>
		/// Read on every call to RegisterPluginCommands, UnregisterPluginCommands and
		/// CommandSupported. An empty array makes registration and unregistration log an error and
		/// do nothing.
		/// </summary>
		public abstract PluginCommand[] PluginCommands { get; }

		/// <summary>
		/// Hook called each time Visible is set to true, after the form's own ActivatePlugin.
		/// </summary>
		public virtual void ActivatePlugin()
		{
		}

		#endregion // Custom Code

		#region ILnsPlugin Properties

		/// <summary>
		/// The DispId values are the numbers late-bound COM callers use, so renumbering breaks
		/// existing hosts. With a form attached, the getter returns the form's live height and
		/// refreshes the cache.
		/// </summary>
		[DispId(1)]
		public virtual int Height
		{
			get
			{
				if (m_PluginForm != null)
				{
					m_Height = (int)(m_PluginForm.GetProperty("Height"));
				}

				
				PluginFramework.Info("PluginObjectBase: Get Property: Height = {0}", m_Height);
				
				return m_Height;
				
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Height = {0}", value);
				
				// The cache is written first, so without a form the value is still reported by the
				// getter.
				m_Height = value;

				if (m_PluginForm != null)
				{
					m_PluginForm.SetProperty("Height", m_Height);
				}

			}
		}

		/// <summary>
		/// Read-only to COM callers; null unless a subclass fills m_LcaVersion.
		/// </summary>
		[DispId(2)]
		public virtual string LcaVersion
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: LcaVersion = {0}", m_LcaVersion);
				
				return m_LcaVersion;
			}
		}

		[DispId(3)]
		public virtual int Left
		{
			get
			{
				if (m_PluginForm != null)
				{
					m_Left = (int)(m_PluginForm.GetProperty("Left"));
				}

				PluginFramework.Info("PluginObjectBase: Get Property: Left = {0}", m_Left);
				
				return m_Left;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Left = {0}", value);
				
				m_Left = value;

				if (m_PluginForm != null)
				{
					m_PluginForm.SetProperty("Left", m_Left);
				}
			}
		}

		[DispId(4)]
		public virtual string ManufacturerID
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: ManufacturerID = {0}", m_ManufacturerID);
				
				return m_ManufacturerID;
			}
		}

		[DispId(5)]
		public virtual string ManufacturerName
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: ManufacturerName = {0}", m_ManufacturerName);
				
				return m_ManufacturerName;
			}
		}

		[DispId(6)]
		public virtual bool Minimized
		{
			get
			{
				if (m_PluginForm != null)
				{
					// Only the Minimized window state counts as true; Maximized and Normal both
					// read as false.
					m_Minimized = ((FormWindowState)m_PluginForm.GetProperty("WindowState") == FormWindowState.Minimized);
				}

				PluginFramework.Info("PluginObjectBase: Get Property: Minimized = {0}", m_Minimized);

				return m_Minimized;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Minimized = {0}", value);

				m_Minimized = value;

				if (m_PluginForm != null)
				{
					// Writing false sets the Normal state, so a maximized form is also restored to
					// normal size.
					m_PluginForm.SetProperty("WindowState", (m_Minimized) ? FormWindowState.Minimized : FormWindowState.Normal);
				}
			}
		}

		[DispId(7)]
		public virtual string Name
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Name = {0}", m_Name);
				
				return m_Name;
			}
		}

		[DispId(8)]
		public virtual string NetworkInterfaceName
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: NetworkInterfaceName = {0}", m_NetworkInterfaceName);
				
				return m_NetworkInterfaceName;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: NetworkInterfaceName = {0}", value);
				
				// Before the network opens, the name is stored. If Remote and RemoteTransport were
				// never written, Remote follows it: null or "" gives false, and any non-empty name
				// gives true. After the network opens, rewriting the same value is ignored and a
				// different value throws.
				if (!m_NetworkIsOpen)
				{
					m_NetworkInterfaceName = value;
					if (!m_RemoteSet) m_Remote = !string.IsNullOrEmpty(m_NetworkInterfaceName);
				}
				else if (m_NetworkInterfaceName != value) ErrWritePropAfterNetOpen("NetworkInterfaceName");

			}
		}

		[DispId(9)]
		public virtual string NetworkName
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: NetworkName = {0}", m_NetworkName);
				
				return m_NetworkName;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: NetworkName = {0}", value);
				
				if (!m_NetworkIsOpen)
				{
					// Opens the global object using RemoteFlag, then the network using the stored
					// interface name and m_Remote. The && skips OpenNetwork when OpenGlobal
					// returns false. If either call fails, the network stays closed and a later
					// write retries; once it is open, only the same name is accepted.
					m_NetworkName = value;
					
					// Lca is assigned even if opening fails, so later lookups see the instance.
					Lca = LcaClass.Instance();
					if (Lca.OpenGlobal(RemoteFlag) &&
						Lca.OpenNetwork(m_NetworkName, m_NetworkInterfaceName, m_Remote))
					{
						m_NetworkIsOpen = true;
					}
				}
				else if (m_NetworkName != value) ErrWritePropAfterNetOpen("NetworkName");
			}
		}

		[DispId(10)]
		public virtual bool Remote
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Remote = {0}", m_Remote);
				
				return m_Remote;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Remote = {0}", value);

				// Marks the value as explicit so a later NetworkInterfaceName write cannot
				// override it. As with the other network properties, once the network is open only
				// the current value is accepted.
				if (!m_NetworkIsOpen) { m_Remote = value; m_RemoteSet = true; }
				else if (m_Remote != value) ErrWritePropAfterNetOpen("Remote");
			}
		}

		[DispId(11)]
		public virtual int Top
		{
			get
			{
				if (m_PluginForm != null)
				{
					m_Top = (int)(m_PluginForm.GetProperty("Top"));
				}

				PluginFramework.Info("PluginObjectBase: Get Property: Top = {0}", m_Top);
				
				return m_Top;
			}

			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Top = {0}", value);

				m_Top = value;

				if (m_PluginForm != null)
				{
					m_PluginForm.SetProperty("Top", m_Top);
				}
			}
		}

		[DispId(12)]
		public virtual string UserName
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: UserName = {0}", m_UserName);
				
				return m_UserName;
			}

			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: UserName = {0}", value);

				// The user name and privileges are stored and reported as given, with no effect on
				// anything else in this class.
				m_UserName = value;
			}
		}

		[DispId(13)]
		public virtual string UserPrivileges
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: UserPrivileges = {0}", m_UserPrivileges);
				
				return m_UserPrivileges;
			}

			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: UserPrivileges = {0}", value);

				m_UserPrivileges = value;
			}
		}

		[DispId(14)]
		public virtual string Version
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Version = {0}", m_Version);
				
				return m_Version;
			}
		}

		[DispId(15)]
		public virtual bool Visible
		{
			get
			{
				if (m_PluginForm != null)
				{
					m_Visible = (bool)(m_PluginForm.GetProperty("Visible"));
				}

				PluginFramework.Info("PluginObjectBase: Get Property: Visible = {0}", m_Visible);
				
				return m_Visible;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Visible = {0}", value);

				// Order on true: cache, form Visible, form Activate, the form's
				// ActivatePlugin(this), this object's ActivatePlugin, then the activated flag.
				// Setting false only hides the form and leaves m_Activated as it was.
				m_Visible = value;

				if (m_PluginForm != null)
				{
					m_PluginForm.SetProperty("Visible", m_Visible);
					if (m_Visible)
					{
						m_PluginForm.CallMethod("Activate");
					}
				}

				// when setting visible=true must tell the component to start

				if (m_Visible)
				{
					if (m_PluginForm != null)
					{
						PluginFramework.Info("PluginObjectBase: Activating plugin form.");

						m_PluginForm.CallMethod("ActivatePlugin", this);
					}

					PluginFramework.Info("PluginObjectBase: Activating plugin object.");
					ActivatePlugin();
					m_Activated = true;
				}

			}
		}

		[DispId(16)]
		public virtual int Width
		{
			get
			{
				if (m_PluginForm != null)
				{
					m_Width = (int)(m_PluginForm.GetProperty("Width"));
				}

				PluginFramework.Info("PluginObjectBase: Get Property: Width = {0}", m_Width);
				
				return m_Width;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Width = {0}", value);

				m_Width = value;

				if (m_PluginForm != null)
				{
					m_PluginForm.SetProperty("Width", m_Width);
				}
			}
		}

		[DispId(17)]
		public virtual int UserSubsystem
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: UserSubsystem = {0}", m_UserSubsystem);

				return m_UserSubsystem;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: UserSubsystem = {0}", value);
				
				m_UserSubsystem = value;
			}
		}

		[DispId(18)]
		public virtual int RemoteTransport
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: RemoteTransport = {0}", m_RemoteTransport);

				// Stored as the flags enum but exchanged with COM callers as an int.
				return (int)m_RemoteTransport;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: RemoteTransport = {0}", value);

				// The int is cast to the enum without any range check. A write before the network
				// opens also sets m_RemoteSet, so m_Remote no longer follows the interface name.
				if (!m_NetworkIsOpen) { m_RemoteTransport = (RemoteTransportFlags)value; m_RemoteSet = true; }
				else if ((int)m_RemoteTransport != value) ErrWritePropAfterNetOpen("RemoteTransport");
			}
		}

		[DispId(19)]
		public virtual int Options
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Options = {0}", m_Options);
				
				return m_Options;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Options = {0}", value);

				// Starts at -1 and is stored and reported as given.
				m_Options = value;
			}
		}


		/// <summary>
		/// COM entry point. classId passes through short first, so in the default unchecked context
		/// only its low 16 bits reach the enum; for example, 0x10005 becomes 5.
		/// </summary>
		[DispId(20)]
		public void SendCommand(int commandId, int classId, string objectName)
		{
			SendCommand((EnumCommandIds)commandId, (EnumClassIds)((short)classId), objectName);
		}

		public virtual void SendCommand(EnumCommandIds commandId, EnumClassIds classId, string objectName)
		{
			PluginFramework.Info("PluginObjectBase: SendCommand({0}, {1}, \"{2}\")", commandId, classId, objectName);

			// Register and Unregister are handled at once and never queued. Every other command
			// must be listed in PluginCommands or it throws.
			switch (commandId)
			{
				case EnumCommandIds.Register:
					RegisterPluginCommands();
					break;
				case EnumCommandIds.Unregister:
					UnregisterPluginCommands();
					break;
				default:
					if (!CommandSupported(commandId, classId))
					{
						throw new PluginException(EnumComponentErrs.InvalidCommandId, Properties.Resources.IDS_ERR_COMMAND_NOT_SUPPORTED,
							   GetType().Name, commandId, (int)commandId, classId, (short)classId, objectName);
					}
					
					// When a command arrives after an activation, the actions queued before that
					// activation are discarded, so the queue holds only commands since then.
					if (m_Activated)
					{
						Actions.Clear();
						m_Activated = false;
					}

					// A null result from DecodeObjectName is still queued, together with a
					// warning.
					object obj = DecodeObjectName(classId, objectName);
					if (obj == null)
					{
						PluginFramework.Warning(".NET LNS Plug-In Framework does not yet support decoding objects of type '{0}' ({1}).", classId, (short)classId);
					}

					Actions.Enqueue(new PluginAction(commandId, classId, objectName, obj));
					break;
			}
		}

		[DispId(21)]
		public virtual string Language
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Language = {0}", m_Language);

				return m_Language;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Language = {0}", value);

				m_Language = value;
			}
		}

		[DispId(22)]
		public virtual string Prelaunch
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Prelaunch = {0}", m_Prelaunch);

				return m_Prelaunch;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Prelaunch = {0}", value);

				m_Prelaunch = value;
			}
		}

		[DispId(23)]
		public virtual string Batch
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: Batch = {0}", m_Batch);

				return m_Batch;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: Batch = {0}", value);

				m_Batch = value;
			}
		}

		[DispId(24)]
		public virtual string DevelopmentProgramId
		{
			get
			{
				PluginFramework.Info("PluginObjectBase: Get Property: DevelopmentProgramId = {0}", m_DevelopmentProgramId);

				return m_DevelopmentProgramId;
			}
			set
			{
				PluginFramework.Info("PluginObjectBase: Set Property: DevelopmentProgramId = {0}", value);

				m_DevelopmentProgramId = value;
			}
		}

		#endregion // ILnsPlugin Properties
		
		#region Custom Interface Properties

		/// <summary>
		/// True when the plug-in type supports either single-instance or multi-object use.
		/// PluginType must already be set.
		/// </summary>
		public bool MultiUse { get { return PluginType.info.SingleInstance == Feature.Supported || PluginType.info.MultiObject == Feature.Supported; } }
		/// <summary>
		/// An explicit RemoteTransport wins. Otherwise Remote true gives REMOTE_NSI_FLAG and false
		/// gives REMOTE_LOCAL.
		/// </summary>
		private RemoteTransportFlags RemoteFlag { get { return m_RemoteTransport == RemoteTransportFlags.REMOTE_UNKNOWN ? (m_Remote ? RemoteTransportFlags.REMOTE_NSI_FLAG : RemoteTransportFlags.REMOTE_LOCAL) : m_RemoteTransport; } }
		/// <summary>
		/// Shared by the network property setters when a new value arrives after the network is
		/// open.
		/// </summary>
		private void ErrWritePropAfterNetOpen(string sPropName)
		{
			throw new PluginException(Properties.Resources.IDS_ERR_PROP_NOW_READONLY_FORMAT, sPropName);
		}

		#endregion // Custom Interface Properties
		
		#endregion // Public Properties
		
		#region Protected Functions

		/// <summary>
		/// Maps a command's scope to the ComponentApps collection it registers into: ObjectServer
		/// uses the global one, System uses the current system's. DeviceTemplate and LonMarkObject
		/// throw ScopeNotSupported, and any other value throws ScopeInvalid. A subclass override
		/// that returns null makes RegisterPluginCommands skip that command.
		/// </summary>
		protected virtual LcaComponentApps PreRegisterPluginCommand(PluginCommand command)
		{
			LcaComponentApps ret = null;

			switch(command.Scope)
			{
				case ComponentAppScope.ObjectServer:
					ret = (LcaComponentApps)Lca.ComponentApps;
					break;

				case ComponentAppScope.System:
					ret = (LcaComponentApps)Lca.System.ComponentApps;
					break;

				case ComponentAppScope.DeviceTemplate:
				case ComponentAppScope.LonMarkObject:
					throw new PluginException(EnumComponentErrs.ScopeNotSupported, Properties.Resources.IDS_ERR_SCOPE_NOT_SUPPORTED,
						command.Scope, (int)command.Scope, command.Name);

				default:
					throw new PluginException(EnumComponentErrs.ScopeInvalid, Properties.Resources.IDS_ERR_SCOPE_INVALID,
						command.Scope, (int)command.Scope, command.Name);
			}

			return ret;
		}

		/// <summary>
		/// An exception from any step stops the loop, so later commands stay unregistered.
		/// </summary>
		protected virtual void RegisterPluginCommands()
		{
			PluginCommand[] commands = PluginCommands;
			
			if(commands.Length == 0)
			{
				PluginFramework.Error("Plug-in ({0}) doesn't implement any plug-in commands!", GetType().Name);
				return;
			}

			foreach(PluginCommand command in commands)
			{
				PluginFramework.Info("Registering plug-in command \"{0}\".", command.Name);

				LcaComponentApps componentApps = PreRegisterPluginCommand(command);
				if (componentApps != null)
				{
					// An existing app owned by a newer plug-in version is left untouched. One
					// whose name matches the command's (ignoring case) is updated in place.
					// Otherwise the existing app is removed and a new one is created.
					LcaComponentApp app = FindMatchingComponentApp(componentApps, command);
					if (app != null)
					{
						// A positive CompareTo means the stored version sorts after this plug-in's
						// version.
						if (app.VersionNumber.CompareTo(PluginType.info.Version) > 0)
						{
							PluginFramework.Warning("ComponentApp already registered to a newer plug-in ({0} vs {1}) - not updating.",
								app.VersionNumber, PluginType.info.Version);
						}
						else if (String.Compare(app.Name, command.Name, true) == 0)
						{
							UpdateComponentApp(app, command);
						}
						else
						{
							componentApps.Remove(app.Name);
							app = null;
						}
					}

					if (app == null)
					{
						app = CreateComponentApp(componentApps, command);
					}

					app = null;
				}
			}
		}

		/// <summary>
		/// Same scope mapping and errors as PreRegisterPluginCommand, applied during
		/// unregistration.
		/// </summary>
		protected virtual LcaComponentApps PreUnregisterPluginCommand(PluginCommand command)
		{
			LcaComponentApps ret = null;

			switch (command.Scope)
			{
				case ComponentAppScope.ObjectServer:
					ret = (LcaComponentApps)Lca.ComponentApps;
					break;

				case ComponentAppScope.System:
					ret = (LcaComponentApps)Lca.System.ComponentApps;
					break;

				case ComponentAppScope.DeviceTemplate:
				case ComponentAppScope.LonMarkObject:
					throw new PluginException(EnumComponentErrs.ScopeNotSupported, Properties.Resources.IDS_ERR_SCOPE_NOT_SUPPORTED,
						command.Scope, (int)command.Scope, command.Name);

				default:
					throw new PluginException(EnumComponentErrs.ScopeInvalid, Properties.Resources.IDS_ERR_SCOPE_INVALID,
						command.Scope, (int)command.Scope, command.Name);
			}

			return ret;
		}

		/// <summary>
		/// Removes at most one app per command, namely the first match FindMatchingComponentApp
		/// reports, unless a newer plug-in version owns it.
		/// </summary>
		protected virtual void UnregisterPluginCommands()
		{
			PluginCommand[] commands = PluginCommands;

			if (commands.Length == 0)
			{
				PluginFramework.Error("Plug-in ({0}) doesn't implement any plug-in commands!", GetType().Name);
				return;
			}

			foreach (PluginCommand command in commands)
			{
				PluginFramework.Info("Unregistering plug-in command \"{0}\".", command.Name);
				
				LcaComponentApps componentApps = PreUnregisterPluginCommand(command);
				if (componentApps != null)
				{
					LcaComponentApp app = FindMatchingComponentApp(componentApps, command);
					if (app != null)
					{
						if (app.VersionNumber.CompareTo(PluginType.info.Version) > 0)
						{
							PluginFramework.Warning("ComponentApp registered to a newer plug-in ({0} vs {1}) - not removing.",
								app.VersionNumber, PluginType.info.Version);
						}
						else
						{ 
							componentApps.Remove(app.Name);
						}

						app = null;
					}
				}
			}
		}

		/// <summary>
		/// Walks the collection with indices 1 to Count, with Count read once. An app matches when
		/// its class and command ids equal the command's and its RegisteredServer equals this
		/// type's ClassId or ProgId, ignoring case. The first match is returned. A failed item
		/// fetch ends the search and yields null, which callers treat as no match.
		/// </summary>
		protected LcaComponentApp FindMatchingComponentApp(LcaComponentApps componentApps, PluginCommand command)
		{
			LcaComponentApp app;

			for (int i = 1, iMax = componentApps.Count; i <= iMax; ++i)
			{
				try
				{
					app = (LcaComponentApp)componentApps[i];
				}
				catch(Exception exc)
				{
					PluginFramework.Warning("Failed to retrieve ComponentApp({0})! ({1})", i, exc.Message);
					break;
				}

				if(app.ComponentClassId == (short)command.ComponentClassId && 
					app.CommandId == (int)command.CommandId)
				{
					if (String.Compare(app.RegisteredServer, PluginType.ClassId, true) == 0 ||
						String.Compare(app.RegisteredServer, PluginType.sProgId, true) == 0)
					{
						PluginFramework.Debug("Found existing matching ComponentApp({0}).", app.Name);
						return app;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Picks the first free name, then adds the app and fills it in. Trace for command "X" and
		/// creator "M": "X" is taken, then "X (M)" is tried, then "X (M #1)", then "X (M #2)", and
		/// so on. The loop stops when the indexer returns null or raises the one COM error code
		/// treated as an absent name. Any other COM error is logged and rethrown.
		/// </summary>
		protected LcaComponentApp CreateComponentApp(LcaComponentApps componentApps, PluginCommand command)
		{
			string sName = command.Name;
			string sCreator = PluginType.info.ManufacturerName;

			for (int i = 0; ; ++i)
			{
				try
				{
					if (componentApps[sName] == null)
					{
						break;
					}
					else if (i == 0)
					{
						sName = String.Format("{0} ({1})", command.Name, sCreator);
					}
					else
					{
						sName = String.Format("{0} ({1} #{2})", command.Name, sCreator, i);
					}
				}
				catch(COMException comexc)
				{
					if (comexc.ErrorCode != unchecked((int)0x8004426E))
					{
						PluginFramework.Error("Unexpected error whilst retrieving ComponentApp(\"{0}\")! ({1})", sName, comexc.Message);
						throw;
					}
					// else, not existing, break out
					break;
				}
			}

			if (sName != command.Name)
			{
				PluginFramework.Info("ComponentApp with name \"{0}\" already exists - using \"{1}\" instead.", command.Name, sName);
			}

			PluginFramework.Debug("Creating new ComponentApp(\"{0}\").", sName);
			// Add receives only the name, ProgId and class id; UpdateComponentApp then sets the
			// remaining fields.
			LcaComponentApp componentApp = (LcaComponentApp)componentApps.Add(sName, PluginType.sProgId, (short)command.ComponentClassId);

			UpdateComponentApp(componentApp, command);

			return componentApp;
		}

		/// <summary>
		/// Overwrites every field. ManufacturerId receives the manufacturer name, and the version
		/// stamp is what later registrations compare against.
		/// </summary>
		protected void UpdateComponentApp(LcaComponentApp componentApp, PluginCommand command)
		{
			componentApp.CommandId = (int)command.CommandId;
			componentApp.ComponentClassId = (short)command.ComponentClassId;
			componentApp.DefaultAppFlag = command.DefaultAppFlag;
			componentApp.Description = command.Description;
			componentApp.ManufacturerId = PluginType.info.ManufacturerName;
			componentApp.RegisteredServer = PluginType.sProgId;
			componentApp.VersionNumber = PluginType.info.Version;
		}

		/// <summary>
		/// Both the command id and the class id must match the same PluginCommand.
		/// </summary>
		protected bool CommandSupported(EnumCommandIds commandId, EnumClassIds classId)
		{
			foreach (PluginCommand command in PluginCommands)
			{
				if (command.CommandId == commandId && command.ComponentClassId == classId)
					return true;
			}

			return false;
		}

		#endregion // Protected Functions

		#region Public Functions

		/// <summary>
		/// Segments split on '/' address: network, then system (or "x:device" for service-device
		/// lookups), subsystem, device, then network variable or LonMark object, and finally a
		/// nested variable or property. Too few segments for the requested class yield null. Trace:
		/// "N/S/B/D" with AppDevice resolves network N, system S, subsystem B, and returns device
		/// D.
		/// </summary>
		public object DecodeObjectName(EnumClassIds classId, string objectName)
		{
			string[] paths = objectName.Split(new char[] { '/' });

			switch (classId)
			{
				case EnumClassIds.ObjectServer:			return Lca;
				case EnumClassIds.NetworkInterfaces:    return Lca.NetworkInterfaces;
				case EnumClassIds.Networks:             return Lca.Networks;
				default:
					if (paths.Length == 0)				return null;

					// A single segment addresses the global network-interface collection. Longer
					// paths reach an interface through a network service device.
					if (classId == EnumClassIds.NetworkInterface && paths.Length == 1)
					{
						return Lca.NetworkInterfaces[paths[0]];
					}

					// An empty first segment selects the currently open network instead of a named
					// one.
					ILcaNetwork network = paths[0] == "" ? Lca.Network : (ILcaNetwork)Lca.Networks[paths[0]];
					switch (classId)
					{
						case EnumClassIds.Network:                  return network;
						case EnumClassIds.Channels:                 return network.Channels;
						case EnumClassIds.NetworkServiceDevices:    return network.NetworkServiceDevices;
						case EnumClassIds.Systems:                  return network.Systems;
						default:
							if (paths.Length == 1)                  return null;

							switch (classId)
							{
								case EnumClassIds.Channel:			return network.Channels[paths[1]];
								case EnumClassIds.NetworkInterface:
								case EnumClassIds.NetworkServiceDevice:
									// The segment must split into exactly two parts on ':'; the
									// part after the colon names the service device. Any other
									// shape falls through to the system branch, treating the
									// segment as a system name.
									string[] nids = paths[1].Split(new char[] { ':' });
									if (nids.Length != 2)           goto default;
									{
										ILcaNetworkServiceDevice netsvcs = (ILcaNetworkServiceDevice)network.NetworkServiceDevices[nids[1]];
										switch (classId)
										{
											case EnumClassIds.NetworkInterface:                 return netsvcs.NetworkInterface;
											case EnumClassIds.NetworkServiceDevice:             return netsvcs;
										}
									}
									break;
								default:
									{
										// An empty second segment selects the current system.
										ILcaSystem system = (paths[1] == "") ? Lca.System : (ILcaSystem)network.Systems[paths[1]];
										// Resolved for every system-level class, even when the
										// requested class does not use it.
										ILcaTemplateLibrary templlib = (ILcaTemplateLibrary)system.TemplateLibrary;

										switch (classId)
										{
											case EnumClassIds.System:					return system;
											case EnumClassIds.NetworkServiceDevice:     return system.NetworkServiceDevice;
											case EnumClassIds.Connections:              return system.Connections;
											case EnumClassIds.Subnets:                  return system.Subnets;
											case EnumClassIds.TemplateLibrary:          return templlib;
											case EnumClassIds.ConnectDescTemplates:     return templlib.ConnectDescTemplates;
											case EnumClassIds.DeviceTemplates:			return templlib.DeviceTemplates;
											// With exactly two segments this is the system's
											// top-level collection; longer paths return the nested
											// collection of the subsystem named third.
											case EnumClassIds.Subsystems:
												if (paths.Length == 2) return system.Subsystems;
												break;
										}

										if (paths.Length == 2)                              return null;

										switch (classId)
										{
											case EnumClassIds.Subnet:						return system.Subnets[paths[2]];
											case EnumClassIds.DeviceTemplate:               return templlib.DeviceTemplates[paths[2]];
											case EnumClassIds.ConnectDescTemplate:          return templlib.ConnectDescTemplates[paths[2]];
											default:
												{
													ILcaSubsystem subsystem = (ILcaSubsystem)system.Subsystems[paths[2]];
													switch (classId)
													{
														case EnumClassIds.Subsystem:        return subsystem;
														case EnumClassIds.Subsystems:       return subsystem.Subsystems;
														case EnumClassIds.AppDevices:       return subsystem.AppDevices;
														case EnumClassIds.Routers:          return subsystem.RouterDevices;
														default:
															if (paths.Length == 3 )         return null;

															// For a router, the fourth segment names it within
															// the subsystem.
															if (classId == EnumClassIds.Router) return subsystem.RouterDevices[paths[3]];

															ILcaAppDevice appDevice = (ILcaAppDevice)subsystem.AppDevices[paths[3]];
															ILcaInterface appInterface = (ILcaInterface)appDevice.Interface;
															switch (classId)
															{
																case EnumClassIds.AppDevice:			return appDevice;
																case EnumClassIds.LonMarkObjects:       return appInterface.LonMarkObjects;
																case EnumClassIds.MessageTags:			return appInterface.MessageTags;
																// With exactly four segments these are the device
																// interface's own collections. Longer paths go to
																// default, where the fifth segment names a network
																// variable or LonMark object.
																case EnumClassIds.NetworkVariables:
																	if (paths.Length != 4)				goto default;
																	return appInterface.NetworkVariables;
																case EnumClassIds.ConfigProps:
																	if (paths.Length != 4)				goto default;
																	return appInterface.ConfigProperties;
																default:
																	if (paths.Length == 4)              return null;

																	// Five segments name a configuration property
																	// directly on the device interface.
																	if (classId == EnumClassIds.ConfigProp && paths.Length == 5) return appInterface.ConfigProperties[paths[4]];

																	// These shapes treat the fifth segment as a network
																	// variable of the device interface; a ConfigProp
																	// then takes its name from the sixth segment.
																	if ((classId == EnumClassIds.NetworkVariable && paths.Length == 5) ||
																		(classId == EnumClassIds.ConfigProps && paths.Length == 5) ||
																		(classId == EnumClassIds.ConfigProp && paths.Length == 6))
																	{
																		ILcaNetworkVariable nv = (ILcaNetworkVariable)appInterface.NetworkVariables[paths[4]];
																		switch (classId)
																		{
																			case EnumClassIds.NetworkVariable:			return nv;
																			case EnumClassIds.ConfigProps:				return nv.ConfigProperties;
																			case EnumClassIds.ConfigProp:				return nv.ConfigProperties[paths[5]];
																		}
																	}

																	// Any class still unresolved treats the fifth
																	// segment as a LonMark object.
																	ILcaLonMarkObject lonmarkObject = (ILcaLonMarkObject)appInterface.LonMarkObjects[paths[4]];
																	switch (classId)
																	{
																		case EnumClassIds.LonMarkObject:            return lonmarkObject;
																		case EnumClassIds.NetworkVariables:         return lonmarkObject.NetworkVariables;
																		case EnumClassIds.ConfigProps:				if (paths.Length == 5)
																														return lonmarkObject.ConfigProperties;
																													break;
																	}

																	if (paths.Length == 5)                  return null;

																	if (classId == EnumClassIds.ConfigProp && paths.Length == 6) return lonmarkObject.ConfigProperties[paths[5]];

																	// The sixth segment names a network variable inside
																	// the LonMark object; for ConfigProp, a seventh
																	// segment names its property.
																	ILcaNetworkVariable networkVariable = (ILcaNetworkVariable)lonmarkObject.NetworkVariables[paths[5]];
																	switch (classId)
																	{
																		case EnumClassIds.NetworkVariable: return networkVariable;
																		case EnumClassIds.ConfigProps: return networkVariable.ConfigProperties;
																		default:
																			if (paths.Length == 6) return null;
																			if (classId == EnumClassIds.ConfigProp) return networkVariable.ConfigProperties[paths[6]];
																			return null;
																	}
															}
													}
												}
										}
									}
							}
							break;
					}
					break;
			}

			return null;
		}
	
		#endregion // Public Functions

		#region Plug-in Interface

		/// <summary>
		/// Attaching a form hides it and pushes none of the cached geometry. Until Visible is set,
		/// the window properties read the form's values, not the cache.
		/// </summary>
		public PluginFormBase PluginForm
		{
			get { return m_PluginForm; }
			set
			{
				m_PluginForm = value;
				if (m_PluginForm != null) m_PluginForm.Visible = false;
			}
		}

		/// <summary>
		/// When non-null, the window properties forward to this form through GetProperty,
		/// SetProperty and CallMethod by name.
		/// </summary>
		private PluginFormBase m_PluginForm = null;

		#endregion // Plug-in Interface
	}
}

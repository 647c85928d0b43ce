/*
 * Holds COM interop constants for activation context, thread initialization and class-object
 * registration, plus remote transport bits. The flag enums combine with bitwise OR. IClassFactory
 * is imported, not exported, so its layout follows the native vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// CLSCTX
	/// </summary>
	[Flags]
	public enum CLSCTX : uint
	{
		CLSCTX_INPROC_SERVER = 0x1,
		CLSCTX_INPROC_HANDLER = 0x2,
		CLSCTX_LOCAL_SERVER = 0x4,
		CLSCTX_INPROC_SERVER16 = 0x8,
		CLSCTX_REMOTE_SERVER = 0x10,
		CLSCTX_INPROC_HANDLER16 = 0x20,
		CLSCTX_RESERVED1 = 0x40,
		CLSCTX_RESERVED2 = 0x80,
		CLSCTX_RESERVED3 = 0x100,
		CLSCTX_RESERVED4 = 0x200,
		CLSCTX_NO_CODE_DOWNLOAD = 0x400,
		CLSCTX_RESERVED5 = 0x800,
		CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
		CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
		CLSCTX_NO_FAILURE_LOG = 0x4000,
		CLSCTX_DISABLE_AAA = 0x8000,
		CLSCTX_ENABLE_AAA = 0x10000,
		CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
		/// <summary>
		/// Each composite is an OR of base bits: CLSCTX_INPROC is 0x1|0x2 = 0x3, CLSCTX_SERVER is
		/// 0x1|0x4|0x10 = 0x15, and CLSCTX_ALL is 0x17.
		/// </summary>
		CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
		CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
		CLSCTX_ALL = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER
	}

	/// <summary>
	/// COINIT
	/// </summary>
	[Flags]
	public enum COINIT : uint
	{
		/// <summary>
		/// COINIT_MULTITHREADED is zero, so it means only that COINIT_APARTMENTTHREADED is absent,
		/// and a bit test can't detect it; compare for equality instead.
		/// </summary>
		COINIT_MULTITHREADED = 0x0,         // OLE calls objects on any thread.
		COINIT_APARTMENTTHREADED = 0x2,     // Apartment model
		COINIT_DISABLE_OLE1DDE = 0x4,       // Don't use DDE for Ole1 support.
		COINIT_SPEED_OVER_MEMORY = 0x8,     // Trade memory for speed.
	}

	/// <summary>
	/// REGCLS
	/// </summary>
	[Flags]
	public enum REGCLS : uint
	{
		/// <summary>
		/// REGCLS_SINGLEUSE is also zero, so it is the value left when no other flag is set.
		/// </summary>
		REGCLS_SINGLEUSE = 0,       // class object only generates one instance
		REGCLS_MULTIPLEUSE = 1,     // same class object genereates multiple inst.
		REGCLS_MULTI_SEPARATE = 2,  // multiple use, but separate control over each ctx.
		REGCLS_SUSPENDED = 4,       // Register is as suspended, will be activated.
		REGCLS_SURROGATE = 8        // Surrogate Server
	}

	/// <summary>
	/// LnsRemoteTransport
	/// </summary>
	[Flags]
	public enum RemoteTransportFlags
	{
		/// <summary>
		/// At -1 every bit is set, so (REMOTE_UNKNOWN &amp; REMOTE_IP_FLAG) is nonzero; check for
		/// REMOTE_UNKNOWN before testing single flags.
		/// </summary>
		REMOTE_UNKNOWN = -1,
		REMOTE_LOCAL = 0,
		REMOTE_NSI_FLAG = 1,
		REMOTE_IP_FLAG = 2
	}

	/// <summary>
	/// Interface pre-definition for Type Explorer
	/// </summary>
	[ComImport, Guid("00000001-0000-0000-C000-000000000046"), ComVisible(false)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClassFactory
	{
		/// <summary>
		/// The methods take the vtable slots after IUnknown's in declaration order, so
		/// CreateInstance must stay before LockServer; riid is marshalled as a pointer to the Guid.
		/// </summary>
		void CreateInstance(
			[In] IntPtr pUnkOuter,
			[In, MarshalAs(UnmanagedType.LPStruct)] ref Guid riid,
			[Out] out IntPtr ppvObject);

		/// <summary>
		/// fLock is passed as a 4-byte Win32 BOOL.
		/// </summary>
		void LockServer(
			[In, MarshalAs(UnmanagedType.Bool)] bool fLock);
	}
}

/*
 * Defines the late-bound COM automation surface of a plugin. The host reads and writes window
 * geometry, network, user and option properties, then calls SendCommand. Callers bind by DispId
 * through IDispatch, so the Guid and each DispId must stay fixed once published.
 */
using System;
using System.Runtime.InteropServices;
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// ILnsPlugin Interface
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	[Guid("4DE20654-8047-3697-9EE1-8BD21A386F7F")]
	public interface ILnsPlugin
	{
		[DispId(1)]
		int Height
		{
			get;
			set;
		}

		[DispId(2)]
		string LcaVersion
		{
			get;
		}

		[DispId(3)]
		int Left
		{
			get;
			set;
		}

		[DispId(4)]
		string ManufacturerID
		{
			get;
		}

		[DispId(5)]
		string ManufacturerName
		{
			get;
		}

		[DispId(6)]
		bool Minimized
		{
			get;
			set;
		}

		[DispId(7)]
		string Name
		{
			get;
		}

		[DispId(8)]
		string NetworkInterfaceName
		{
			get;
			set;
		}

		[DispId(9)]
		string NetworkName
		{
			get;
			set;
		}

		[DispId(10)]
		bool Remote
		{
			get;
			set;
		}

		[DispId(11)]
		int Top
		{
			get;
			set;
		}

		[DispId(12)]
		string UserName
		{
			get;
			set;
		}

		[DispId(13)]
		string UserPrivileges
		{
			get;
			set;
		}

		[DispId(14)]
		string Version
		{
			get;
		}

		[DispId(15)]
		bool Visible
		{
			get;
			set;
		}

		[DispId(16)]
		int Width
		{
			get;
			set;
		}

		[DispId(17)]
		int UserSubsystem
		{
			get;
			set;
		}

		/// <summary>
		/// Because this is an int, RemoteTransportFlags values pass through unchanged, such as
		/// REMOTE_NSI_FLAG | REMOTE_IP_FLAG = 3.
		/// </summary>
		[DispId(18)]
		int RemoteTransport
		{
			get;
			set;
		}

		[DispId(19)]
		int Options
		{
			get;
			set;
		}


		/// <summary>
		/// Both ids are int, and EnumCommandIds is backed by int and EnumClassIds by short, so
		/// either converts here without loss.
		/// </summary>
		[DispId(20)]
		void SendCommand(
			int commandId,
			int classId,
			string objectName
			);

        /// <summary>
        /// DispIds continue past SendCommand's 20, so a new member takes the next unused id, 25.
        /// </summary>
        [DispId(21)]
        string Language
        {
            get;
            set;
        }

        [DispId(22)]
        string Prelaunch
        {
            get;
            set;
        }

        [DispId(23)]
        string Batch
        {
            get;
            set;
        }

        [DispId(24)]
        string DevelopmentProgramId
        {
            get;
            set;
        }
	}
}

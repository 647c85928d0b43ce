using System.Runtime.InteropServices;

namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// Defines an app's scope.
	/// </summary>
	[ComVisible(false)]
	public enum ComponentAppScope
	{
		/// <summary>
		/// Global app that applies to the entire object server.
		/// </summary>
		ObjectServer = 1,

		/// <summary>
		/// App that applies to a specific system.
		/// </summary>
		System = 2,

		/// <summary>
		/// Device template app.
		/// </summary>
		DeviceTemplate = 3,

		/// <summary>
		/// LonMark object app.
		/// </summary>
		LonMarkObject = 4
	}
}

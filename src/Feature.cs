/*
 * A three-state status, hidden from COM, where Unsupported differs from Disabled.
 */
using System.Runtime.InteropServices;

namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// Status of a feature.
	/// </summary>
	[ComVisible(false)]
	public enum Feature
	{
		Unsupported = -1,
		Disabled = 0,
		Supported = 1
	}
}

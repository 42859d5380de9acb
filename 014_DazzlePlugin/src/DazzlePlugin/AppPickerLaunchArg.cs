using System.Windows.Forms;


using Dazzle.Logger;

namespace DazzlePlugin
{
	/// <summary>
	/// Indiciates what parameters were passed to us by the receiver, if any.
	/// </summary>
	enum AppPickerLaunchArg
	{
		/// <summary>
		/// None means the receiver passed no parameter.
		/// </summary>
		None,
		Logon,
		Logoff,
		NetworkLogoff,
		DisconnectSessions
	}
	
}

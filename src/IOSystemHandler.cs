using DRAVEVIO.Robotics;
using Internal = DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Receives the raw event server message for I/O system events, with no sender or typed
	/// arguments.
	/// </summary>
	public delegate void IOSystemHandler(Internal.EventServerMsg evtMsg);

	/// <summary>
	/// Types of internal subscriptions
	/// </summary>
	internal enum RobIOSystemSubscriptions
	{
		/// <summary>
		/// State of the I/O system.
		/// </summary>
		IOSystem_State,
	}

}

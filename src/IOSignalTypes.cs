using System;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Internal = DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Signature for signal change notifications: the sender raises the event and passes the change
	/// details in its event args. Handlers attached to this delegate must match it exactly.
	/// </summary>
	public delegate void IOSignalChangeHandler(object sender, IOSignalChangeEventArgs se);

	/// <summary>
	/// Signal event types.
	/// </summary>
	public enum IOSignalEventType
	{
		/// <summary>
		/// Value-update event.
		/// </summary>
		Value	= 0,

		/// <summary>
		/// A state-change event.
		/// </summary>
		State	= 1
	}

	/// <summary>
	/// Signal types.
	/// </summary>
	[Flags]
	public enum IOSignalType
	{
		/// <summary>
		/// Not specified.
		/// </summary>
		NotDefined		= 0,

		/// <summary>
		/// Digital input.
		/// </summary>
		DI				= (1<<0),

		/// <summary>
		/// Digital output.
		/// </summary>
		DO				= (1<<1),

		/// <summary>
		/// Group input.
		/// </summary>
		GI				= (1<<2),

		/// <summary>
		/// Group output.
		/// </summary>
		GO				= (1<<3),

		/// <summary>
		/// Analog input.
		/// </summary>
		AI				= (1<<4),

		/// <summary>
		/// Analog output.
		/// </summary>
		AO				= (1<<5)

	}
}

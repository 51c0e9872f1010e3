using System;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Constants for searching and matching unit-configuration data.
	/// This flag corresponds to RAPID's IODevice -where switch.
	/// </summary>
	[Flags]
    internal enum UnitSearchMethod
	{
		/// <summary>
		/// On null search, all elements are matched.
		/// </summary>
		All		= 0,

		/// <summary>
		/// Match on name.
		/// </summary>
		ByName	= (1<<0),

		/// <summary>
		/// Match on type.
		/// </summary>
		ByType	= (1<<1),

		/// <summary>
		/// Match on bus.
		/// </summary>
		ByBus	= (1<<2),

		/// <summary>
		/// Match on the two properties specifying current status.
		/// MUST be internal enum for CmdServer.
		/// </summary>
		ByStatus	= (1<<3)

	}
}

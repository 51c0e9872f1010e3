using System;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Possible data types.
	/// </summary>
	public enum IODataType
	{
		/// <summary>
		/// Physical unit datatype.
		/// </summary>
		IOUnit,

		/// <summary>
		/// Physical signal datatype.
		/// </summary>
		IOSignal,

		/// <summary>
		/// System input datatype.
		/// </summary>
		IOSystemInput,

		/// <summary>
		/// System output datatype.
		/// </summary>
		IOSystemOutput,

		/// <summary>
		/// Cross conneciton datatype.
		/// </summary>
		IOCrossConnection,

		/// <summary>
		/// Bus datatype.
		/// </summary>
		IOBus
	}

	/// <summary>
	/// Datatype type filtering masks.
	/// </summary>
	[Flags]
	public enum IOFilterType
	{
		/// <summary>
		/// No filter, negates.
		/// </summary>
		None		= 0,

		/// <summary>
		/// A system-signal type.
		/// </summary>
		System		= (1<<0),

		/// <summary>
		/// A digital type.
		/// </summary>
		Digital		= (1<<1),

		/// <summary>
		/// An analog type.
		/// </summary>
		Analog		= (1<<2),

		/// <summary>
		/// A group type.
		/// </summary>
		Group		= (1<<3),

		/// <summary>
		/// An input type.
		/// </summary>
		Input		= (1<<4),

		/// <summary>
		/// An output type.
		/// </summary>
		Output		= (1<<5),

		/// <summary>
		/// A safety type.
		/// </summary>
		Safety		= (1<<6),

		/// <summary>
		/// A common/cross-connection type.
		/// </summary>
		Common		= (1<<7),

		/// <summary>
		/// All flags.
		/// </summary>
		All			= 255

	}



	/// <summary>
	/// Logical state.
	/// </summary>
	public enum IOUnitLogicalState
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown		= 0,

		/// <summary>
		/// Disabled.
		/// </summary>
		Disabled	= 1,

		/// <summary>
		/// Enabled.
		/// </summary>
		Enabled		= 2
	}

	/// <summary>
	/// Physical state.
	/// </summary>
	public enum IOUnitPhysicalState
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown		= 0,

		/// <summary>
		/// Deactivated.
		/// </summary>
		Deactivated	= 1,

		/// <summary>
		/// Running.
		/// </summary>
		Running		= 2,

		/// <summary>
		/// Error.
		/// </summary>		
		Error		= 3,

		/// <summary>
		/// Unconnected.
		/// </summary>
		Unconnected	= 4,
		
		/// <summary>
		/// Unconfigured.
		/// </summary>
		Unconfigured = 5,

		/// <summary>
		/// Startup.
		/// </summary>
		Startup		= 6,
		
		/// <summary>
		/// Initializing.
		/// </summary>
        Init = 7
    }

	/// <summary>
	/// Logical state.
	/// </summary>
	public enum IOBusLogicalState
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown		= 0,

		/// <summary>
		/// Stopped.
		/// </summary>
		Stopped		= 1,

		/// <summary>
		/// Started.
		/// </summary>
		Started		= 2
	}

	/// <summary>
	/// Physical state.
	/// </summary>
	public enum IOBusPhysicalState
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown		= 0,

		/// <summary>
		/// Halted.
		/// </summary>
		Halted		= 1,

		/// <summary>
		/// Running.
		/// </summary>
		Running		= 2,

		/// <summary>
		/// Error.
		/// </summary>		
		Error		= 3,

		/// <summary>
		/// Startup.
		/// </summary>
		Startup		= 4,

		/// <summary>
		/// Initializing.
		/// </summary>
		Init		= 5
	}



	/// <summary>
	/// Datatype access levels
	/// </summary>
	[Flags]
	public enum IOAccessLevels
	{
		/// <summary>
		/// No Access level.
		/// </summary>
		None			 = 0,

		/// <summary>
		/// Access from RAPID application.
		/// </summary>
		Rapid			 = 0x1,

		/// <summary>
		/// Access from FlexPendant in Local Manual.
		/// </summary>
		LocalManual		 = 0x2,

		/// <summary>
		/// Access from FlexPendant in Local Auto.
		/// </summary>
		LocalAuto		 = 0x4,
		
		/// <summary>
		/// Access from FlexPendant in Remote Manual.
		/// </summary>
		RemoteManual	 = 0x8,

		/// <summary>
		/// Access from FlexPendant in Remote Auto.
		/// </summary>
		RemoteAuto		 = 0x10

	}
}

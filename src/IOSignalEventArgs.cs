using System;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Holds data related to a SignalChange event.
	/// </summary>
	public class IOSignalChangeEventArgs : DclEventArgs
	{
		private IODataInfo _signalInfo;
		private IOSignalState _newSignalState;
		/// <summary> The signal to which this event is bound </summary>
		public IODataInfo SignalInfo
		{
			get { return _signalInfo; }
		}
		/// <summary> The new state of the signal </summary>
		public IOSignalState NewSignalState
		{
			get { return _newSignalState; }
		}
		/// <summary>
		/// Only library code creates these arguments; both values are stored as given.
		/// </summary>
		internal IOSignalChangeEventArgs(IODataInfo signalInfo, IOSignalState newSignalState)
		{
			_signalInfo = signalInfo;
			_newSignalState = newSignalState;
		}
	}
	/// <summary>
	/// Holds data related to an <see cref="DRAVEVIO.Robotics.Dcl.IOSystem.IOSUnitChangeEvent"/> .
	/// </summary>
	public class IOSUnitChangeEventArgs : DclEventArgs
	{
		//
		// Private members
		//
		private IODataInfo _ioUnitInfo;
		private IOUnitState _ioUnitState;

		//
		// Accessors
		//
		/// <summary> The IOUnit to which this event is bound </summary>
		public IODataInfo IOUnitInfo
		{
			get { return _ioUnitInfo; }
		}

		/// <summary> The new state of the IOUnit</summary>
		public IOUnitState NewIOUnitState
		{
			get { return _ioUnitState; }
		}

		//
		// Constructor
		//
		internal IOSUnitChangeEventArgs(IODataInfo ioUnitInfo, IOUnitState newIOUnitState)
		{
			_ioUnitInfo = ioUnitInfo;
			_ioUnitState = newIOUnitState;
		}
	}
	/// <summary>
	/// Holds data related to an <see cref="IOSystem.IOBusChangeEvent"/> .
	/// </summary>
	public class IOBusChangeEventArgs : DclEventArgs
	{
		//
		// Private members
		//
		private IODataInfo _ioBusInfo;
		private IOBusState _ioBusState;

		//
		// Accessors
		//
		/// <summary>  The IOBus to which this event is bound</summary>
		public IODataInfo IOBusInfo
		{
			get { return _ioBusInfo; }
		}

		/// <summary>  The new state of the IOBus</summary>
		public IOBusState NewIOBusState
		{
			get { return _ioBusState; }
		}

		//
		// Constructor
		//		
		internal IOBusChangeEventArgs(IODataInfo ioBusInfo, IOBusState newIOBusState)
		{
			_ioBusInfo = ioBusInfo;
			_ioBusState = newIOBusState;
		}
	} // EventArgs
}

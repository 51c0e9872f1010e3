using System;


namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// IOsignalData is a representation of a controller I/O signal, which could be read and written to. 
	/// </summary>
	public class IOSignalData : IOData, IDisposable
	{
		//
		// Private members
		//
		private static IOSystem _ioSystem;
		private static int _refCount;
		private static object _refCountObj;
		//
		// Constructors
		//
		/// <summary>
		/// Constructs a IOSignalData object
		/// </summary>
		/// <param name="signalInfo">Information about the signal.</param>
		public IOSignalData(IODataInfo signalInfo)
			: base(signalInfo)
		{
			try
			{
				// Counted before the type check; the catch below disposes a rejected instance,
				// which takes the count back.
				lock (_refCountObj)
					_refCount++;

				if (signalInfo.Type != IODataType.IOSignal)
				{
					string msg = string.Format("[Dcl.IOSystem] Error: Unable to Init an IOSignalData from IODataType '{0}'", signalInfo.Type.ToString());
					DclConsole.WriteLine(msg);
					throw new ArgumentException(msg, "signalInfo");
				}
				lock (_refCountObj)
				{
					if (_ioSystem == null)
					{
						// One IOSystem is shared by all signal data objects and disposed when the
						// last of them goes.
						_ioSystem = new IOSystem();
					}
				}
				base.Url = signalInfo.Url;
			}
			catch (Exception ee)
			{
				Dispose();
				ExceptionHelp.GenerateException("IOSignal.cs", "IOSignalData", ee);
			}
		}
		//
		// IDispose
		//
		static IOSignalData()
		{
			_ioSystem = null;
			_refCount = 0;
			_refCountObj = _refCount; // shouldn't be necessary - a workaround because the CLS compatcheck give error CS0197 - when _refCountObj started out as an int an we try to lock it (as above).
		}

		/// <summary>
		/// Implements IDisposable Dispose.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (IsDisposed == false)
				{
					try
					{
						lock (_refCountObj)
						{
							_refCount--;
							// The shared IOSystem is disposed when the count reaches zero and is
							// created again by the next constructor.
							if (_refCount <= 0)
							{
								if (_ioSystem != null)
								{
									_ioSystem.Dispose();
								}
								_ioSystem = null;
								_refCount = 0;

							}
						} // lock
					}
					finally
					{
						base.Dispose(disposing);
					}

				} // IsDisposed
			}
			catch (Exception ee)
			{
				ExceptionHelp.HandleException(this, "Dispose", ee);
			}
		}

		//
		// Internal helper methods
		//
		//
		// Helper methods for IOSignal filter
		//
		static internal IOFilterType GetSignalType(string signalType)
		{
			try
			{
				// remove any IOSig at the beginning of type
				if (signalType.StartsWith("IOSig"))
				{
					// Replace removes every "IOSig" occurrence, not just the prefix; "IOSigDI"
					// becomes "DI".
					signalType = signalType.Replace("IOSig", "");
				}
				switch (signalType)
				{
					case "DI":
						return IOFilterType.Digital | IOFilterType.Input;
					case "DO":
						return IOFilterType.Digital | IOFilterType.Output;
					case "GI":
						return IOFilterType.Group | IOFilterType.Input;
					case "GO":
						return IOFilterType.Group | IOFilterType.Output;
					case "AI":
						return IOFilterType.Analog | IOFilterType.Input;
					case "AO":
						return IOFilterType.Analog | IOFilterType.Output;
				}
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("IOSignal.cs", "GetSignalType", ee);
			}
			// Unrecognised type names pass every filter, because All is returned.
			return IOFilterType.All;
		}

		/// <summary>
		/// Checks whether a signal of the given filter type passes the filter.
		/// </summary>
		/// <param name="signalFilter">The filter type of the signal</param>
		/// <param name="filter">The filter</param>
		/// <returns>True if the signal passes the filter</returns>
		public static bool CheckFilter(IOFilterType signalFilter, IOFilterType filter)
		{
			try
			{
				// A zero filter matches every signal.
				if (filter == IOFilterType.None)
				{
					// no filter is the same as all filter.
					return true;
				}

				// the filter must match the signal and hold nothing the signal lacks
				if (((filter & signalFilter) > IOFilterType.None) && ((filter & (signalFilter ^ IOFilterType.All)) == IOFilterType.None))
				{
					return true;
				}
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("IOSignal.cs", "CheckFilter", ee);
			}

			return false;
		}
	}
}

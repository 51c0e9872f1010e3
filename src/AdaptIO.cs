using System;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	// Dcl AdaptIO for communication with RobAPI 
	internal abstract class AdaptIO
	{
		//
		// load method pointers
		//
		[DllImport("AdaptIO.dll", EntryPoint = "Connect", CharSet = CharSet.Unicode)]
		internal static extern Int32 Connect(String Url, UInt32 clientID, ref Int32 client);

		/// <summary>
		/// Releases the session handle obtained from Connect; pass only a value that Connect filled
		/// in.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "Disconnect")]
		internal static extern void Disconnect(Int32 client);

		/// <summary>
		/// The native side allocates a block of count records, size bytes apart, and returns it in
		/// refData; each block must be handed back to FreeBuses.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "SearchBuses", CharSet = CharSet.Unicode)]
		private static extern Int32 SearchBuses(Int32 client,
			BusSearchMethod method,
			String Name,
			String Type,
			Boolean Stopped,
			Boolean Invert,
			out IntPtr refData,
			ref UInt32 count,
			ref Int32 size);
		 
		[DllImport("AdaptIO.dll", EntryPoint = "SearchUnits", CharSet = CharSet.Unicode)]
		private static extern Int32 SearchUnits(Int32 client,
			UnitSearchMethod method,
			String Name,
			String Type,
			String Bus,
			Boolean Disabled,
			Boolean Invert,
			out IntPtr refData,
			ref UInt32 count,
			ref Int32 size);

		/// <summary>
		/// Note the parameter order here is Name, Unit, Bus, Category; the wrappers below pass them
		/// in that order.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "SearchSignals", CharSet = CharSet.Unicode)]
		private static extern Int32 SearchSignals(Int32 client,
			ref AdaptSearchProperties properties,
			String Name,
			String Unit,
			String Bus,
			String Category,
			Boolean IncludeData,
			out IntPtr refData,
			ref UInt32 count,
			ref Int32 size);

		/// <summary>
		/// Runs two searches in one round trip and returns their results in one block, freed with
		/// FreeSignals.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "SearchSignals2", CharSet = CharSet.Unicode)]
		private static extern Int32 SearchSignals(Int32 client,
			ref AdaptSearchProperties properties1,
			String name1,
			String unit1,
			String bus1,
			String category1,
			ref AdaptSearchProperties properties2,
			String name2,
			String unit2,
			String bus2,
			String category2,
			Boolean includeData,
			out IntPtr refData,
			ref UInt32 count,
			ref Int32 size);

		/// <summary>
		/// Frees both the record block and the strings it points to, so read every string before
		/// calling this.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "FreeBuses")]
		private static extern void FreeBuses(IntPtr refData, UInt32 count);

		[DllImport("AdaptIO.dll", EntryPoint = "FreeUnits")]
		private static extern void FreeUnits(IntPtr refData, UInt32 count);

		[DllImport("AdaptIO.dll", EntryPoint = "FreeSignals")]
		private static extern void FreeSignals(IntPtr refData, UInt32 count);

		/// <summary>
		/// Strings from GetLastErrorInfo and GetLastErrorInfoGeneral must be released here after
		/// they are copied.
		/// </summary>
		[DllImport("AdaptIO.dll", EntryPoint = "FreeString")]
		internal static extern void FreeString(IntPtr str);

		[DllImport("AdaptIO.dll", EntryPoint = "SetTimeout")]
		internal static extern Int32 SetTimeout(Int32 client, UInt32 time);

		[DllImport("AdaptIO.dll", EntryPoint = "GetLastErrorInfo")]
		internal static extern Int32 GetLastErrorInfo(Int32 client, ref IntPtr refName);

		[DllImport("AdaptIO.dll", EntryPoint = "GetLastErrorInfoGeneral")]
		internal static extern Int32 GetLastErrorInfoGeneral(ref IntPtr refName);

		//
		// Internal structures only used by RobAPI
		// Duplicates these structures if they should be changed
		//
		struct RobIOBus
		{
			/// <summary>
			/// Field order and types must match the native record layout, since PtrToStructure
			/// copies the bytes in order.
			/// </summary>
			public IntPtr refName;
			public IntPtr refType;
			public IOBusLogicalState logicalState;
			public IOBusPhysicalState physicalState;
			public IOAccessLevels accessLevel;

			private RobIOBus(RobIOBus bus)
			{
				this.refName = bus.refName;
				this.refType = bus.refType;
				this.logicalState = bus.logicalState;
				this.physicalState = bus.physicalState;
				this.accessLevel = bus.accessLevel;
			}
		}

		struct RobIOUnit
		{
			public IntPtr refName;
			public IntPtr refType;
			public IntPtr refBus;
			public IntPtr refAddress;
			public IOUnitLogicalState logicalState;
			public IOUnitPhysicalState physicalState;
			public IOAccessLevels accessLevel;

			private RobIOUnit(RobIOUnit unit)
			{
				this.refName = unit.refName;
				this.refType = unit.refType;
				this.refBus = unit.refBus;
				this.refAddress = unit.refAddress;
				this.logicalState = unit.logicalState;
				this.physicalState = unit.physicalState;
				this.accessLevel = unit.accessLevel;
			}
		}

		private struct RobIOSignal
		{
			/// <summary>
			/// Layout must match the native signal record; the nested value struct is laid out
			/// inline, not as a pointer.
			/// </summary>
			public IntPtr refName;
			public IOSignalType type;
			public RobIOSignalValue value;

			private RobIOSignal(RobIOSignal signal)
			{
				this.refName = signal.refName;
				this.type = signal.type;
				this.value = signal.value;
			}
		}

		private struct RobIOSignalValue
		{
			/// <summary>
			/// Field widths are fixed to the native layout; changing a type shifts every later
			/// field.
			/// </summary>
			public UInt64 time;
			public UInt32 isDigital;
			public UInt32 value;
			public UInt32 quality;

			private RobIOSignalValue(RobIOSignalValue data)
			{
				this.time = data.time;
				this.isDigital = data.isDigital;
				this.value = data.value;
				this.quality = data.quality;
			}
		}

		/// <summary>
		/// Advanced search properties
		/// </summary>
		private struct AdaptSearchProperties
		{
			/// <summary> Search method</summary>
			public IOSystem.SignalSearchMethod Method;
			/// <summary> Signal status inverted </summary>
			public bool Inverted;
			/// <summary> Signal status blocked </summary>
			public bool Blocked;
			/// <summary> Signal type </summary>
			public IOSystem.RobIOSignalType Type;
			private AdaptSearchProperties(AdaptSearchProperties data)
			{
				Method = data.Method;
				Inverted = data.Inverted;
				Blocked = data.Blocked;
				Type = data.Type;
			}
		}

		//
		// Internal helper methods 
		// 
		// Wrapper methods for API
		//
		internal static void SearchBuses(Int32 client,
			BusSearchMethod method,
			String Name,
			String Type,
			Boolean Stopped,
			Boolean Invert,
			ref IOBus[] data)
		{
			// Starts at zero so a throw before the native call leaves status non-negative and
			// skips the status check below.
			Int32 status = 0;
			try
			{
				IntPtr refData;
				UInt32 count = 0;
				Int32 size = 0;

				// Reaching the array needs a non-negative status, a non-zero count and a non-null
				// pointer; otherwise data is left as the caller passed it.
				status = SearchBuses(client, method, Name, Type, Stopped, Invert, out refData, ref count, ref size);
				// The pointer is only tested against null here.
				if (status >= (int)ReturnCodeRobAPI.OK && count > 0 && refData != IntPtr.Zero)
				{
					IntPtr refRecord = refData;
					data = new IOBus[count]; // set the output data matrix to hold all IO signals.

					Type tRefType = typeof(RobIOBus);
					for (int i = 0; i < (int)count; i++)
					{
						//
						// Get a data unit out of the marshalling heap
						//
						RobIOBus robBus = (RobIOBus)Marshal.PtrToStructure(refRecord, tRefType);
						//
						// Build a translated IOBus
						//
						IOBus bus = new IOBus();
						// Strings are copied into managed memory now, because FreeBuses below
						// invalidates the native pointers.
						bus.Name = Marshal.PtrToStringUni(robBus.refName);
						bus.Type = Marshal.PtrToStringUni(robBus.refType);
						bus.LogicalState = robBus.logicalState;
						bus.PhysicalState = robBus.physicalState;
						bus.AccessLevel = robBus.accessLevel;
						//
						// Add it to the total array
						//
						data[i] = bus;
						//
						// Next position, given an offset in the heap
						//
						long ptrVal = refRecord.ToInt64();
						// Steps by the record size the native side reported rather than by
						// Marshal.SizeOf; with size 24, record 3 starts 72 bytes from refData.
						ptrVal = ptrVal + size;
						refRecord = new IntPtr(ptrVal);
					}
					// Freed only on the success path; if a record throws mid-loop the block is not
					// released.
					FreeBuses(refData, count);
					refData = IntPtr.Zero;
				}
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchBuses", ee);
			}
			// Checked after the try block, so a failing return code still raises even though no
			// marshalling ran.
			if (status < (int)ReturnCodeRobAPI.OK)
			{
				// SearchInfoNotUnique is passed in the list given to the exception helper along
				// with the native error text.
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchBuses", (ReturnCodeRobAPI)status,  new ReturnCodeRobAPI[] { ReturnCodeRobAPI.SearchInfoNotUnique }, GetLastError(client, status));
			}
		}

		internal static void SearchUnits(Int32 client,
			UnitSearchMethod method,
			String Name,
			String Type,
			String Bus,
			Boolean Disabled,
			Boolean Invert,
			ref IOUnit[] data)
		{
			Int32 status = 0;
			try
			{
				IntPtr refData;
				UInt32 count = 0;
				Int32 size = 0;

				// Same contract as SearchBuses: count records spaced size bytes apart, freed with
				// FreeUnits.
				status = SearchUnits(client, method, Name, Type, Bus, Disabled, Invert, out refData, ref count, ref size);
				if (status >= (int)ReturnCodeRobAPI.OK && count > 0 && refData != IntPtr.Zero)
				{
					IntPtr refRecord = refData;
					data = new IOUnit[count]; // set the output data matrix to hold all IO signals.

					Type tRefType = typeof(RobIOUnit);
					for (int i = 0; i < (int)count; i++)
					{
						//
						// Get a data unit out of the marshalling heap
						//
						RobIOUnit robUnit = (RobIOUnit)Marshal.PtrToStructure(refRecord, tRefType);
						//
						// Build a translated IOUnit
						//
						IOUnit unit = new IOUnit();
						// Four strings per unit are copied before FreeUnits releases the block.
						unit.Name = Marshal.PtrToStringUni(robUnit.refName);
						unit.Type = Marshal.PtrToStringUni(robUnit.refType);
						unit.Bus = Marshal.PtrToStringUni(robUnit.refBus);
						unit.Address = Marshal.PtrToStringUni(robUnit.refAddress);
						unit.LogicalState = robUnit.logicalState;
						unit.PhysicalState = robUnit.physicalState;
						unit.AccessLevel = robUnit.accessLevel;
						//
						// Add it to the total array
						//
						data[i] = unit;
						//
						// Next position, given an offset in the heap
						//
						long ptrVal = refRecord.ToInt64();
						// Advances by the native record size, so a larger native record does not
						// break the loop.
						ptrVal = ptrVal + size;
						refRecord = new IntPtr(ptrVal);
					}
					FreeUnits(refData, count);
					refData = IntPtr.Zero;
				}
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchUnits", ee);
			}

			if (status < (int)ReturnCodeRobAPI.OK)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchUnits", (ReturnCodeRobAPI)status, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.SearchInfoNotUnique }, GetLastError(client, status));
			}
		}

		internal static void SearchSignals(Int32 client,
			IOSystem.SignalSearchProperties properties,
			Boolean includeData,
			ref IOSignal[] data)
		{
			Int32 status = 0;
			try
			{
				AdaptSearchProperties adaptProps;
				adaptProps.Method = properties.Method;
				adaptProps.Blocked = properties.Blocked;
				adaptProps.Inverted = properties.Inverted;
				adaptProps.Type = properties.Type;

				IntPtr refData;
				UInt32 count = 0;
				Int32 size = 0;

				status = SearchSignals(client, ref adaptProps, properties.Name, properties.Unit, properties.Bus, properties.Category, includeData, out refData, ref count, ref size);
				if (status >= (int)ReturnCodeRobAPI.OK && count > 0 && refData != IntPtr.Zero)
				{
					// MarshalSignals frees the block itself, so it must not be freed again here.
					MarshalSignals(ref refData, count, size, ref data);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException("AdaptIO.cs", "SearchSignals", ex);
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchSignals", ee);
			}

			if (status < (int)ReturnCodeRobAPI.OK)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchSignals", (ReturnCodeRobAPI)status, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.SearchInfoNotUnique }, GetLastError(client, status));
			}
		}

		internal static void SearchSignals(Int32 client,
			IOSystem.SignalSearchProperties prop1,
			IOSystem.SignalSearchProperties prop2,
			Boolean includeData,
			ref IOSignal[] data)
		{
			Int32 status = 0;
			try
			{
				AdaptSearchProperties adaptProps1;
				adaptProps1.Method = prop1.Method;
				adaptProps1.Blocked = prop1.Blocked;
				adaptProps1.Inverted = prop1.Inverted;
				adaptProps1.Type = prop1.Type;

				AdaptSearchProperties adaptProps2;
				adaptProps2.Method = prop2.Method;
				adaptProps2.Blocked = prop2.Blocked;
				adaptProps2.Inverted = prop2.Inverted;
				adaptProps2.Type = prop2.Type;
				
				IntPtr refData;
				UInt32 count = 0;
				Int32 size = 0;

				// Both criteria sets are sent together.
				status = SearchSignals(client,
					ref adaptProps1, prop1.Name, prop1.Unit, prop1.Bus, prop1.Category, ref adaptProps2,
					prop2.Name, prop2.Unit, prop2.Bus, prop2.Category, includeData, out refData,
					ref count, ref size);
				if (status >= (int)ReturnCodeRobAPI.OK && count > 0 && refData != IntPtr.Zero)
				{
					MarshalSignals(ref refData, count, size, ref data);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException("AdaptIO.cs", "SearchSignals", ex);
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchSignals", ee);
			}
			if (status < (int)ReturnCodeRobAPI.OK)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "SearchSignals", (ReturnCodeRobAPI)status, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.SearchInfoNotUnique }, GetLastError(client, status));
			}
		}

		/// <summary>
		/// Converts count native signal records into managed IOSignal objects, then frees the block
		/// and zeroes the caller's pointer.
		/// </summary>
		private static void MarshalSignals(ref IntPtr refData, UInt32 count, Int32 size, ref IOSignal[] data)
		{
			try
			{
				IntPtr refRecord = refData;
				data = new IOSignal[count]; // set the output data matrix to hold all IO signals.

				Type tRefType = typeof(RobIOSignal);
				for (int i = 0; i < (int)count; i++)
				{
					//
					// Get a data unit out of the marshalling heap
					//
					RobIOSignal robSignal = (RobIOSignal)Marshal.PtrToStructure(refRecord, tRefType);
					string sigName = Marshal.PtrToStringUni(robSignal.refName);
					//
					// Build a translated IOSignal
					//
					IOSignal signal = new IOSignal(sigName, robSignal.type, string.Empty);
					//
					// Add it to the total array
					//
					data[i] = signal;
					//
					// Next position, given an offset in the heap
					//
					long ptrVal = refRecord.ToInt64();
					ptrVal = ptrVal + size;
					refRecord = new IntPtr(ptrVal);
				}

				// Freed after every name has been copied out, since freeing also releases the name
				// strings.
				FreeSignals(refData, count);
				refData = IntPtr.Zero;
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException("AdaptIO.cs", "MarshalSignals", ee);
			}

		}
		/// <summary>
		/// Attempts to get the latest available messages from RobAPI
		/// </summary>
		/// <param name="client">The id of the robot client</param>
		/// <param name="hRes">The last error code</param>
		/// <returns>the messages</returns>
		internal static string GetLastError(Int32 client, Int32 hRes)
		{
			string errorInfo = string.Format("RobAPI return code: {0}",hRes.ToString());
			try
			{

				IntPtr refName = IntPtr.Zero;
				if (GetLastErrorInfo(client, ref refName) >= (int)ReturnCodeRobAPI.OK)
				{
					// The native string is copied before FreeString releases it.
					errorInfo = Marshal.PtrToStringUni(refName);
					FreeString(refName);
				}
			}
			catch (Exception)
			{
				;// Do not throw an exceptions here, as the exception handlers call this method.
			}

			return errorInfo;
		}

		/// <summary>
		/// Attempts to get the latest available messages from RobAPI independent of current context.
		/// </summary>
		/// <param name="hRes">The last error code</param>
		/// <returns>the messages</returns>
		internal static string GetLastErrorGeneral(Int32 hRes)
		{
			string errorInfo = string.Format("RobAPI return code: {0}", hRes.ToString());
			try
			{

				IntPtr refName = IntPtr.Zero;
				if (GetLastErrorInfoGeneral(ref refName) >= (int)ReturnCodeRobAPI.OK)
				{
					errorInfo = Marshal.PtrToStringUni(refName);
					FreeString(refName);
				}
			}
			catch (Exception)
			{
				;// Do not throw an exceptions here, as the exception handlers call this method.
			}

			return errorInfo;
		}
	}
}

// Stand-in for the robot controller (see README.md): the seam to the native AdaptIO.dll
// stand-in (AdaptIO.c), which forwards its exports to the functions registered here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VirtualController
{
	public partial class Controller
	{
		//
		// Private members
		//
		// The connected clients, each with its last error text
		private Dictionary<int, string> _clients = new Dictionary<int, string>();

		/// <summary>
		/// The function pointers handed to AdaptIO.c, in the order of its Host struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct HostTable
		{
			public IntPtr Connect;
			public IntPtr Disconnect;
			public IntPtr GetLastErrorInfo;
			public IntPtr GetLastErrorInfoGeneral;
			public IntPtr FreeString;
			public IntPtr SearchBuses;
			public IntPtr SearchUnits;
			public IntPtr SearchSignals;
			public IntPtr SearchSignals2;
			public IntPtr FreeBuses;
			public IntPtr FreeUnits;
			public IntPtr FreeSignals;
		}

		//
		// The records of a search, laid out as the private structs of AdaptIO.cs; their strings
		// come first
		//
		[StructLayout(LayoutKind.Sequential)]
		private struct BusRecord
		{
			public IntPtr Name;
			public IntPtr Type;
			public int LogicalState;
			public int PhysicalState;
			public int AccessLevel;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct UnitRecord
		{
			public IntPtr Name;
			public IntPtr Type;
			public IntPtr Bus;
			public IntPtr Address;
			public int LogicalState;
			public int PhysicalState;
			public int AccessLevel;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SignalRecord
		{
			public IntPtr Name;
			public int Type;
			public ulong Time;
			public uint IsDigital;
			public uint Value;
			public uint Quality;
		}

		/// <summary>
		/// A set of signal search criteria as AdaptIO.cs marshals it, its bools as 4 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SearchProperties
		{
			public int Method;
			public int Inverted;
			public int Blocked;
			public int Type;
		}

		private delegate int ConnectFunction([MarshalAs(UnmanagedType.LPWStr)] string url, uint clientID, ref int client);
		private delegate void DisconnectFunction(int client);
		private delegate int ErrorInfoFunction(int client, ref IntPtr text);
		private delegate int GeneralErrorInfoFunction(ref IntPtr text);
		private delegate void FreeFunction(IntPtr text);
		private delegate int SearchBusesFunction(int client, int method, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string type, bool stopped, bool invert, out IntPtr data, ref uint count, ref int size);
		private delegate int SearchUnitsFunction(int client, int method, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string type, [MarshalAs(UnmanagedType.LPWStr)] string bus, bool disabled, bool invert, out IntPtr data, ref uint count, ref int size);
		private delegate int SearchSignalsFunction(int client, ref SearchProperties properties, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string unit, [MarshalAs(UnmanagedType.LPWStr)] string bus, [MarshalAs(UnmanagedType.LPWStr)] string category, bool includeData, out IntPtr data, ref uint count, ref int size);
		private delegate int SearchSignals2Function(int client, ref SearchProperties properties1, [MarshalAs(UnmanagedType.LPWStr)] string name1, [MarshalAs(UnmanagedType.LPWStr)] string unit1, [MarshalAs(UnmanagedType.LPWStr)] string bus1, [MarshalAs(UnmanagedType.LPWStr)] string category1, ref SearchProperties properties2, [MarshalAs(UnmanagedType.LPWStr)] string name2, [MarshalAs(UnmanagedType.LPWStr)] string unit2, [MarshalAs(UnmanagedType.LPWStr)] string bus2, [MarshalAs(UnmanagedType.LPWStr)] string category2, bool includeData, out IntPtr data, ref uint count, ref int size);
		private delegate void FreeRecordsFunction(IntPtr data, uint count);
		private delegate int SearchWork(Controller controller);

		// Static, so they live as long as the native library may call them
		private static ConnectFunction _connect = HostConnect;
		private static DisconnectFunction _disconnect = HostDisconnect;
		private static ErrorInfoFunction _errorInfo = HostErrorInfo;
		private static GeneralErrorInfoFunction _generalErrorInfo = HostGeneralErrorInfo;
		private static FreeFunction _free = Marshal.FreeHGlobal;
		private static SearchBusesFunction _searchBuses = HostSearchBuses;
		private static SearchUnitsFunction _searchUnits = HostSearchUnits;
		private static SearchSignalsFunction _searchSignals = HostSearchSignals;
		private static SearchSignals2Function _searchSignals2 = HostSearchSignals2;
		private static FreeRecordsFunction _freeBuses = HostFreeBuses;
		private static FreeRecordsFunction _freeUnits = HostFreeUnits;
		private static FreeRecordsFunction _freeSignals = HostFreeSignals;

		[DllImport("AdaptIO.dll", EntryPoint = "AdaptIO_SetHost")]
		private static extern void SetHost(ref HostTable table);

		[DllImport("AdaptIO.dll", EntryPoint = "AdaptIO_SetHost")]
		private static extern void ClearHost(IntPtr table);

		/// <summary>
		/// The number of clients connected through AdaptIO.
		/// </summary>
		public static int ConnectedClients
		{
			get
			{
				lock (_lock)
				{
					return (_running == null) ? 0 : _running._clients.Count;
				}
			}
		}

		private static void RegisterHost()
		{
			HostTable table;
			table.Connect = Marshal.GetFunctionPointerForDelegate(_connect);
			table.Disconnect = Marshal.GetFunctionPointerForDelegate(_disconnect);
			table.GetLastErrorInfo = Marshal.GetFunctionPointerForDelegate(_errorInfo);
			table.GetLastErrorInfoGeneral = Marshal.GetFunctionPointerForDelegate(_generalErrorInfo);
			table.FreeString = Marshal.GetFunctionPointerForDelegate(_free);
			table.SearchBuses = Marshal.GetFunctionPointerForDelegate(_searchBuses);
			table.SearchUnits = Marshal.GetFunctionPointerForDelegate(_searchUnits);
			table.SearchSignals = Marshal.GetFunctionPointerForDelegate(_searchSignals);
			table.SearchSignals2 = Marshal.GetFunctionPointerForDelegate(_searchSignals2);
			table.FreeBuses = Marshal.GetFunctionPointerForDelegate(_freeBuses);
			table.FreeUnits = Marshal.GetFunctionPointerForDelegate(_freeUnits);
			table.FreeSignals = Marshal.GetFunctionPointerForDelegate(_freeSignals);
			SetHost(ref table);
		}

		private static void UnregisterHost()
		{
			ClearHost(IntPtr.Zero);
		}

		//
		// The functions AdaptIO.c forwards to
		//
		private static int HostConnect(string url, uint clientID, ref int client)
		{
			int id = -1;
			int rc = Call(url, delegate(Controller c, string[] path, List<Notice> notices)
			{
				id = c._nextId++;
				c._clients.Add(id, string.Empty);
				return E_OK;
			});
			client = id;
			return rc;
		}

		private static void HostDisconnect(int client)
		{
			lock (_lock)
			{
				if (_running != null)
					_running._clients.Remove(client);
			}
		}

		private static int HostErrorInfo(int client, ref IntPtr text)
		{
			string error;
			lock (_lock)
			{
				if (_running == null || !_running._clients.TryGetValue(client, out error))
					return Fail(E_NOT_FOUND, "No client {0} is connected", client);
			}
			text = Marshal.StringToHGlobalUni(error);
			return E_OK;
		}

		private static int HostGeneralErrorInfo(ref IntPtr text)
		{
			text = Marshal.StringToHGlobalUni(_lastError ?? string.Empty);
			return E_OK;
		}

		private static int HostSearchBuses(int client, int method, string name, string type, bool stopped, bool invert, out IntPtr data, ref uint count, ref int size)
		{
			List<BusRecord> records = new List<BusRecord>();
			int rc = Search(client, delegate(Controller c)
			{
				foreach (Instance bus in c.Instances("EIO/EIO_BUS"))
				{
					bool match = ((method & 0x01) == 0 || Same(bus.Name, name))
						&& ((method & 0x02) == 0 || Same(bus["BusType"], type))
						&& ((method & 0x04) == 0 || bus.Blocked == stopped);
					if (match == invert)
						continue;
					string state = c.State("BUS", bus);
					BusRecord record = new BusRecord();
					record.Name = Marshal.StringToHGlobalUni(bus.Name);
					record.Type = Marshal.StringToHGlobalUni(bus["BusType"]);
					record.LogicalState = (state[0] == 'u') ? 2 : 1;
					record.PhysicalState = (state[2] == 'r') ? 2 : 1;
					records.Add(record);
				}
				return E_OK;
			});
			return Pack(rc, records, out data, ref count, ref size);
		}

		private static int HostSearchUnits(int client, int method, string name, string type, string bus, bool disabled, bool invert, out IntPtr data, ref uint count, ref int size)
		{
			List<UnitRecord> records = new List<UnitRecord>();
			int rc = Search(client, delegate(Controller c)
			{
				if ((method & 0x04) != 0 && c.FindInstance("EIO/EIO_BUS", bus) == null)
					return Fail(E_NOT_FOUND, "No bus {0} to search the units of", bus);
				foreach (Instance unit in c.Instances("EIO/EIO_UNIT"))
				{
					bool match = ((method & 0x01) == 0 || Same(unit.Name, name))
						&& ((method & 0x02) == 0 || Same(unit["UnitType"], type))
						&& ((method & 0x04) == 0 || Same(unit["Bus"], bus))
						&& ((method & 0x08) == 0 || unit.Blocked == disabled);
					if (match == invert)
						continue;
					string state = c.State("UNIT", unit);
					UnitRecord record = new UnitRecord();
					record.Name = Marshal.StringToHGlobalUni(unit.Name);
					record.Type = Marshal.StringToHGlobalUni(unit["UnitType"]);
					record.Bus = Marshal.StringToHGlobalUni(unit["Bus"]);
					record.Address = Marshal.StringToHGlobalUni(unit["Address"]);
					record.LogicalState = (state[0] == 'u') ? 2 : 1;
					record.PhysicalState = (state[2] == 'r') ? 2 : ((state[2] == 'u') ? 4 : 1);
					records.Add(record);
				}
				return E_OK;
			});
			return Pack(rc, records, out data, ref count, ref size);
		}

		private static int HostSearchSignals(int client, ref SearchProperties properties, string name, string unit, string bus, string category, bool includeData, out IntPtr data, ref uint count, ref int size)
		{
			return SearchSignalRecords(client, Criteria.FromNative(properties, name, unit, bus, category), new Criteria(), includeData, out data, ref count, ref size);
		}

		private static int HostSearchSignals2(int client, ref SearchProperties properties1, string name1, string unit1, string bus1, string category1, ref SearchProperties properties2, string name2, string unit2, string bus2, string category2, bool includeData, out IntPtr data, ref uint count, ref int size)
		{
			return SearchSignalRecords(client, Criteria.FromNative(properties1, name1, unit1, bus1, category1), Criteria.FromNative(properties2, name2, unit2, bus2, category2), includeData, out data, ref count, ref size);
		}

		/// <summary>
		/// The signals that pass both sets of criteria, as SignalRecords; a unit or bus that a set
		/// names and that doesn't exist fails the search.
		/// </summary>
		private static int SearchSignalRecords(int client, Criteria first, Criteria second, bool includeData, out IntPtr data, ref uint count, ref int size)
		{
			List<SignalRecord> records = new List<SignalRecord>();
			int rc = Search(client, delegate(Controller c)
			{
				foreach (Criteria criteria in new Criteria[] { first, second })
				{
					if ((criteria.Method & 0x04) != 0 && c.FindInstance("EIO/EIO_UNIT", criteria.Unit) == null)
						return Fail(E_NOT_FOUND, "No unit {0} to search the signals of", criteria.Unit);
					if ((criteria.Method & 0x08) != 0 && c.FindInstance("EIO/EIO_BUS", criteria.Bus) == null)
						return Fail(E_NOT_FOUND, "No bus {0} to search the signals of", criteria.Bus);
				}
				foreach (Instance signal in c.Instances("EIO/EIO_SIGNAL"))
				{
					if (!c.Matches(signal, first) || !c.Matches(signal, second))
						continue;
					SignalRecord record = new SignalRecord();
					record.Name = Marshal.StringToHGlobalUni(signal.Name);
					record.Type = TypeBit(signal);
					if (includeData)
					{
						record.Time = (ulong)DateTime.UtcNow.Ticks;
						record.IsDigital = (Kind(signal) == "D") ? 1u : 0u;
						record.Value = (uint)(long)signal.Value;
						record.Quality = (uint)c.Quality(signal);
					}
					records.Add(record);
				}
				return E_OK;
			});
			return Pack(rc, records, out data, ref count, ref size);
		}

		/// <summary>
		/// Runs a search for a connected client; a failure becomes the client's last error.
		/// </summary>
		private static int Search(int client, SearchWork work)
		{
			lock (_lock)
			{
				if (_running == null || !_running._clients.ContainsKey(client))
					return Fail(E_NOT_FOUND, "No client {0} is connected", client);
				int rc = work(_running);
				if (rc < E_OK)
					_running._clients[client] = _lastError;
				return rc;
			}
		}

		/// <summary>
		/// Copies the records of a search into one native block, size bytes apart.
		/// </summary>
		private static int Pack<T>(int rc, List<T> records, out IntPtr data, ref uint count, ref int size)
		{
			data = IntPtr.Zero;
			count = 0;
			size = Marshal.SizeOf(typeof(T));
			if (rc < E_OK || records.Count == 0)
				return rc;
			data = Marshal.AllocHGlobal(size * records.Count);
			for (int i = 0; i < records.Count; i++)
				Marshal.StructureToPtr(records[i], new IntPtr(data.ToInt64() + i * size), false);
			count = (uint)records.Count;
			return rc;
		}

		private static void HostFreeBuses(IntPtr data, uint count)
		{
			FreeRecords(data, count, Marshal.SizeOf(typeof(BusRecord)), 2);
		}

		private static void HostFreeUnits(IntPtr data, uint count)
		{
			FreeRecords(data, count, Marshal.SizeOf(typeof(UnitRecord)), 4);
		}

		private static void HostFreeSignals(IntPtr data, uint count)
		{
			FreeRecords(data, count, Marshal.SizeOf(typeof(SignalRecord)), 1);
		}

		/// <summary>
		/// Frees a block of records and the strings at the start of each.
		/// </summary>
		private static void FreeRecords(IntPtr data, uint count, int size, int strings)
		{
			for (int i = 0; i < (int)count; i++)
			{
				for (int j = 0; j < strings; j++)
					Marshal.FreeHGlobal(Marshal.ReadIntPtr(data, i * size + j * IntPtr.Size));
			}
			Marshal.FreeHGlobal(data);
		}
	}
}

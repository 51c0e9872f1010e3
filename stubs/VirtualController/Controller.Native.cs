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
		}

		private delegate int ConnectFunction([MarshalAs(UnmanagedType.LPWStr)] string url, uint clientID, ref int client);
		private delegate void DisconnectFunction(int client);
		private delegate int ErrorInfoFunction(int client, ref IntPtr text);
		private delegate int GeneralErrorInfoFunction(ref IntPtr text);
		private delegate void FreeFunction(IntPtr text);

		// Static, so they live as long as the native library may call them
		private static ConnectFunction _connect = HostConnect;
		private static DisconnectFunction _disconnect = HostDisconnect;
		private static ErrorInfoFunction _errorInfo = HostErrorInfo;
		private static GeneralErrorInfoFunction _generalErrorInfo = HostGeneralErrorInfo;
		private static FreeFunction _free = Marshal.FreeHGlobal;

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
	}
}

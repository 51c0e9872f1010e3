// Stand-in for the robot controller (see README.md). A virtual controller that holds the I/O
// system and its configuration in memory, loaded from a data file, and answers the client
// library's requests from that state and from what was written to it before.
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace VirtualController
{
	/// <summary>
	/// The virtual controller. One runs at a time, started at a controller URL; every request
	/// names a URL under it.
	/// </summary>
	public partial class Controller
	{
		//
		// Return codes
		//
		/// <summary>The request succeeded.</summary>
		public const int E_OK = 0;
		/// <summary>No controller runs at the URL.</summary>
		public const int E_NO_CONTROLLER = -1073414146;
		/// <summary>No object at the URL.</summary>
		public const int E_NOT_FOUND = -1073445888;
		/// <summary>The object does not take the command or its options.</summary>
		public const int E_BAD_REQUEST = -1073445887;
		/// <summary>The object has no configuration.</summary>
		public const int E_NO_CONFIG = -1073445866;
		/// <summary>The unit is disabled.</summary>
		public const int E_UNIT_DISABLED = -1073445879;
		/// <summary>The value is outside the signal's range.</summary>
		public const int E_OUT_OF_RANGE = -1073445867;

		//
		// Statics
		//
		private static readonly object _lock = new object();
		private static Controller _running = null;
		[ThreadStatic]
		private static string _lastError;

		//
		// Private members
		//
		private string _url;
		private List<Subscription> _subscriptions = new List<Subscription>();
		private int _nextId = 1;

		/// <summary>
		/// A change notice to deliver once the controller's lock is released.
		/// </summary>
		private class Notice
		{
			public Action<string> Callback;
			public string Data;
		}

		private class Subscription
		{
			public int Id;
			public string Url;
			public string Property;
			public Action<string> Callback;
		}

		private delegate int Work(Controller controller, string[] path, List<Notice> notices);

		private Controller(string url)
		{
			_url = url;
		}

		#region Start and stop
		/// <summary>
		/// Starts a controller at a URL with the state of a data file, in place of any running one.
		/// </summary>
		/// <param name="url">The controller URL</param>
		/// <param name="dataFile">The data file's path</param>
		public static void Start(string url, string dataFile)
		{
			Controller controller = new Controller(url.TrimEnd('/'));
			controller.Load(dataFile);
			lock (_lock)
			{
				_running = controller;
			}
			RegisterHost();
		}

		/// <summary>
		/// Stops the running controller.
		/// </summary>
		public static void Stop()
		{
			UnregisterHost();
			lock (_lock)
			{
				_running = null;
			}
		}

		/// <summary>
		/// The data file next to this assembly.
		/// </summary>
		public static string DefaultDataFile
		{
			get { return System.IO.Path.Combine(AppContext.BaseDirectory, "VirtualController.txt"); }
		}

		/// <summary>
		/// The text of the last failed request on this thread.
		/// </summary>
		public static string LastError
		{
			get { return _lastError; }
		}
		#endregion

		#region Requests
		/// <summary>
		/// Sends a GET request for a command to the object at a URL.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int Get(string url, string command, string options, out string reply)
		{
			return Request(url, command, options, false, out reply);
		}

		/// <summary>
		/// Sends a SET request for a command to the object at a URL.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int Set(string url, string command, string options, out string reply)
		{
			return Request(url, command, options, true, out reply);
		}

		/// <summary>
		/// Lists the names of the objects under a URL.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int GetChildren(string url, out string[] names)
		{
			string[] result = new string[0];
			int rc = Call(url, delegate(Controller c, string[] path, List<Notice> notices)
			{
				return c.Children(url, path, out result);
			});
			names = result;
			return rc;
		}

		/// <summary>
		/// Asks for the changes of a property of the object at a URL; each change calls the
		/// callback with the new data.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int Subscribe(string url, string property, Action<string> callback, out int id)
		{
			int newId = 0;
			int rc = Call(url, delegate(Controller c, string[] path, List<Notice> notices)
			{
				Subscription s = new Subscription();
				s.Id = newId = c._nextId++;
				s.Url = url;
				s.Property = property;
				s.Callback = callback;
				c._subscriptions.Add(s);
				return E_OK;
			});
			id = newId;
			return rc;
		}

		/// <summary>
		/// Ends a subscription.
		/// </summary>
		public static void Unsubscribe(int id)
		{
			lock (_lock)
			{
				if (_running != null)
					_running._subscriptions.RemoveAll(delegate(Subscription s) { return s.Id == id; });
			}
		}

		private static int Request(string url, string command, string options, bool set, out string reply)
		{
			string result = string.Empty;
			int rc = Call(url, delegate(Controller c, string[] path, List<Notice> notices)
			{
				return c.Answer(url, path, command, Options.Parse(options), set, notices, out result);
			});
			reply = result;
			return rc;
		}

		/// <summary>
		/// Routes a URL to the running controller and answers under its lock; the notices the
		/// answer gathers are delivered after the lock is released, on this thread.
		/// </summary>
		private static int Call(string url, Work work)
		{
			List<Notice> notices = new List<Notice>();
			int rc;
			lock (_lock)
			{
				string[] path;
				rc = Route(url, out path);
				if (rc >= E_OK)
					rc = work(_running, path, notices);
			}
			Deliver(notices);
			return rc;
		}

		private static void Deliver(List<Notice> notices)
		{
			foreach (Notice notice in notices)
				notice.Callback(notice.Data);
		}

		/// <summary>
		/// Splits a URL under the running controller into its path.
		/// </summary>
		private static int Route(string url, out string[] path)
		{
			path = null;
			if (_running == null)
				return Fail(E_NO_CONTROLLER, "No controller is running");
			if (url == null || !(url == _running._url || url.StartsWith(_running._url + "/", StringComparison.Ordinal)))
				return Fail(E_NO_CONTROLLER, "No controller answers at '{0}'", url);
			path = url.Substring(_running._url.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			return E_OK;
		}

		private static int Fail(int code, string format, params object[] args)
		{
			_lastError = string.Format(format, args);
			return code;
		}
		#endregion

		#region Answers
		/// <summary>
		/// Finds the object a path names; kind is IOSYSTEM, RAPID, BUS, UNIT or SIGNAL.
		/// </summary>
		private int Find(string url, string[] path, out string kind, out Instance obj)
		{
			kind = null;
			obj = null;
			if (path.Length == 1 && (path[0] == "IOSYSTEM" || path[0] == "RAPID"))
				kind = path[0];
			else if (path.Length == 3 && path[0] == "IOSYSTEM" && path[1] == "IOSIGNALS")
			{
				kind = "SIGNAL";
				obj = FindInstance("EIO/EIO_SIGNAL", path[2]);
			}
			else if (path.Length == 3 && path[0] == "IOSYSTEM" && path[1] == "IOBUSES")
			{
				kind = "BUS";
				obj = FindInstance("EIO/EIO_BUS", path[2]);
			}
			else if (path.Length == 4 && path[0] == "IOSYSTEM" && path[1] == "IOBUSES")
			{
				kind = "UNIT";
				obj = FindInstance("EIO/EIO_UNIT", path[3]);
				if (obj != null && !Same(obj["Bus"], path[2]))
					obj = null;
			}
			if (kind == null || (obj == null && path.Length > 1))
				return Fail(E_NOT_FOUND, "No object at '{0}'", url);
			return E_OK;
		}

		private int Children(string url, string[] path, out string[] names)
		{
			List<string> list = new List<string>();
			names = new string[0];
			string kind;
			Instance obj;
			if (path.Length == 2 && path[0] == "IOSYSTEM" && path[1] == "IOBUSES")
			{
				foreach (Instance bus in Instances("EIO/EIO_BUS"))
					list.Add(bus.Name);
			}
			else if (Find(url, path, out kind, out obj) >= E_OK && kind == "BUS")
			{
				foreach (Instance unit in Instances("EIO/EIO_UNIT"))
				{
					if (Same(unit["Bus"], obj.Name))
						list.Add(unit.Name);
				}
			}
			else if (path.Length == 3 && path[0] == "CONFIG")
			{
				foreach (Instance instance in Instances(path[1] + "/" + path[2]))
					list.Add(instance.Name);
			}
			else
				return Fail(E_NOT_FOUND, "No object at '{0}'", url);
			names = list.ToArray();
			return E_OK;
		}

		private int Answer(string url, string[] path, string command, Options options, bool set, List<Notice> notices, out string reply)
		{
			reply = string.Empty;
			string kind;
			Instance obj;
			int rc = Find(url, path, out kind, out obj);
			if (rc < E_OK)
				return (command == "ConfigXML") ? Fail(E_NO_CONFIG, "'{0}' has no configuration", url) : rc;
			switch ((set ? "SET " : "GET ") + kind + " " + command)
			{
				case "GET BUS Prop":
				case "GET UNIT Prop":
					reply = "-Value " + State(kind, obj);
					return E_OK;

				case "GET BUS ConfigXML":
				case "GET UNIT ConfigXML":
				case "GET SIGNAL ConfigXML":
					if (options["ConfType"] != "1" && options["ConfType"] != "2")
						break;
					reply = ConfigXml(obj, options["ConfType"] == "1", kind == "SIGNAL");
					return E_OK;

				case "SET BUS BusConfig2":
					reply = BusConfig(obj, options.First);
					return E_OK;

				case "GET SIGNAL Prop":
					reply = string.Format("-Value {0}/{1}/0/0/{2}/0/0/0/{3}", Kind(obj), obj.Blocked ? "b" : "u", FormatValue(obj), Quality(obj));
					return E_OK;

				case "GET SIGNAL Read":
					reply = string.Format("-Value {0}/0/0/{1}/{2}", Kind(obj), FormatValue(obj), Quality(obj));
					return E_OK;

				case "SET SIGNAL Write":
					return Write(obj, options, notices);

				case "SET SIGNAL State":
				case "SET UNIT State":
				case "SET BUS State":
					if (options["S"] != "blk" && options["S"] != "unblk")
						break;
					SetBlocked(kind, obj, options["S"] == "blk", notices);
					return E_OK;

				case "GET UNIT InputData":
				case "GET UNIT OutputData":
					if (obj.Blocked)
						return Fail(E_UNIT_DISABLED, "The unit {0} is disabled", obj.Name);
					reply = Enumerate(UnitBytes(obj, command == "InputData"), options);
					return E_OK;

				case "GET IOSYSTEM SignalSearch":
					reply = Enumerate(SearchSignals(Criteria.FromOptions(options, ""), Criteria.FromOptions(options, "2"), options["Ex"] == "1"), options);
					return E_OK;

				case "GET RAPID AliasIO":
					reply = Enumerate(AliasItems(), options);
					return E_OK;
			}
			return Fail(E_BAD_REQUEST, "'{0}' does not take {1} {2}", url, set ? "SET" : "GET", command);
		}

		/// <summary>
		/// The configuration of a bus, unit or signal: at runtime each attribute as an element,
		/// with SignalBits for a signal; in general each as a Parameter named after it.
		/// </summary>
		private static string ConfigXml(Instance obj, bool runtime, bool signal)
		{
			StringBuilder xml = new StringBuilder();
			foreach (KeyValuePair<string, string> attr in obj.Attrs)
			{
				if (runtime)
					xml.AppendFormat("<{0}>{1}</{0}>", attr.Key, SecurityElement.Escape(attr.Value));
				else
					xml.AppendFormat("<Parameter Name=\"{0}\">{1}</Parameter>", attr.Key, SecurityElement.Escape(attr.Value));
			}
			if (runtime && signal)
				xml.AppendFormat("<SignalBits>{0}</SignalBits>", Bits(obj));
			return xml.ToString();
		}

		/// <summary>
		/// The result of auto-configuring a bus: a started bus configures its units, bits or groups
		/// and asks for a restart, or scans and informs; a stopped bus or an unknown option fails.
		/// </summary>
		private static string BusConfig(Instance bus, string option)
		{
			int action = 0;
			int status = 1;
			if (!bus.Blocked && Array.IndexOf(new string[] { "UNITS", "BITS", "GROUPS", "BOTH", "SCAN" }, option) >= 0)
			{
				action = (option == "SCAN") ? 1 : 2;
				status = 0;
			}
			return string.Format("<BusConfig><Network>{0}</Network><Client_Action>{1}</Client_Action><Status>{2}</Status></BusConfig>", SecurityElement.Escape(bus.Name), action, status);
		}

		/// <summary>
		/// The logical and physical state of a bus or unit, as l/p.
		/// </summary>
		private string State(string kind, Instance obj)
		{
			if (kind == "BUS")
				return obj.Blocked ? "b/h" : "u/r";
			Instance bus = FindInstance("EIO/EIO_BUS", obj["Bus"]);
			if (obj.Blocked)
				return "b/d";
			return (bus == null || bus.Blocked) ? "u/u" : "u/r";
		}
		#endregion
	}
}

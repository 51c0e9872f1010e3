// Stand-in for the robot controller (see README.md): its signals, their searches and the
// enumerations that are sent in chunks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace VirtualController
{
	public partial class Controller
	{
		// The items of a chunk when the client leaves its size to the controller
		private const int ChunkSize = 8;

		// The timers that end running pulses
		private List<Timer> _pulses = new List<Timer>();

		/// <summary>
		/// One set of signal search criteria; each bit of Method is one condition, all must hold,
		/// and Invert negates the set.
		/// </summary>
		private class Criteria
		{
			public int Method;
			public bool Invert;
			public string Name;
			public int Type;
			public string Unit;
			public string Bus;
			public string Category;
			public bool Blocked;

			/// <summary>
			/// The criteria of a SignalSearch request; the second set's keys end in "2".
			/// </summary>
			public static Criteria FromOptions(Options options, string suffix)
			{
				Criteria c = new Criteria();
				c.Method = options.Int("Method" + suffix, 0);
				c.Invert = options["Invert" + suffix] == "1";
				c.Name = options["Name" + suffix];
				c.Type = options.Int("Type" + suffix, 0);
				c.Unit = options["Unit" + suffix];
				c.Bus = options["Bus" + suffix];
				c.Category = options["Category" + suffix];
				c.Blocked = options["Blocked" + suffix] == "1";
				return c;
			}

			/// <summary>
			/// The criteria of a search through AdaptIO.
			/// </summary>
			public static Criteria FromNative(SearchProperties properties, string name, string unit, string bus, string category)
			{
				Criteria c = new Criteria();
				c.Method = properties.Method;
				c.Invert = properties.Inverted != 0;
				c.Name = name;
				c.Type = properties.Type;
				c.Unit = unit;
				c.Bus = bus;
				c.Category = category;
				c.Blocked = properties.Blocked != 0;
				return c;
			}
		}

		/// <summary>
		/// The signals that pass both sets of criteria, as items of a SignalSearch reply.
		/// </summary>
		private List<string> SearchSignals(Criteria first, Criteria second, bool extended)
		{
			List<string> items = new List<string>();
			foreach (Instance signal in Instances("EIO/EIO_SIGNAL"))
			{
				if (Matches(signal, first) && Matches(signal, second))
					items.Add(SignalItem(signal, extended));
			}
			return items;
		}

		private bool Matches(Instance signal, Criteria c)
		{
			bool match = true;
			if ((c.Method & 0x01) != 0)
				match = match && Same(signal.Name, c.Name);
			if ((c.Method & 0x02) != 0)
				match = match && (TypeBit(signal) & c.Type) != 0;
			if ((c.Method & 0x04) != 0)
				match = match && Same(signal["Unit"], c.Unit);
			if ((c.Method & 0x08) != 0)
				match = match && Same(BusName(signal), c.Bus);
			// Category and CategoryPON: the signal's category is one of the '|'-separated names
			if ((c.Method & 0x50) != 0)
				match = match && Array.Exists((c.Category ?? string.Empty).Split('|'), delegate(string name) { return Same(name, signal["Category"]); });
			if ((c.Method & 0x20) != 0)
				match = match && signal.Blocked == c.Blocked;
			return match != c.Invert;
		}

		/// <summary>
		/// name;type;unit;bus;category;label, or extended with the state:
		/// name;type;b|u;quality;unit;bus;value;category;label;kind.
		/// </summary>
		private string SignalItem(Instance signal, bool extended)
		{
			if (!extended)
				return string.Join(";", new string[] { signal.Name, signal["SignalType"], signal["Unit"], BusName(signal), signal["Category"], signal["Label"] });
			return string.Join(";", new string[] { signal.Name, signal["SignalType"], signal.Blocked ? "b" : "u", Quality(signal).ToString(), signal["Unit"], BusName(signal), FormatValue(signal), signal["Category"], signal["Label"], Kind(signal) });
		}

		/// <summary>
		/// The alias entries as alias;signal;type.
		/// </summary>
		private List<string> AliasItems()
		{
			List<string> items = new List<string>();
			foreach (string[] alias in _aliases)
			{
				Instance signal = FindInstance("EIO/EIO_SIGNAL", alias[1]);
				items.Add(string.Join(";", new string[] { alias[0], alias[1], (signal == null) ? string.Empty : signal["SignalType"] }));
			}
			return items;
		}

		/// <summary>
		/// One chunk of an enumeration: -noelts,all,mark,cc n,a,m,0 then TAB and each item led by a
		/// TAB. mark is how many items were sent before; -noelts -1 lets the controller pick the
		/// chunk, -2 is all, -3 counts only.
		/// </summary>
		private static string Enumerate(List<string> items, Options options)
		{
			int mark = Math.Min(Math.Max(options.Int("mark", 0), 0), items.Count);
			int wanted = options.Int("noelts", -1);
			int n = items.Count - mark;
			if (wanted == -1)
				n = Math.Min(n, ChunkSize);
			else if (wanted >= 0)
				n = Math.Min(n, wanted);
			StringBuilder reply = new StringBuilder();
			reply.AppendFormat("-noelts,all,mark,cc {0},{1},{2},0\t", n, (mark + n == items.Count) ? 1 : 0, mark + n);
			if (wanted != -3)
				reply.Append(string.Join("\t", items.GetRange(mark, n).ToArray()));
			return reply.ToString();
		}

		/// <summary>
		/// Writes a signal: Valu sets the value, InvV inverts a digital one, Puls sets it for
		/// ActPulse ms and then sets the old value back.
		/// </summary>
		private int Write(Instance signal, Options options, List<Notice> notices)
		{
			double value;
			string mode = options["Mode"];
			if (!double.TryParse(options["Value"], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return Fail(E_BAD_REQUEST, "'{0}' is not a value", options["Value"]);
			if (mode == "InvV")
			{
				if ((TypeBit(signal) & 0x03) == 0)
					return Fail(E_BAD_REQUEST, "{0} is not a digital signal and can't be inverted", signal.Name);
				value = (signal.Value == 0) ? 1 : 0;
			}
			else if (mode != "Valu" && mode != "Puls")
				return Fail(E_BAD_REQUEST, "The write mode '{0}' is not supported", mode);
			if (!InRange(signal, value))
				return Fail(E_OUT_OF_RANGE, "{0} is outside the range of {1}", value.ToString(CultureInfo.InvariantCulture), signal.Name);
			if (mode == "Puls")
				EndPulseLater(signal, signal.Value, options.Int("ActPulse", 0));
			SetValue(signal, value, notices);
			return E_OK;
		}

		/// <summary>
		/// Sets a pulsed signal back to its old value after the pulse, from a timer.
		/// </summary>
		private void EndPulseLater(Instance signal, double old, int milliseconds)
		{
			Timer timer = null;
			timer = new Timer(delegate(object state)
			{
				List<Notice> notices = new List<Notice>();
				lock (_lock)
				{
					_pulses.Remove(timer);
					if (_running == this)
						SetValue(signal, old, notices);
				}
				timer.Dispose();
				Deliver(notices);
			});
			_pulses.Add(timer);
			timer.Change(Math.Max(milliseconds, 0), Timeout.Infinite);
		}

		/// <summary>
		/// Digital 0 or 1, group 0 to 2^bits-1, analog MinLog to MaxLog.
		/// </summary>
		private static bool InRange(Instance signal, double value)
		{
			switch (TypeBit(signal))
			{
				case 0x01:
				case 0x02:
					return value == 0 || value == 1;

				case 0x04:
				case 0x08:
					return value == Math.Floor(value) && value >= 0 && value <= Math.Pow(2, Bits(signal)) - 1;

				case 0x10:
				case 0x20:
					return value >= Number(signal["MinLog"]) && value <= Number(signal["MaxLog"]);
			}
			return false;
		}

		/// <summary>
		/// Sets a signal's value; a change is noticed to the signal's subscriptions.
		/// </summary>
		private void SetValue(Instance signal, double value, List<Notice> notices)
		{
			if (signal.Value == value)
				return;
			signal.Value = value;
			NotifySignal(signal, notices);
		}

		/// <summary>
		/// Blocks or unblocks a signal, disables or enables a unit, stops or starts a bus. A change
		/// is noticed to the object's subscriptions, and for a bus or unit to those of the units
		/// whose state follows and of the I/O system.
		/// </summary>
		private void SetBlocked(string kind, Instance obj, bool blocked, List<Notice> notices)
		{
			if (obj.Blocked == blocked)
				return;
			obj.Blocked = blocked;
			if (kind == "SIGNAL")
			{
				NotifySignal(obj, notices);
				return;
			}
			string busUrl = _url + "/IOSYSTEM/IOBUSES/" + ((kind == "BUS") ? obj.Name : obj["Bus"]);
			if (kind == "BUS")
				Notify(busUrl, "-Value " + State(kind, obj), notices, true);
			foreach (Instance unit in Instances("EIO/EIO_UNIT"))
			{
				if (unit == obj || (kind == "BUS" && Same(unit["Bus"], obj.Name)))
					Notify(busUrl + "/" + unit.Name, "-Value " + State("UNIT", unit), notices, kind == "UNIT");
			}
		}

		private void NotifySignal(Instance signal, List<Notice> notices)
		{
			Notify(_url + "/IOSYSTEM/IOSIGNALS/" + signal.Name, string.Format("-Value {0}/{1}/0/0/{2}/{3}", Kind(signal), signal.Blocked ? "b" : "u", FormatValue(signal), Quality(signal)), notices, false);
		}

		/// <summary>
		/// Gathers the notices for the subscriptions on an object's URL or on its URL + "/" + the
		/// property, and on the I/O system's URL where asked.
		/// </summary>
		private void Notify(string url, string data, List<Notice> notices, bool ioSystem)
		{
			foreach (Subscription s in _subscriptions)
			{
				if (Same(s.Url, url) || Same(s.Url, url + "/" + s.Property) || (ioSystem && Same(s.Url, _url + "/IOSYSTEM")))
				{
					Notice notice = new Notice();
					notice.Callback = s.Callback;
					notice.Data = data;
					notices.Add(notice);
				}
			}
		}

		/// <summary>
		/// The unit's input or output map, one mask;data item per byte, from its signals'
		/// DeviceMap and values.
		/// </summary>
		private List<string> UnitBytes(Instance unit, bool input)
		{
			List<int> masks = new List<int>();
			List<int> data = new List<int>();
			foreach (Instance signal in Instances("EIO/EIO_SIGNAL"))
			{
				if (!Same(signal["Unit"], unit.Name) || ((TypeBit(signal) & 0x15) != 0) != input)
					continue;
				int first, last;
				DeviceMap(signal, out first, out last);
				long raw = (long)signal.Value;
				for (int bit = first; bit <= last; bit++)
				{
					while (masks.Count <= bit / 8)
					{
						masks.Add(0);
						data.Add(0);
					}
					masks[bit / 8] |= 1 << (bit % 8);
					if (((raw >> (bit - first)) & 1) != 0)
						data[bit / 8] |= 1 << (bit % 8);
				}
			}
			List<string> items = new List<string>();
			for (int i = 0; i < masks.Count; i++)
				items.Add(masks[i] + ";" + data[i]);
			return items;
		}

		//
		// Signal helpers
		//
		private static double Number(string text)
		{
			double value;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		private static int TypeBit(Instance signal)
		{
			switch (signal["SignalType"].ToUpperInvariant())
			{
				case "DI": return 0x01;
				case "DO": return 0x02;
				case "GI": return 0x04;
				case "GO": return 0x08;
				case "AI": return 0x10;
				case "AO": return 0x20;
				default: return 0;
			}
		}

		/// <summary>
		/// A for an analog signal, D for a digital or group one.
		/// </summary>
		private static string Kind(Instance signal)
		{
			return signal["SignalType"].StartsWith("A", StringComparison.OrdinalIgnoreCase) ? "A" : "D";
		}

		private static string FormatValue(Instance signal)
		{
			if (Kind(signal) == "A")
				return signal.Value.ToString("R", CultureInfo.InvariantCulture);
			return ((long)signal.Value).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The width of a signal's DeviceMap, "first-last" or "bit"; none is 0.
		/// </summary>
		private static int Bits(Instance signal)
		{
			int first, last;
			DeviceMap(signal, out first, out last);
			return last - first + 1;
		}

		private static void DeviceMap(Instance signal, out int first, out int last)
		{
			string[] bits = signal["DeviceMap"].Split('-');
			first = 0;
			last = -1;
			if (bits[0].Length == 0)
				return;
			first = int.Parse(bits[0], CultureInfo.InvariantCulture);
			last = int.Parse(bits[bits.Length - 1], CultureInfo.InvariantCulture);
		}

		private string BusName(Instance signal)
		{
			Instance unit = FindInstance("EIO/EIO_UNIT", signal["Unit"]);
			return (unit == null) ? string.Empty : unit["Bus"];
		}

		/// <summary>
		/// 1, good, while the signal's unit is enabled and its bus started; else 2, bad.
		/// </summary>
		private int Quality(Instance signal)
		{
			Instance unit = FindInstance("EIO/EIO_UNIT", signal["Unit"]);
			return (unit != null && State("UNIT", unit) == "u/r") ? 1 : 2;
		}
	}
}

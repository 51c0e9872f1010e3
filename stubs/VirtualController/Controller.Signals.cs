// Stand-in for the robot controller (see README.md): its signals, their searches and the
// enumerations that are sent in chunks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace VirtualController
{
	public partial class Controller
	{
		// The items of a chunk when the client leaves its size to the controller
		private const int ChunkSize = 8;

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

		//
		// Signal helpers
		//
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

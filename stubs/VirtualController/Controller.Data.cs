// Stand-in for the robot controller (see README.md): its data, the configuration instances
// read from the data file, with the runtime state of buses, units and signals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace VirtualController
{
	public partial class Controller
	{
		//
		// Private members
		//
		private Dictionary<string, List<Instance>> _config = new Dictionary<string, List<Instance>>(StringComparer.OrdinalIgnoreCase);
		private List<string[]> _aliases = new List<string[]>();

		/// <summary>
		/// A configuration instance; buses, units and signals also keep their runtime state here.
		/// </summary>
		private class Instance
		{
			public string Name;
			public Dictionary<string, string> Attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// A stopped bus, a disabled unit or a blocked signal
			public bool Blocked;
			// A signal's value
			public double Value;

			public Instance(string name)
			{
				Name = name;
			}

			/// <summary>
			/// An attribute's value; empty where it isn't set.
			/// </summary>
			public string this[string attribute]
			{
				get
				{
					string value;
					return Attrs.TryGetValue(attribute, out value) ? value : string.Empty;
				}
			}
		}

		/// <summary>
		/// The options of a request: "-Key value" pairs after an optional first word.
		/// </summary>
		private class Options
		{
			private Dictionary<string, string> _values = new Dictionary<string, string>();
			public string First = string.Empty;

			public static Options Parse(string text)
			{
				Options options = new Options();
				string[] words = (text ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < words.Length; i++)
				{
					if (IsKey(words[i]))
					{
						bool hasValue = i + 1 < words.Length && !IsKey(words[i + 1]);
						options._values[words[i].Substring(1)] = hasValue ? words[++i] : string.Empty;
					}
					else if (i == 0)
						options.First = words[0];
				}
				return options;
			}

			private static bool IsKey(string word)
			{
				return word.Length > 1 && word[0] == '-' && char.IsLetter(word[1]);
			}

			/// <summary>
			/// An option's value; empty where it isn't given.
			/// </summary>
			public string this[string key]
			{
				get
				{
					string value;
					return _values.TryGetValue(key, out value) ? value : string.Empty;
				}
			}

			public int Int(string key, int missing)
			{
				int value;
				return int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : missing;
			}
		}

		#region Configuration requests
		/// <summary>
		/// Reads an attribute at {C}/CONFIG/{domain}/{type}/{instance}/{attribute}; an attribute
		/// that isn't set reads empty.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int ReadCfg(string path, out string value)
		{
			string result = string.Empty;
			int rc = Call(path, delegate(Controller c, string[] parts, List<Notice> notices)
			{
				Instance instance = c.CfgInstance(path, parts, 5);
				if (instance == null)
					return E_NOT_FOUND;
				result = instance[parts[4]];
				return E_OK;
			});
			value = result;
			return rc;
		}

		/// <summary>
		/// Writes an attribute at {C}/CONFIG/{domain}/{type}/{instance}/{attribute}.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int WriteCfg(string path, string value)
		{
			return Call(path, delegate(Controller c, string[] parts, List<Notice> notices)
			{
				Instance instance = c.CfgInstance(path, parts, 5);
				if (instance == null)
					return E_NOT_FOUND;
				instance.Attrs[parts[4]] = value;
				return E_OK;
			});
		}

		/// <summary>
		/// Creates an instance of the type at {C}/CONFIG/{domain}/{type}, named after the type.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int CreateCfgInstance(string typeUrl, out string instanceUrl)
		{
			string result = string.Empty;
			int rc = Call(typeUrl, delegate(Controller c, string[] parts, List<Notice> notices)
			{
				if (parts.Length != 3 || parts[0] != "CONFIG")
					return Fail(E_NOT_FOUND, "No configuration type at '{0}'", typeUrl);
				string type = parts[1] + "/" + parts[2];
				int n = 1;
				while (c.FindInstance(type, parts[2] + "_" + n) != null)
					n++;
				Instance instance = new Instance(parts[2] + "_" + n);
				c.Instances(type).Add(instance);
				result = typeUrl + "/" + instance.Name;
				return E_OK;
			});
			instanceUrl = result;
			return rc;
		}

		/// <summary>
		/// Deletes the instance at {C}/CONFIG/{domain}/{type}/{instance}.
		/// </summary>
		/// <returns>The return code; negative on failure, with LastError telling why</returns>
		public static int DeleteCfgInstance(string url)
		{
			return Call(url, delegate(Controller c, string[] parts, List<Notice> notices)
			{
				Instance instance = c.CfgInstance(url, parts, 4);
				if (instance == null)
					return E_NOT_FOUND;
				c.Instances(parts[1] + "/" + parts[2]).Remove(instance);
				return E_OK;
			});
		}

		/// <summary>
		/// The instance that a configuration path of the given length names, or null with the
		/// error set.
		/// </summary>
		private Instance CfgInstance(string url, string[] parts, int length)
		{
			Instance instance = null;
			if (parts.Length == length && parts[0] == "CONFIG")
				instance = FindInstance(parts[1] + "/" + parts[2], parts[3]);
			if (instance == null)
				Fail(E_NOT_FOUND, "No configuration instance at '{0}'", url);
			return instance;
		}
		#endregion

		/// <summary>
		/// Reads the data file: configuration instances, initial states and alias entries.
		/// </summary>
		private void Load(string dataFile)
		{
			foreach (string text in File.ReadAllLines(dataFile))
			{
				string line = text.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				switch (words[0])
				{
					case "blk":
						Named(words[1]).Blocked = true;
						break;

					case "value":
						Named(words[1]).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
						break;

					case "alias":
						_aliases.Add(new string[] { words[1], words[2] });
						break;

					default:
						int slash = words[0].LastIndexOf('/');
						Instance instance = new Instance(words[0].Substring(slash + 1));
						foreach (Match m in Regex.Matches(line, "(\\w+)=\"([^\"]*)\""))
							instance.Attrs[m.Groups[1].Value] = m.Groups[2].Value;
						Instances(words[0].Substring(0, slash)).Add(instance);
						break;
				}
			}
		}

		/// <summary>
		/// The EIO instance that a state line names as TYPE/NAME.
		/// </summary>
		private Instance Named(string typeAndName)
		{
			int slash = typeAndName.IndexOf('/');
			Instance instance = FindInstance("EIO/" + typeAndName.Substring(0, slash), typeAndName.Substring(slash + 1));
			if (instance == null)
				throw new InvalidDataException("The data file sets the state of an unknown instance " + typeAndName);
			return instance;
		}

		/// <summary>
		/// The instances of a configuration type, as DOMAIN/TYPE.
		/// </summary>
		private List<Instance> Instances(string type)
		{
			List<Instance> list;
			if (!_config.TryGetValue(type, out list))
			{
				list = new List<Instance>();
				_config.Add(type, list);
			}
			return list;
		}

		private Instance FindInstance(string type, string name)
		{
			foreach (Instance instance in Instances(type))
			{
				if (Same(instance.Name, name))
					return instance;
			}
			return null;
		}

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}

/*
 * Gives callers access to a robot controller's IO system: it lists buses, units and signals, reads
 * and writes signal values, blocks or unblocks signals, buses and units, reads configuration and
 * passes change events to subscribers. Commands go to a command server as option strings, and the
 * replies are split on '/' or fed to a tab- and semicolon-delimited enum parser. Configuration is
 * read and written through a Cfg helper and an object browser. The command, event, browser and Cfg
 * clients, the bus and unit lists and a configuration cache are static and shared under a
 * reference count. Each instance keeps its own adapter handle and its own subscription table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Each constructor adds one to the shared reference count, and Dispose(bool) removes it.
	/// Dispose(bool) also drops this instance's subscriptions and adapter connection. The explicit
	/// IDisposable.Dispose forwards to the base Dispose().
	/// </summary>
	class IOSystem : DclBase, IDisposable
	{
		#region Internal structure and enums
		/// <summary>
		/// The SignalSearchMethod enum defines various inputs one might provide while
		/// searching for IO signals.
		/// </summary>
		[Flags]
		internal enum SignalSearchMethod
		{
			/// <summary>
			/// No search method required.
			/// </summary>
			None		= 0x0000,

			/// <summary>
			/// Search by name.
			/// </summary>
			Name		= 0x0001,

			/// <summary>
			/// Search by type.
			/// </summary>
			Type		= 0x0002,

			/// <summary>
			/// Search by unit.
			/// </summary>
			Unit		= 0x0004,

			/// <summary>
			/// Search by bus.
			/// </summary>
			Bus			= 0x0008,

			/// <summary>
			/// Search by category.
			/// </summary>
			Category	= 0x0010,

			/// <summary>
			/// Search by blocked status.
			/// </summary>
			Blocked		= 0x0020,

			/// <summary>
			/// Search by category, the checking is: 'Category' ||  'Category' ...
			/// </summary>
			CategoryPON	= 0x0040,
		}

		/// <summary>
		/// Struct that hold all different properties related to the IO search 
		/// method.
		/// </summary>
		internal struct SignalSearchProperties
		{
			/// <summary>
			/// Bit set of SignalSearchMethod flags. SearchSignals sends the whole value as an
			/// integer after -Method and adds one option for each set bit. For example, Name|Type
			/// is sent as -Method 3 followed by -Name and -Type.
			/// </summary>
			private SignalSearchMethod _method;

			/// <summary>
			/// Sent as -Invert 1 or 0 for the first property set and as -Invert2 for the second.
			/// </summary>
			private bool _inverted;
			private bool _blocked;
			/// <summary>
			/// Sent as an integer after -Type only when the Type flag is set. The default is
			/// NotDefined (0).
			/// </summary>
			private RobIOSignalType _type;

			/// <summary>
			/// Name, unit, bus and category are appended to the option string exactly as given,
			/// with no quoting or escaping.
			/// </summary>
			private string _name;
			private string _unit;
			private string _bus;
			private string _category;

			/// <summary>
			/// The search method property decides which search criterias are used when
			/// performing serach.
			/// </summary>
			public SignalSearchMethod Method
			{ get { return _method; } set { _method = value; } }

			/// <summary>
			/// Inverts the whole selection.
			/// </summary>
			public bool Inverted
			{ get { return _inverted; } set { _inverted = value; } }

			/// <summary>
			/// Name to be used as the search criteria.
			/// </summary>
			public string Name
			{ get { return _name; } set { _name = value; } }

			/// <summary>
			/// Type to be used as the search criteria.
			/// </summary>
			public RobIOSignalType Type
			{ get { return _type; } set { _type = value; } }

			/// <summary>
			/// Unit to be used as the search criteria.
			/// </summary>
			public string Unit
			{ get { return _unit; } set { _unit = value; } }

			/// <summary>
			/// Bus to be used as the search criteria.
			/// </summary>
			public string Bus
			{ get { return _bus; } set { _bus = value; } }

			/// <summary>
			/// Category to be used as the search criteria.
			/// </summary>
			public string Category
			{ get { return _category; } set { _category = value; } }

			/// <summary>
			/// Blocked status to be used as the search criteria.
			/// </summary>
			public bool Blocked
			{ get { return _blocked; } set { _blocked = value; } }

			/// <summary>
			/// Position taken from the reply header. SearchSignals stores it here and sends it as
			/// -mark on the next recursive request, so each request continues after the last
			/// element obtained. It is 0 for a new search.
			/// </summary>
			private int _mark;
			internal int Mark
			{ get { return _mark; } set { _mark = value; } }
		}

		/// <summary>
		/// State object passed to the enum parser in SearchSignals and cast back in ItemFound.
		/// Signals receives each parsed entry, Extended selects the ten-field item layout with
		/// state, and Safety adds the Safety filter bit to each entry.
		/// </summary>
		private class ItemData: FPBase
		{
			internal IODataInfoCollection Signals;
			internal bool Extended;
			internal bool Safety;

			public ItemData(): base()
			{
			}
		}
		#endregion

		#region Data types

		/// <summary>
		/// One bit per signal kind; All (0x3F) is the OR of all six. ParseSignalType builds these
		/// masks, and SearchSignals sends them as integers, so DI|DO goes out as 3.
		/// </summary>
		[Flags,Serializable]
		internal enum RobIOSignalType{
            NotDefined   = 0x00,
            DI		     = 0x01,
            DO		     = 0x02,
            GI		     = 0x04,
            GO		     = 0x08,
            AI		     = 0x10,
            AO		     = 0x20,
            All		     = 0x3F,
		};

		/// <summary>
		/// WriteSignalExt maps these to the four-letter -Mode codes Valu, InvV, Puls, PTog and
		/// QDel.
		/// </summary>
		enum RobIOSignalWriteMode{
			Value			= 0,
			Invert			= 1,
			Pulse			= 2,
			PulseToggle		= 3,
			QueueDelay		= 4,
		};

        enum SearchBlocked
        {
            // none, no matter if blocked or not
            None = 0x00,
            // blocked
            Yes = 0x01,
            // not blocked
            No = 0x02,
        };

		#endregion

		#region Constants
		/// <summary>
		/// Path of the most-common-signals list in configuration, formatted with the controller
		/// URL. The Common search in GetSignals, SetMostCommonSignal and RemoveAllMostCommonSignals
		/// browse the children of this path.
		/// </summary>
		private const string _commonUrl = "{0}/CONFIG/MMC/IO_MOST_COMMON";

		/// <summary>
		/// _STATE is the property used for the '-S blk'/'-S unblk' writes and for unit, bus and IO
		/// system subscriptions. _STATE_AND_VALUE is used for signal subscriptions and unit bitmap
		/// subscriptions.
		/// </summary>
		private const string _STATE = "State";
		private const string _STATE_AND_VALUE = "StateAndValue";

		private const string _BUSTYPE_DEVICENET		= "DNET";
		private const string _BUSTYPE_ETHERNETIP	= "ENIP";
		private const string _BUSTYPE_PROFINET		= "PNET";

		/// <summary>
		/// Sentinel values sent as -noelts. RetrieveOptimal (-1) lets the server choose the chunk
		/// size. SearchSignals also checks for RetrieveNoElts (-3); with it, only the header count
		/// is used and the item body is not parsed.
		/// </summary>
		private const int RetrieveOptimal	= -1;
		private const int RetrieveAll		= -2;
		private const int RetrieveNoElts	= -3;
		#endregion

		#region Private members
		#region Statics
		/// <summary>
		/// Shared by all instances. The first constructor creates them under the _refCountObj lock,
		/// and Dispose releases them when the count drops to zero.
		/// </summary>
		private static CmdServer _cServer			= null;
		private static ObjectBrowser _oBrowser		= null;
		private static EventServer _eServer			= null;
		private static Cfg.Cfg _cfgHelper		= null;
		#endregion
		/// <summary>
		/// Map for this instance from subscription key to IOEventData. Its SyncRoot guards every
		/// subscribe, unsubscribe and event lookup. The key is the Url for signals and buses, the
		/// unit Url plus '/' plus property for units, and the IOSYSTEM URL for the system
		/// subscription.
		/// </summary>
		private Hashtable _dSubTable				= null;

		/// <summary>
		/// Caches filled on first use by IOBuses and IOUnits and shared by all instances.
		/// RefreshUnits drops both, so the next access browses the controller again.
		/// </summary>
		private static IODataInfoCollection _ioBusCollection = null;
		private static IODataInfoCollection _ioUnitCollection = null;
        /// <summary>
        /// Maps Url to General configuration XML. SaveConfiguration fills it and
        /// GetSavedConfiguration reads it. An entry is never replaced once stored, so cached XML
        /// stays until the last instance disposes.
        /// </summary>
        private static Hashtable _configs = null;
		
		/// <summary>
		/// _refCount counts live instances. _refCountObj is a boxed copy of the initial value, made
		/// once when the type is initialised. It serves only as the lock object and does not follow
		/// the counter.
		/// </summary>
		private static int _refCount				= 0;
		private static object _refCountObj			= _refCount;

		/// <summary>
		/// Signal infos found by name through the Ios_VP_* properties. They are static, so one
		/// successful lookup serves all instances. Dispose(true) on any instance resets them.
		/// </summary>
		private static IODataInfo _ios_VP_MOTOPB	= null;
		private static IODataInfo _ios_VP_MODEKEY	= null;
		private static IODataInfo _ios_VP_ENABLE	= null;

		/// <summary>
		/// Adapter connection handle for this instance; -1 means not connected. SearchBuses,
		/// SearchUnits and the error-text lookups skip the adapter when the handle is negative.
		/// </summary>
		private int _client							= -1;
		#endregion

		#region Construction/Destruction
		/// <summary>
		/// Sets the instance URL and, in a single locked block, takes a share of the shared
		/// clients, creating any that are missing, and opens the adapter connection. The lock stops
		/// two constructors on different threads from both creating the same client.
		/// </summary>
		public IOSystem() : base()
		{
			// Holds the Connect result past the try block so the check after the catch blocks can
			// report a failed connect.
			int rc = 0;
			_client = -1;

			try
			{
				this.Url = String.Format("{0}/IOSYSTEM", DclBase.ControllerUrl);

                // The count is raised before any client is created. A constructor whose connect
                // fails then calls Dispose, which lowers the count again.
                lock (_refCountObj)
				{
					++_refCount;

					if (_oBrowser == null)
						_oBrowser = new ObjectBrowser();

					if (_eServer == null)
						_eServer = EventServer.CreateEventServer();

					if (_cServer == null)
						_cServer = CmdServer.CreateCmdServer();

					if (_cfgHelper == null)
						_cfgHelper = new Cfg.Cfg();

                    if (_configs == null)
                        _configs = new Hashtable(50); //guessing 50 config signals will be used

					// call DCL API
					if ((rc = AdaptIO.Connect(Url, DclBase.ClientID, ref _client)) < RetCode.E_OK)
					{
						// Resetting the handle to -1 means Dispose does not try to disconnect it.
						// rc stays negative so the check after the try reports the failure.
						DclConsole.WriteLine("[Dcl.IOSystem] AdaptIO.Connect failed 0x{0:X}", rc);
						_client = -1;
					}
				}

				// Created outside the shared lock because the table belongs to this instance
				// alone.
				_dSubTable = new Hashtable();
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "IOSystem", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this,"IOSystem", SysEx);
			}

			// This check runs outside the try, so a connect failure is reported with the
			// controller's error text rather than wrapped as a system exception. The failed
			// instance is disposed first, so it keeps no share of the shared clients and lists.
			if (rc < RetCode.E_OK)
			{
				Dispose();
				ExceptionHelp.GenerateException(this, "IOSystem", (ReturnCodeRobAPI)rc, null,
					AdaptIO.GetLastErrorGeneral(rc));
			}
		}
		#endregion

        /// <summary>
        /// Searches the digital outputs once and caches the first one named exactly VP_MODEKEY. If
        /// none matches, the field stays null and every later access repeats the whole search.
        /// </summary>
        public IODataInfo Ios_VP_MODEKEY
        {
            get
            {
                try
                {
                    if (_ios_VP_MODEKEY == null)
                    {
                        // Digital|Output maps to type DO through ParseSignalType, and the default
                        // search path leaves out the Safety and Internal categories, so a signal
                        // in either category is not found here.
                        IODataInfoCollection sigs = this.GetSignals(IOFilterType.Digital | IOFilterType.Output);

                        foreach (IODataInfo info in sigs)
                        {
                            if (info.Name == "VP_MODEKEY")
                            {
                                _ios_VP_MODEKEY = info;
                                break;
                            }
                        }
                    }
                }
                catch (DRAVEVIO.Robotics.GeneralException GenEx)
                {
                    ExceptionHelp.GenerateException(this, "Ios_VP_MODEKEY", GenEx);
                }
                catch (System.Exception SysEx)
                {
                    ExceptionHelp.GenerateException(this, "Ios_VP_MODEKEY", SysEx);
                }

                return _ios_VP_MODEKEY;
            }
        }

        /// <summary>
        /// Same lazy lookup as Ios_VP_MODEKEY, keyed on the exact name VP_ENABLE. A null result
        /// means the signal was not among the digital outputs returned.
        /// </summary>
        public IODataInfo Ios_VP_ENABLE
        {
            get
            {
                try
                {
                    if (_ios_VP_ENABLE == null)
                    {
                        IODataInfoCollection sigs = this.GetSignals(IOFilterType.Digital | IOFilterType.Output);

                        foreach (IODataInfo info in sigs)
                        {
                            if (info.Name == "VP_ENABLE")
                            {
                                _ios_VP_ENABLE = info;
                                break;
                            }
                        }
                    }
                }
                catch (DRAVEVIO.Robotics.GeneralException GenEx)
                {
                    ExceptionHelp.GenerateException(this, "Ios_VP_MODEKEY", GenEx);
                }
                catch (System.Exception SysEx)
                {
                    ExceptionHelp.GenerateException(this, "Ios_VP_MODEKEY", SysEx);
                }

                return _ios_VP_ENABLE;
            }
        }

        /// <summary>
        /// Same lazy lookup for VP_MOTOPB. The motor-on method further down reads and writes this
        /// signal only when the lookup found it.
        /// </summary>
        public IODataInfo Ios_VP_MOTOPB
        {
            get
            {
                try
                {
                    if (_ios_VP_MOTOPB == null)
                    {
                        IODataInfoCollection sigs = this.GetSignals(IOFilterType.Digital | IOFilterType.Output);

                        foreach (IODataInfo info in sigs)
                        {
                            if (info.Name == "VP_MOTOPB")
                            {
                                _ios_VP_MOTOPB = info;
                                break;
                            }
                        }
                    }
                }
                catch (DRAVEVIO.Robotics.GeneralException GenEx)
                {
                    ExceptionHelp.GenerateException(this, "Ios_VP_MOTOPB", GenEx);
                }
                catch (System.Exception SysEx)
                {
                    ExceptionHelp.GenerateException(this,"Ios_VP_MOTOPB", SysEx);
                }

                return _ios_VP_MOTOPB;
            }
        }

		#region Property IOSystem

		/// <summary>
		/// Returns a collection of the buses that exist in the controller
		/// </summary>
		public IODataInfoCollection IOBuses
		{
			get
			{
				try
				{
					if (_ioBusCollection == null)
					{
  						// The children of Url/IOBUSES become the bus list. Each entry is built
  						// from the parent path and the child name. The list is static and is not
  						// rebuilt until RefreshUnits clears it.
  						StringBuilder parent = new StringBuilder(this.Url);
						parent.Append("/IOBUSES");

						String tmp = parent.ToString();
						RobObjectInfo[] ro;
						_oBrowser.GetChildren(tmp, out ro);

						// Sized to the number of children. An empty bus list is cached as an empty
						// collection and not queried again.
						_ioBusCollection = new IODataInfoCollection(ro.Length);

						foreach(RobObjectInfo info in ro)
						{
							_ioBusCollection.Add(new IODataInfo(tmp, info.Name, IODataType.IOBus));
						}
					}
				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "IOBuses", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "IOBuses", SysEx);
				}

				return _ioBusCollection;
			}
		}

		/// <summary>
		/// Clears both cached lists and sets them to null. Because they are static, every instance
		/// sees the refresh. IOUnits rebuilds the bus list on demand, so clearing both together is
		/// enough.
		/// </summary>
		public void RefreshUnits()
		{
			if (_ioUnitCollection != null)
			{
				_ioUnitCollection.Clear();
				_ioUnitCollection = null;
			}

			if (_ioBusCollection != null)
			{
				_ioBusCollection.Clear();
				_ioBusCollection = null;
			}
		}

		/// <summary>
		/// Returns a collection of the All the units in the system
		/// </summary>
		public IODataInfoCollection IOUnits
		{
			// Built once by asking each cached bus for its units through a temporary IOBusData,
			// which is disposed after each bus. A bus that returns null units adds nothing.
			get
			{
				try
				{
					if (_ioUnitCollection == null)
					{
						// The collection is assigned before the buses are walked. If one bus
						// throws, the partly filled list is what stays cached.
						_ioUnitCollection = new IODataInfoCollection();

						IODataInfoCollection busses = this.IOBuses;

						if (busses != null)
						{
							foreach (IODataInfo busInfo in busses)
							{
								using (IOBusData data = new IOBusData(busInfo))
								{
									IODataInfoCollection units = data.IOUnits;

									if (units != null)
									{
										_ioUnitCollection.AddRange(units);
									}
								}
							}
						}
					}
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "IOUnits", SysEx);
				}

				return _ioUnitCollection;
			}
		}
		#endregion

		#region Generic Methods

		#region Protected Methods
		/// <summary>
		/// Subscriptions and the cached signal infos are released only when disposing is true. The
		/// reference count, the shared clients and the adapter handle are released on both paths.
		/// base.Dispose runs in finally, so it is reached even when cleanup throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!IsDisposed)
				{
					try
					{
						if (disposing)
						{
							// get rid of subscriptions
							UnSubscribeAll();

							// These fields are static, so disposing any one instance clears them
							// for all. The next property access runs the search again.
							if (_ios_VP_MOTOPB != null)
							{
								_ios_VP_MOTOPB = null;
							}

							if (_ios_VP_MODEKEY != null)
							{
								_ios_VP_MODEKEY = null;
							}

							if (_ios_VP_ENABLE != null)
							{
								_ios_VP_ENABLE = null;
							}
						}

                        // Teardown takes the same lock as construction, so a constructor cannot
                        // pick up a client that is being disposed.
                        lock (_refCountObj)
						{
							--_refCount;

							// When the last share goes, every shared client, the configuration
							// cache and the bus and unit lists are released. The count is then set
							// to 0, so it never stays negative.
							if (_refCount <= 0)
							{
								if (_oBrowser != null)
								{
									_oBrowser.Dispose();
									_oBrowser = null;
								}

								if (_eServer != null)
								{
									_eServer.Dispose();
									_eServer = null;
								}

								if (_cServer != null)
								{
									_cServer.Dispose();
									_cServer = null;
								}

								if (_cfgHelper != null)
								{
									_cfgHelper.Dispose();
									_cfgHelper = null;
								}

                                if (_configs != null)
                                {
                                    _configs.Clear();
                                    _configs = null;
                                }

								// get rid of IODataInfo(s)
								RefreshUnits();

								_refCount = 0;
							}

							// The adapter handle belongs to this instance and is disconnected on
							// every Dispose, whatever the shared count is.
							if (_client >= 0)
							{
								AdaptIO.Disconnect(_client);
								_client = -1;
							}
						}
					}
					finally
					{
						base.Dispose(disposing);
					}
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.HandleException(this, "IOSystem", SysEx);
			}
		}
		#endregion

		#region GetAliasIO
		/// <summary>
		/// Parses one chunk of alias IO data.
		/// </summary>
		/// <param name="data"> result string </param>
		/// <param name="list"> collection the found elts. are added to </param>
		/// <param name="all"> all elts. obtained </param>
		/// <param name="mark"> elt. last obtained </param>
		private void ParseAliasIO(string data, List<AliasIOInfo> list, ref bool all, ref int mark)
		{
			// The header must be '-noelts,all,mark,cc' followed by four comma-separated integers.
			// For example, '-noelts,all,mark,cc 3,0,40,0' gives 3 items, not all, and mark 40.
			// Only the text before the first tab is matched.
			const string pattern = "-noelts,all,mark,cc\\s*(?<noelts>\\d+)\\s*,\\s*(?<all>\\d+)\\s*,\\s*(?<mark>\\d+)\\s*,\\s*(?<cc>\\d+)";
			// A reply with no tab makes IndexOf return -1, and Substring then throws. ParseAliasIO
			// has no catch of its own, so the exception reaches the catch blocks in
			// GetAliasIOData.
			int found = data.IndexOf('\t');
			string header = data.Substring(0, found);
			Match mc = Regex.Match(header, pattern);
			int noelts = Int32.Parse(mc.Groups["noelts"].Value);
			// Only the exact text '1' sets all, which ends the fetch loop in GetAliasIOData.
			all = mc.Groups["all"].Value == "1";
			// Written back to the caller, which sends it as -mark on the next request.
			mark = Int32.Parse(mc.Groups["mark"].Value);

			// The body starts right after the cc digits, so the parser sees the separating tab
			// first.
			data = data.Substring(mc.Groups["cc"].Index + mc.Groups["cc"].Length);

			// Assume 3 parameters
			CmdServerEnumParser parser = new CmdServerEnumParser(3, ';', '\t');
			// The parser calls AliasIOFound once per item of three semicolon-separated fields,
			// passing the list given to Parse as the state.
			parser.ItemFound +=
				new ItemCallback(this.AliasIOFound);

			int noItems;
			parser.Parse(data, list, out noItems);

			// A mismatch between the header count and the parsed count is only traced. The parsed
			// items stay in the list.
			if (noelts !=  noItems)
				NetTrace.Write(string.Format(@"[Dcl.IOSystem] ParseAliasIO: Mismatch in number of elements - Expected: {0}, Found: {1}{2}", noelts, noItems, '\n'));
			if (noItems > 0)
				noelts = noItems;
		}

		/// <summary>
		/// GetAliasIOData
		/// </summary>
		/// <param name="list"></param>
		private void GetAliasIOData(List<AliasIOInfo> list)
		{
			try
			{
				// rc starts at E_OK and mark at 0, so the first request asks for alias IO from the
				// start.
				int rc = RetCode.E_OK;
				bool all = false;
				int mark = 0;

				// The loop fetches chunks until the server sets all=1, a call fails or the reply
				// is empty.
				while (rc >= RetCode.E_OK && !all)
				{
					string format = "-mark {0} -noelts {1}";
					// The first request is '-mark 0 -noelts -1'; each later one carries the mark
					// from the previous header.
					string opts = string.Format(format, mark, RetrieveOptimal);
					string data;
					rc = _cServer.Get(DclBase.ControllerUrl + "/RAPID", "AliasIO", opts, out data);

					if (rc >= RetCode.E_OK)
					{
						if (data.Length > 0)
							ParseAliasIO(data, list, ref all, ref mark);
						else
							all = true;
					}
					else
					{
						// A failing call is traced, and the rc test then ends the loop. Items
						// collected in earlier chunks stay in the list.
						NetTrace.Write(string.Format(@"[Dcl.IOSystem] GetAliasIOData result: 0x{0:x} [{1}]{2}", rc, Environment.TickCount, '\n'));
					}
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetAliasIOData", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetAliasIOData", SysEx);
			}
		}

		/// <summary>
		/// GetAliasIO
		/// </summary>
		/// <returns></returns>
		internal List<AliasIOInfo> GetAliasIO()
		{
			// Starts with capacity 10; GetAliasIOData appends each chunk's items to this list.
			List<AliasIOInfo> list = new List<AliasIOInfo>(10);

			try
			{
				this.GetAliasIOData(list);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetAliasIO", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetAliasIO", SysEx);
			}

			return list;
		}
		#endregion

		#region Private XML Methods
		/// <summary>
		/// Reads the string as an element fragment rather than a whole document, so several
		/// top-level elements are accepted. Whitespace nodes are skipped, and XmlResolver is null
		/// so no external resource is fetched while reading.
		/// </summary>
		private XmlTextReader CreateReader(string xmlFragment)
		{
			XmlTextReader reader = null;
			try
			{
				XmlParserContext parserContext = new XmlParserContext(null, null, null, 
					XmlSpace.None);
				reader = new XmlTextReader(xmlFragment, XmlNodeType.Element, parserContext);
				if (reader != null)
				{
					reader.WhitespaceHandling = WhitespaceHandling.None;
					reader.XmlResolver = null;
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "CreateReader", SysEx);
			}
			return reader;
		}

		private void CloseReader(XmlTextReader reader)
		{
			if (reader != null)
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Integer wrapper over the element-name reader. result keeps its incoming value when the
		/// element is absent or empty; otherwise the text is parsed with invariant culture, so '12'
		/// gives 12. Non-numeric text throws FormatException.
		/// </summary>
		private bool ReadNamedValueRunTime(string xml, string name, ref int result)
		{
			string retStr = string.Empty;
			bool isOk = false;
			if ((isOk = ReadNamedValueRunTime(xml, name, out retStr)) && retStr.Length > 0)
			{
				result = int.Parse(retStr, System.Globalization.NumberFormatInfo.InvariantInfo);				
			}
			return isOk;
		}
		
		/// <summary>
		/// Boolean wrapper over the attribute-based reader. bool.Parse accepts True or False in any
		/// letter case, so text such as '1' throws FormatException.
		/// </summary>
		private bool ReadNamedValue(string xml, string name, ref bool result)
		{
			string retStr = string.Empty;
			bool isOk = false;
			if ((isOk = ReadNamedValue(xml, name, out retStr)) && retStr.Length > 0)
			{
				result = bool.Parse(retStr);
			}
			return isOk;
		}

		/// <summary>
		/// Boolean wrapper over the element-name reader, used for runtime values such as
		/// WriteAccessLocalAuto.
		/// </summary>
		private bool ReadNamedValueRunTime(string xml, string name, ref bool result)
		{
			string retStr = string.Empty;
			bool isOk = false;
			if ((isOk = ReadNamedValueRunTime(xml, name, out retStr)) && retStr.Length > 0)
			{
				result = bool.Parse(retStr);
			}
			return isOk;
		}

		/// <summary>
		/// Returns the inner XML, including any markup, of the first Parameter element whose Name
		/// attribute equals name. When nothing matches, it returns false and result stays empty.
		/// </summary>
		private bool ReadConfigurationXML(string xml, string name, out string result)
		{
			XmlTextReader reader = CreateReader(xml);
			bool isOk = false;
			result = string.Empty;
			try
			{
				// The loop stops at the first match or at the end of the input.
				while(!isOk && reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element &&
						reader.Name == "Parameter" &&
						reader.HasAttributes)
					{
						string attNameVal = reader.GetAttribute("Name");
						if (!string.IsNullOrEmpty(attNameVal) &&
							(attNameVal == name))
						{
							isOk = true;
							result = reader.ReadInnerXml();
							break;
						}
					}
				}	
				if (!isOk)
				{
					NetTrace.Write("[Dcl.IOSystem] ReadNamedValue element '{0}' not found in '{1}'\n", name, xml);
				}
			}
			catch(System.Exception SysEx)
			{
				// Exceptions are traced and not rethrown, so malformed XML gives false along with
				// whatever result held at that point.
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "ReadNamedValue", SysEx);
			}
			finally
			{
				CloseReader(reader);
			}

			return isOk;
		}

		/// <summary>
		/// Matches any element whose Name attribute equals name and takes the text node directly
		/// after its start tag. If that element is empty or starts with a child element, the search
		/// moves on to later elements.
		/// </summary>
		private bool ReadNamedValue(string xml, string name, out string result)
		{
			XmlTextReader reader = CreateReader(xml);
			bool isOk = false;
			result = string.Empty;
			try
			{
				while(!isOk && reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element && reader.GetAttribute("Name") == name)
					{
						// Moves to the element's first child; reaching the end of the input stops
						// the search.
						if(!reader.Read()) break;
						if(reader.NodeType == XmlNodeType.Text && reader.HasValue)
						{
							isOk = true;
							result = reader.Value;
							break;
						}
					}
				}	
				if (!isOk)
				{
					NetTrace.Write("[Dcl.IOSystem] ReadNamedValue element '{0}' not found in '{1}'\n", name, xml);
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "ReadNamedValue", SysEx);
			}
			finally
			{
				CloseReader(reader);
			}
			return isOk;
		}

		/// <summary>
		/// Matches by element tag name rather than by attribute and returns the text through
		/// ReadString. An empty element still counts as found, with an empty result.
		/// </summary>
		private bool ReadNamedValueRunTime(string xml, string name, out string result)
		{
			XmlTextReader reader = CreateReader(xml);
			bool isOk = false;
			result = string.Empty;
			try
			{
				while(!isOk && reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element && reader.Name == name)
					{
						isOk = true;
						result = reader.ReadString();
						break;
					}
				}	
				if (!isOk)
				{
					NetTrace.Write("[Dcl.IOSystem] ReadNamedValueRunTime element '{0}' not found in '{1}'\n", name, xml);
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "ReadNamedValue", SysEx);
			}
			finally
			{
				CloseReader(reader);
			}
			return isOk;
		}
		#endregion

		#region Private Helper
		/// <summary>
		/// Only 'blk' and 'unblk' are accepted; they are sent as '-S blk' or '-S unblk' on the
		/// State property. Any other text raises ArgumentException before the command server is
		/// called.
		/// </summary>
		private void SetLogicalState(IODataInfo info, string state)
		{
			try
			{
				if (state != "blk" && state != "unblk")
					throw new ArgumentException(String.Format(" {0} is not a valid state! ", state));

				_cServer.Set(info.Url, _STATE, "-S " + state);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SetLogicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SetLogicalState", SysEx);
			}
		}

		/// <summary>
		/// Reads the Prop reply, drops its first seven characters and splits the rest on '/'. The
		/// second field is the physical state. For a reply shaped like '-Value u/r', removing
		/// '-Value ' leaves ['u','r'], so pVal is 'r'.
		/// </summary>
		private void GetPhysicalState(IODataInfo info, out string pVal)
		{
			pVal = string.Empty;
			try
			{
				if (info.Type != IODataType.IOUnit && info.Type != IODataType.IOBus)
					throw new ArgumentException(" Physical state can not be retrieved for IODataType " + info.Type.ToString());

				string retStr = string.Empty;

				_cServer.Get(info.Url, "Prop", "", out retStr);

				// A reply shorter than seven characters makes Remove throw; the System.Exception
				// catch handles it.
				string[] temp = retStr.Remove(0,7).Split("/".ToCharArray());
				
				// With only one field, pVal stays empty, and the public state getters turn that
				// into Unknown.
				if (temp.Length > 1)
					pVal = temp[1];
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetPhysicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetPhysicalState", SysEx);
			}
		}

		/// <summary>
		/// Parses the same way as GetPhysicalState. For buses and units the logical state is the
		/// first field; for a signal the second field is taken.
		/// </summary>
		private void GetLogicalState(IODataInfo info, out string lVal)
		{
			lVal = string.Empty;
			try
			{
				if (info.Type != IODataType.IOBus && info.Type != IODataType.IOSignal && info.Type != IODataType.IOUnit)
					throw new ArgumentException(" Logical state can not be retrieved for IODataType " + info.Type.ToString());

				string retStr = string.Empty;
				_cServer.Get(info.Url, "Prop", "", out retStr);

				string[] temp = retStr.Remove(0,7).Split("/".ToCharArray());
				if(temp.Length > 0)
				{
					if (info.Type == IODataType.IOSignal)
						lVal = temp[1];
					else
						lVal = temp[0];
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetLogicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetLogicalState", SysEx);
			}
		}

		/// <summary>
		/// Reads SignalBits from the signal's runtime configuration. If the element is absent or
		/// empty, the result stays 0.
		/// </summary>
		public int GetSignalBits(IODataInfo signalInfo)
		{
			if (signalInfo.Type != IODataType.IOSignal)
				throw new ArgumentException(" signalInfo is not of type IODataType.IOSignal. ");

			int nBits = 0;
			try
			{
				string nBitsStr = this.GetConfiguration(signalInfo, IOConfigurationType.Runtime);

				ReadNamedValueRunTime(nBitsStr, "SignalBits", ref nBits);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalBits", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalBits", SysEx);
			}

			return nBits;
		}

		/// <summary>
		/// Caches only non-empty General configuration XML, keyed by Url. A Url already present
		/// keeps its first value. The returned string is always empty.
		/// </summary>
		private string SaveConfiguration(IODataInfo info, IOConfigurationType type, string data)
        {
            string retStr = string.Empty;

            if (type == IOConfigurationType.General && data != null && data.Length > 0)
            {
                if (_configs != null)
                {
                    if (!_configs.Contains(info.Url))
                    {
                        _configs.Add(info.Url, data);
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Returns empty for Runtime requests, for a Url not yet cached and after the cache has
        /// been released. GetConfiguration treats an empty result as a cache miss.
        /// </summary>
        private string GetSavedConfiguration(IODataInfo info, IOConfigurationType type)
        {
            string retStr = string.Empty;
            //only supported for General, for now
            if (type == IOConfigurationType.General)
            {
                if (_configs != null)
                {
                    if (_configs.Contains(info.Url))
                    {
                        retStr = (string)_configs[info.Url];
                    }
                }
            }

            return retStr;
        }

		/// <summary>
		/// Returns the cached General XML when there is one. Otherwise it asks the command server
		/// for ConfigXML with -ConfType 2 for General or -ConfType 1 for any other type. A
		/// successful General reply is then cached, while Runtime configuration is fetched on every
		/// call.
		/// </summary>
		public string GetConfiguration(IODataInfo info, IOConfigurationType type)
		{
			if (info.Type != IODataType.IOSignal &&
				info.Type != IODataType.IOBus &&
				info.Type != IODataType.IOUnit)
				throw new ArgumentException(string.Format("Can not get configuration for type {0}! ", info.Type.ToString()));

			int rc = RetCode.E_OK;

			string retStr = this.GetSavedConfiguration(info, type);

			try
			{
				// An empty cached string counts as a miss, which is why SaveConfiguration never
				// stores an empty reply.
				if (retStr.Length == 0)
				{
					string typeStr = "-ConfType 1";
					if (type == IOConfigurationType.General)
						typeStr = "-ConfType 2";

					rc = _cServer.Get(info.Url, "ConfigXML", typeStr, out retStr);
				}
                else
                    return retStr;
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetConfiguration", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetConfiguration", SysEx);
			}

			// if error
			if (rc < RetCode.E_OK)
			{
				// The adapter's error text is looked up only when this instance has a connection
				// handle. Without one, the exception carries an empty message.
				ReturnCodeRobAPI[] retCodes = new ReturnCodeRobAPI[]{ unchecked((ReturnCodeRobAPI)(-1073445866)) };
				string errorMessage = string.Empty;
				if (_client >= 0)
					errorMessage = AdaptIO.GetLastError(_client, rc);

				// Report what we know
				ExceptionHelp.GenerateException(this, "GetConfiguration", (ReturnCodeRobAPI)rc, retCodes, errorMessage);
			}

			else
				SaveConfiguration(info, type, retStr);

			return retStr;
		}

		/// <summary>
		/// Turns IOFilterType bits into a RobIOSignalType mask. None gives All (0x3F). Digital with
		/// Analog, Input with Output, Digital with Group and Group with Analog give NotDefined.
		/// Digital|Output gives DO (0x02), Output alone gives DO|GO|AO (0x2A), and Digital alone
		/// gives DI|DO (0x03).
		/// </summary>
		private RobIOSignalType ParseSignalType(IOFilterType type)
		{
			RobIOSignalType robIOType = RobIOSignalType.NotDefined;

			try
			{
				if (type == IOFilterType.None)
					return RobIOSignalType.All;

				if (((type & IOFilterType.Digital) > IOFilterType.None) && ((type & IOFilterType.Analog) > IOFilterType.None))
					return RobIOSignalType.NotDefined;

				if (((type & IOFilterType.Input) > IOFilterType.None) && ((type & IOFilterType.Output) > IOFilterType.None))
					return RobIOSignalType.NotDefined;

				if (((type & IOFilterType.Digital) > IOFilterType.None) && ((type & IOFilterType.Group) > IOFilterType.None))
					return RobIOSignalType.NotDefined;

				if (((type & IOFilterType.Group) > IOFilterType.None) && ((type & IOFilterType.Analog) > IOFilterType.None))
					return RobIOSignalType.NotDefined;

				// Output: each type bit adds its output kind. With no type bit, all three output
				// kinds are used.
				if ((type & IOFilterType.Output) > IOFilterType.None)
				{
					if ((type & IOFilterType.Digital) > IOFilterType.None)
						robIOType |= RobIOSignalType.DO;

					if ((type & IOFilterType.Analog) > IOFilterType.None)
						robIOType |= RobIOSignalType.AO;

					if ((type & IOFilterType.Group) > IOFilterType.None)
						robIOType |= RobIOSignalType.GO;


					// Means output but nothing of types set (digital, group or analog) 
					// set to all output types.
					if (robIOType == RobIOSignalType.NotDefined)
						robIOType = RobIOSignalType.DO | RobIOSignalType.GO | RobIOSignalType.AO;
				}

				// Input: the early returns above guarantee that Output is not also set, so
				// robIOType is still NotDefined here unless a type bit adds to it.
				if ((type & IOFilterType.Input) > IOFilterType.None)
				{
					if ((type & IOFilterType.Digital) > IOFilterType.None)
						robIOType |= RobIOSignalType.DI;

					if ((type & IOFilterType.Analog) > IOFilterType.None)
						robIOType |= RobIOSignalType.AI;

					if ((type & IOFilterType.Group) > IOFilterType.None)
						robIOType |= RobIOSignalType.GI;
					
					// Means input but nothing of types set (digital, group or analog) 
					// set to all input types.
					if (robIOType == RobIOSignalType.NotDefined)
						robIOType = RobIOSignalType.DI | RobIOSignalType.GI | RobIOSignalType.AI;
				}

				// Neither input nor output set.
				if (robIOType == RobIOSignalType.NotDefined)
				{
					// With no direction bit, each type bit adds both directions. For example,
					// Analog|Group gives NotDefined through the early return, while Group alone
					// gives GI|GO (0x0C).
					if ((type & IOFilterType.Digital) > IOFilterType.None)
						robIOType |= RobIOSignalType.DI | RobIOSignalType.DO;

					if ((type & IOFilterType.Analog) > IOFilterType.None)
						robIOType |= RobIOSignalType.AI | RobIOSignalType.AO;

					if ((type & IOFilterType.Group) > IOFilterType.None)
						robIOType |= RobIOSignalType.GI | RobIOSignalType.GO;
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ParseSignalType", SysEx);
			}

			// A filter with none of the type or direction bits, such as one holding only the
			// Safety bit, passes through every block and returns NotDefined.
			return robIOType;
		}

		/// <summary>
		/// Maps a two-letter type code from the alias IO reply to filter flags. Null and empty
		/// codes fall back to Digital|Output, and so do unknown codes, which are also traced.
		/// </summary>
		private IOFilterType GetType(string type)
		{
			IOFilterType filterType = IOFilterType.Digital | IOFilterType.Output;

			if (type != null && type.Length > 0)
			{
				switch (type)
				{
						// input digital
					case "DI":
						filterType = IOFilterType.Digital | IOFilterType.Input;
						break;

						// output digital
					case "DO":
						filterType = IOFilterType.Digital | IOFilterType.Output;
						break;

						// input analog
					case "AI":
						filterType = IOFilterType.Analog | IOFilterType.Input;
						break;

						// output analog
					case "AO":
						filterType = IOFilterType.Analog | IOFilterType.Output;
						break;

						// input group
					case "GI":
						filterType = IOFilterType.Group | IOFilterType.Input;
						break;

						// output group
					case "GO":
						filterType = IOFilterType.Group | IOFilterType.Output;
						break;

					default:
						NetTrace.Write(string.Format("[Dcl.IOSystem] Unexpected type: '{0}'{1}", type, '\n'));
						break;
				}
			}

			return filterType;
		}

		/// <summary>
		/// Callback of item found in the string delivered from AliasIO
		/// </summary>
		private void AliasIOFound(Object state, params Object[] properties)
		{
			// Parser callback for one alias item. The fields are name, unit and type, and the item
			// is added only when state is the List that was passed to Parse. Any other field count
			// is traced and the item is skipped.
			try
			{
				if (properties != null && properties.Length == 3)
				{
					//name;unit;type
					IOFilterType type = this.GetType(properties[2].ToString());

					// create AliasIO information object
					AliasIOInfo aliasIOInfo = new AliasIOInfo(
						string.Format("{0}/IOSIGNALS", this.Url), 
						properties[0].ToString(), properties[1].ToString(), type, string.Empty);

					if (state is List<AliasIOInfo>)
					{
						List<AliasIOInfo> collection = (List<AliasIOInfo>)state;
						collection.Add(aliasIOInfo);
					}
				}
				else
				{
					NetTrace.Write(string.Format("[Dcl.IOSystem] AliasIOFound - unexpected data{0}", '\n'));
				}
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "AliasIOFound", SysEx);
			}
		}

		/// <summary>
		/// Builds one signal entry from the parser fields: field 0 is the name and field 1 the type
		/// code. In extended mode the entry is wrapped in IOSignalInfo with a state made from field
		/// 2 (blocked when 'b' in any letter case), field 3 (quality as an integer) and field 6
		/// (value as an invariant float).
		/// </summary>
		private void ItemFound(Object state, params Object[] properties)
		{
			try
			{
				// the signal type is the second field
				string signalType = properties[1].ToString();

				// generate IODataInfo object from properties
				IODataInfo sigInfo = new IODataInfo(
					string.Format("{0}/IOSIGNALS", this.Url), 
					properties[0].ToString(), IODataType.IOSignal,
					IOSignalData.GetSignalType(signalType));

				ItemData data = (ItemData)state;
				IODataInfo item = sigInfo;

				// The Safety bit is set on the plain IODataInfo before the extended wrapper is
				// built from it.
				if (data.Safety)
					sigInfo._filterType = sigInfo.FilterType | IOFilterType.Safety;

				// extended from return values
				if (data.Extended)
				{
					IOSignalInfo sigInfoEx = new IOSignalInfo(sigInfo);
					item = sigInfoEx;

					string blockedState = properties[2].ToString();
							
					string quality = properties[3].ToString();

					bool blocked = string.Compare(blockedState, "b", true) == 0;

					IOData.Quality qua = (IOData.Quality)int.Parse(quality);

					sigInfoEx.State = new IOSignalState(float.Parse(properties[6].ToString(), NumberFormatInfo.InvariantInfo), blocked, qua);
				}

				// add to collection
				data.Signals.Add(item);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ItemFound", SysEx);
			}
		}

		/// <summary>
		/// Sends one SignalSearch request built from two property sets, parses the reply header and
		/// items, and adds the number found to count. It then calls itself with the new mark until
		/// the header reports that all items were returned. The second set's options carry a '2'
		/// suffix, and callers use it as an extra filter, often inverted.
		/// </summary>
		private void SearchSignals(SignalSearchProperties prop,
			SignalSearchProperties prop2, int requestedNo, ref int count, IODataInfoCollection signals,
			bool extended)
		{
			try
			{
				StringBuilder opts = new StringBuilder();

				// merge/marks handling
				opts.Append("-mark ");
				// prop is a copy of a struct, so the mark stored from the reply below affects only
				// this call and the recursive calls it makes, not the caller's value.
				opts.Append(prop.Mark.ToString());

				// leave it to server to decide
				opts.Append(" -noelts ");
				opts.Append(requestedNo.ToString());

				// we are not handling CC state at the moment,
				// server enum style
				opts.Append(" -cc 0 \t");

				// search #1 options
				int temp = (int)prop.Method;
				// Example for a Name|Type search at mark 0: '-mark 0 -noelts -1 -cc 0 \t-Method 3
				// -Invert 0 -Ex 0 -Name DO1 -Type 2', followed by the -Method2 block.
				opts.Append("-Method ");
				opts.Append(temp.ToString());

				temp = (prop.Inverted ? 1 : 0);
				opts.Append(" -Invert ");
				opts.Append(temp.ToString());

				temp = (extended ? 1 : 0);
				// -Ex asks for the extended item layout; the same value is sent again as -Ex2.
				opts.Append(" -Ex ");
				opts.Append(temp.ToString());

				if ((prop.Method & SignalSearchMethod.Name) > SignalSearchMethod.None)
				{
					opts.Append(" -Name ");
					opts.Append(prop.Name);
				}

				if ((prop.Method & SignalSearchMethod.Type) > SignalSearchMethod.None)
				{
					opts.Append(" -Type ");
					opts.Append(((int)prop.Type).ToString());
				}

				if ((prop.Method & SignalSearchMethod.Unit) > SignalSearchMethod.None)
				{
					opts.Append(" -Unit ");
					opts.Append(prop.Unit);
				}

				if ((prop.Method & SignalSearchMethod.Bus) > SignalSearchMethod.None)
				{
					opts.Append(" -Bus ");
					opts.Append(prop.Bus);
				}

				// Both Category and CategoryPON send -Category; only the Method integer tells them
				// apart.
				if ((prop.Method & (SignalSearchMethod.Category | SignalSearchMethod.CategoryPON)) > SignalSearchMethod.None)
				{
					opts.Append(" -Category ");
					opts.Append(prop.Category);
				}

				if ((prop.Method & SignalSearchMethod.Blocked) > SignalSearchMethod.None)
				{
					temp = prop.Blocked ? 1 : 0;
					opts.Append(" -Blocked ");
					opts.Append(temp);
				}

				// search #2 options
				temp = (int)prop2.Method;
				opts.Append(" -Method2 ");
				opts.Append(temp.ToString());

				temp = (prop2.Inverted ? 1 : 0);
				opts.Append(" -Invert2 ");
				opts.Append(temp.ToString());

				temp = (extended ? 1 : 0);
				opts.Append(" -Ex2 ");
				opts.Append(temp.ToString());

				if ((prop2.Method & SignalSearchMethod.Name) > SignalSearchMethod.None)
				{
					opts.Append(" -Name2 ");
					opts.Append(prop2.Name);
				}

				if ((prop2.Method & SignalSearchMethod.Type) > SignalSearchMethod.None)
				{
					opts.Append(" -Type2 ");
					opts.Append(((int)prop2.Type).ToString());
				}

				if ((prop2.Method & SignalSearchMethod.Unit) > SignalSearchMethod.None)
				{
					opts.Append(" -Unit2 ");
					opts.Append(prop2.Unit);
				}

				if ((prop2.Method & SignalSearchMethod.Bus) > SignalSearchMethod.None)
				{
					opts.Append(" -Bus2 ");
					opts.Append(prop2.Bus);
				}

				if ((prop2.Method & (SignalSearchMethod.Category | SignalSearchMethod.CategoryPON)) > SignalSearchMethod.None)
				{
					opts.Append(" -Category2 ");
					opts.Append(prop2.Category);
				}

				if ((prop2.Method & SignalSearchMethod.Blocked) > SignalSearchMethod.None)
				{
					temp = prop2.Blocked ? 1 : 0;
					opts.Append(" -Blocked2 ");
					opts.Append(temp);
				}

				
				string buffer;
				// rc is used only in the trace below. Which branch runs depends on whether the
				// reply has any text.
				int rc = _cServer.Get(this.Url, "SignalSearch", opts.ToString(), out buffer);
				// An empty reply ends the search, leaving signals and count as they were.
				if (buffer.Length > 0)
				{
					//parse back
					string pattern = "-noelts,all,mark,cc\\s*(?<noelts>\\d+)\\s*,\\s*(?<all>\\d+)\\s*,\\s*(?<mark>\\d+)\\s*,\\s*(?<cc>\\d+)";

					// take header section
					int found = buffer.IndexOf('\t');
					// A header with no tab makes IndexOf return -1 and Substring throw, which goes
					// to the System.Exception catch.
					string header = buffer.Substring(0, found);
					Match mc = Regex.Match(header, pattern);
					int matchedNo = Int32.Parse(mc.Groups["noelts"].Value);
					bool allMatched = mc.Groups["all"].Value == "1";
					// Stores the server's mark for the recursive request below.
					prop.Mark = Int32.Parse(mc.Groups["mark"].Value);
					
					// body region
					buffer = buffer.Substring(mc.Groups["cc"].Index + mc.Groups["cc"].Length);

					// section: data plus header no. colon delimited 
					int noOfProps = extended ? 10 : 6;
					// Items have 10 fields in extended mode and 6 otherwise. ItemFound reads
					// fields 0 and 1, and in extended mode also fields 2, 3 and 6.
					CmdServerEnumParser parser2 = new CmdServerEnumParser(noOfProps, ';', '\t');
					// Assigned rather than added, so ItemFound is the only callback on this
					// parser.
					parser2.ItemFound = new ItemCallback(this.ItemFound);

					ItemData data = new ItemData();
					// Only the exact category 'Safety' in the first set marks results as safety
					// signals; the System path in GetSignals sets that value.
					data.Safety = (prop.Category == "Safety");

					// When the header count is positive, the capacity grows by that count before
					// parsing. signals is null for count-only searches and is left alone.
					if (signals != null && signals.Capacity < (signals.Capacity + matchedNo))
						signals.Capacity = signals.Capacity + matchedNo;

					data.Signals = signals;
					data.Extended = extended;

					// Call command server - if we actually need to get the data
					if (requestedNo != RetrieveNoElts)
					{
						int noOfItems;
						// A positive parsed count replaces the header count. If parsing yields
						// nothing, the header count is kept.
						parser2.Parse(buffer, data, out noOfItems);

						if (matchedNo != noOfItems)
							NetTrace.Write(string.Format(@"[Dcl.IOSystem] SearchSignals: Mismatch in number of elements - Expected: {0}, Found: {1}{2}", matchedNo, noOfItems, '\n'));

						if (noOfItems > 0)
							matchedNo = noOfItems;
					}
					// For example, a header of 25 items with all=0 adds 25 to count and recurses
					// with the new mark. A later header with all=1 ends the recursion.
					if (matchedNo > 0)
						count += matchedNo;

					// keep tracing
					if (allMatched == false)
						this.SearchSignals(prop, prop2, requestedNo, ref count, signals, extended);
				}
				else
				{
					DclConsole.WriteLine("[Dcl.IOSystem] Error: calling GET SignalSearch '{0}' failed. ({1:X})", opts.ToString(), rc);
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				// One HResult value is passed to ReThrowException; every other controller
				// exception goes to GenerateException.
				if (GenEx.HResult == -1073414146)
					ExceptionHelp.ReThrowException(this, "SearchSignals", GenEx);
				else
					ExceptionHelp.GenerateException(this, "SearchSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SearchSignals", SysEx);
			}
		}

		/// <summary>
		/// Picks one of three paths from the filter. Common reads the most-common list from
		/// configuration and returns early. System searches the Safety category. Any other filter
		/// searches by signal type with an inverted category filter: Safety and Internal are left
		/// out, or only Internal when a unit is given.
		/// </summary>
		private IODataInfoCollection GetSignals(IODataInfo unitInfo, IOFilterType filter,
			SignalSearchProperties searchProp, bool extended)
		{
			IODataInfoCollection signals = new IODataInfoCollection();

			int count;
			SignalSearchProperties prop;
			prop = new SignalSearchProperties();

			try
			{
				// Common is checked first, so it wins when System is also set.
				if ((filter & IOFilterType.Common) > IOFilterType.None)
				{
					string name = searchProp.Name;
					string category = searchProp.Category;
					// A name filters by case-insensitive prefix. A category filters by membership
					// in the result of a separate category search.
					bool isfilter = ((name != string.Empty && name != null)||
						(category != string.Empty && category != null));

					string sQueryAll = string.Format(_commonUrl, DclBase.ControllerUrl);
					RobObjectInfo[] roCommonInstances;
					_oBrowser.GetChildren(sQueryAll, out roCommonInstances);

					// Path templates that still contain '{0}' for the instance name, filled once
					// per child instance below.
					string sQueryName = string.Format("{0}/{1}/{2}", sQueryAll, @"{0}", "signal_name");
					string sQueryType = string.Format("{0}/{1}/{2}", sQueryAll, @"{0}", "signal_type");

					// Store to avoid duplicates.
					Hashtable storedItems = new Hashtable();

					IODataInfoCollection searchResult = null;
					if (((category != string.Empty && category != null)))
					{
						// Run once with filter None, so it takes the default path and cannot
						// return Safety or Internal signals. Its names then serve as an
						// allow-list.
						searchResult = this.GetSignals(IOFilterType.None, string.Empty, category, extended);
					}

					foreach (RobObjectInfo roCommon in roCommonInstances)
					{
						string signalName, signalType;
						
						_cfgHelper.ReadData(String.Format(sQueryName, roCommon.Name), out signalName);
						_cfgHelper.ReadData(String.Format(sQueryType, roCommon.Name), out signalType);

						// When a name has already been seen, its configuration instance is
						// deleted. Reading the common list therefore also removes duplicate
						// entries from the controller's configuration.
						if (storedItems.ContainsKey(signalName))
							// Delete duplicates.
							_cfgHelper.DeleteInstance(roCommon.Url);
						else
						{
							bool isAdmitted = true;
							if (isfilter)
							{
								if ((name != string.Empty && name != null))
								{
									isAdmitted = signalName.ToLower().StartsWith(name.ToLower());
								}

								if ((searchResult != null))
								{
									// An empty category result admits every name, because the
									// allow-list check runs only when that result has entries.
									if (isAdmitted && searchResult.Count > 0)
									{
										isAdmitted = false;
										foreach (IODataInfo info in searchResult)
										{
											if (info.Name == signalName)
											{
												isAdmitted = true;
												break;
											}
										}
									}
								}
							}

							if (isAdmitted)
							{
								// Only admitted names are recorded. A name that was filtered out
								// is not treated as a duplicate if it appears again.
								storedItems.Add(signalName, null);

								// The type text stored in configuration is turned into filter
								// flags by IOSignalData.GetSignalType.
								IODataInfo signalInfo = new IODataInfo(String.Format("{0}/IOSIGNALS", this.Url), signalName, IODataType.IOSignal, IOSignalData.GetSignalType(signalType));

								signals.Add(signalInfo);
							}
						}
					}

					return signals;
				}
				else if ((filter & IOFilterType.System) > IOFilterType.None)
				{
					// Overwrites any Method bits the caller set, including Blocked and
					// CategoryPON, and then adds Name back when a name was given.
					searchProp.Method = SignalSearchMethod.Category;
					searchProp.Category = "Safety";

					if (searchProp.Name != string.Empty && searchProp.Name != null)
					{
						searchProp.Method |= SignalSearchMethod.Name;
					}
				}
				else
				{
					prop.Method = SignalSearchMethod.Category;
					// The second filter carries the category text 'Safety|Internal' with Inverted
					// set. The first filter gets the type mask from ParseSignalType; for example,
					// Analog|Input gives AI (0x10).
					prop.Category = String.Format("{0}|{1}", "Safety", "Internal");
					prop.Inverted = true; // safety not accepted

					searchProp.Method |= SignalSearchMethod.Type;
					searchProp.Type = this.ParseSignalType(filter);


					// The unit branch runs only when unitInfo has a Url. The public overloads that
					// take no unit pass new IODataInfo().
					if (unitInfo.Url != null)
					{
						if (unitInfo.Type != IODataType.IOUnit)
						{
							string message = string.Format("[Dcl.IOSystem] Error: The IODataType '{0}' does not represents a IO unit.", unitInfo.Url.ToString());
							DclConsole.WriteLine(message);
							throw new ArgumentException(message, "unitInfo");
						}
						// For a unit search, the inverted second filter names only the Internal
						// category, and the first filter adds -Unit with the unit's name.
						prop.Method = SignalSearchMethod.Category;
						prop.Category = String.Format("{0}", "Internal");
						prop.Inverted = true;

						searchProp.Method |= SignalSearchMethod.Unit;
						searchProp.Unit = unitInfo.Name;

						searchProp.Type = this.ParseSignalType(filter);
					}
				}

				count = 0;
				// count is filled but not returned; callers get only the collection.
				this.SearchSignals(searchProp, prop, RetrieveOptimal, ref count, signals, extended);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}
		#endregion

		#region Public Helper
		#region GetSignals
		/// <summary>
		/// Reads the signal info. Throws an exception if something wrong happens.
		/// </summary>
		/// <param name="filter">Filter to be used when searching for unit. 
		/// Hence units could be searched by unit type, filter parameter must
		/// support unit type flag. NOTE! To search for device net units, 
		/// IOFilterType.DNetUnit must be used.</param>
		/// <returns>IODataInfoCollection containing signals matching filter creteria.</returns>
		public IODataInfoCollection GetSignals(IOFilterType filter)
		{
			// Non-extended search with empty properties, so no name, category or blocked criteria
			// are sent.
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(new IODataInfo(), filter, new SignalSearchProperties(), false);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				// Passes through the name and category overloads with empty strings. states
				// selects the extended reply, which adds blocked state, quality and value to each
				// signal.
				signals = this.GetSignals(filter, string.Empty, states);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter, string name, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(filter, name, string.Empty, states);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter, string name, string category, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				SignalSearchProperties props;
				props = new SignalSearchProperties();

				// Only String.Empty skips the criterion. A null name sets the Name flag, and
				// SearchSignals then appends nothing after -Name.
				if (name != String.Empty)
				{
					props.Name = name;
					props.Method |= SignalSearchMethod.Name;
				}

				if (category != String.Empty)
				{
					props.Category = category;
					// Caller categories use CategoryPON, while the internal exclusion filter uses
					// plain Category.
					props.Method |= SignalSearchMethod.CategoryPON;
				}

				signals = this.GetSignals(new IODataInfo(), filter, props, states);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter,
			bool states, bool blocked)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(filter, string.Empty, states, blocked);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter,
			string name, bool states, bool blocked)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(filter, name, string.Empty, states, blocked);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IOFilterType filter,
			string name, string category, bool states, bool blocked)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				SignalSearchProperties props;
				props = new SignalSearchProperties();
				// Blocked is always part of the criteria here, so blocked=false sends -Blocked 0
				// rather than leaving the blocked state out.
				props.Blocked = blocked;
				props.Method = SignalSearchMethod.Blocked;

				if (name != String.Empty)
				{
					props.Name = name;
					props.Method |= SignalSearchMethod.Name;
				}

				if (category != String.Empty)
				{
					props.Category = category;
					props.Method |= SignalSearchMethod.CategoryPON;
				}

				signals = this.GetSignals(new IODataInfo(), filter, 
					props, states);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}
		#endregion

		#region GetIOUnitSignals
		/// <summary>
		/// Reads the unit signal info. Throws an exception if something wrong happens.
		/// </summary>
		/// <param name="unitInfo">Unit to get the signals from.</param>
		/// <param name="filter">Filter to be used when searching for signals on the 
		/// unit. 
		/// </param>
		/// <returns>IODataInfoCollection containing signals matching filter creteria.</returns>
		public IODataInfoCollection GetSignals(IODataInfo unitInfo, IOFilterType filter)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				// Passes the unit so the private overload can restrict the search to it, for
				// filters other than Common and System.
				signals = this.GetSignals(unitInfo, filter, new SignalSearchProperties(), false);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IODataInfo unitInfo, IOFilterType filter, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(unitInfo, filter, string.Empty, states);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IODataInfo unitInfo, IOFilterType filter, string name, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				signals = this.GetSignals(unitInfo, filter, name, string.Empty, states);
			}
			catch (DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch (System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		public IODataInfoCollection GetSignals(IODataInfo unitInfo, IOFilterType filter, string name, string category, bool states)
		{
			IODataInfoCollection signals = new IODataInfoCollection();
			try
			{
				SignalSearchProperties props;
				props = new SignalSearchProperties();

				if (name != String.Empty)
				{
					props.Name = name;
					props.Method |= SignalSearchMethod.Name;
				}

				if (category != String.Empty)
				{
					props.Category = category;
					props.Method |= SignalSearchMethod.CategoryPON;
				}

				signals = this.GetSignals(unitInfo, filter, props, states);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}

		#endregion

		#region GetSignalsByName
		/// <summary>
		/// Reads the signal with the specified name. Throws an exception if something wrong happens.
		/// </summary>
		/// <param name="name">name of the signal to search for</param>
		/// <returns>IODataInfoCollection containing signals with the request name
		/// If there is no match, the collection will be empty</returns>
		public IODataInfoCollection GetSignals(string name)
		{
			// Calls SearchSignals directly with the same Name-only properties for both sets. No
			// type or category criteria are sent, so signals in any category can come back.
			IODataInfoCollection signals = new IODataInfoCollection();

			try
			{
				SignalSearchProperties prop;
				prop = new SignalSearchProperties();
				prop.Method = SignalSearchMethod.Name;
				prop.Name = name;

				int count = 0;
				this.SearchSignals(prop, prop, RetrieveOptimal, ref count, 
					signals, false);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignals", SysEx);
			}

			return signals;
		}
		#endregion

		#region GetNumberOfSignals
		/// <summary>
		/// Counts signals without fetching items. RetrieveNoElts makes SearchSignals skip parsing
		/// and add each header's item count to count, following marks until the header reports all.
		/// </summary>
		public int GetNumberOfSignals(IOFilterType filter, string name,
			string category, bool blocked)
		{
			int count = 0;

			try
			{
				SignalSearchProperties prop;
				prop = new SignalSearchProperties();

				SignalSearchProperties prop2;
				prop2 = new SignalSearchProperties();

				// Unlike the GetSignals overloads, blocked=false leaves the blocked criterion out
				// entirely.
				if (blocked)
				{
					prop.Blocked = true;
					prop.Method |= SignalSearchMethod.Blocked;
				}

				if (name != String.Empty)
				{
					prop.Name = name;
					prop.Method |= SignalSearchMethod.Name;
				}
				else
					prop.Name = String.Empty;


				if (category != String.Empty)
				{
					prop.Category = category;
					prop.Method |= SignalSearchMethod.CategoryPON;
				}
				else
					prop.Category = String.Empty;

				// System replaces the Method bits set above with the Safety category plus Name, as
				// the private GetSignals does. Other filters add the type mask and the inverted
				// Safety|Internal second filter. Common has no path of its own here.
				if ((filter & IOFilterType.System) > IOFilterType.None)
				{
					prop.Method = SignalSearchMethod.Category;
					prop.Category = "Safety";

					if (prop.Name != string.Empty && prop.Name != null)
					{
						prop.Method |= SignalSearchMethod.Name;
					}
				}
				else
				{
					prop2.Method |= SignalSearchMethod.Category;
					prop2.Category = String.Format("{0}|{1}", "Safety", "Internal");
					prop2.Inverted = true; // safety not accepted

					prop.Method |= SignalSearchMethod.Type;
					prop.Type = this.ParseSignalType(filter);
				}
				
				// signals is null, so SearchSignals only counts.
				this.SearchSignals(prop, prop2, RetrieveNoElts, ref count,
					null, false);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetNumberOfSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetNumberOfSignals", SysEx);
			}

			return count;
		}
		#endregion

		#region ReadSignal
		/// <summary>
		/// Reads a Digital, Analog or group signal value. Throws an exception
		/// if something wrong happens.
		/// </summary>
		/// <param name="signalInfo">IODataInfo of the signal that is to 
		/// be read. Has to be information of a signal.</param>
		/// <param name="value">Output parameter, actual value of the signal.</param>
		/// <param name="quality">Output parameter, quality of the signal.</param>
		public void ReadSignal(IODataInfo signalInfo,out double value, out IOData.Quality quality)
		{
			// Reads with '-Mode Valu' and expects five '/'-separated fields. The value is the
			// second-to-last field and the quality the last; a different field count only produces
			// a warning. Digital and group values parse as integers, analog values as invariant
			// floats, and any other filter leaves value at 0.
			value = 0d;
			quality = IOData.Quality.Unknown;
			try
			{
				// Only buses and units are rejected; every other IODataType is sent to the command
				// server.
				if (signalInfo.Type == IODataType.IOBus || 
					signalInfo.Type == IODataType.IOUnit)
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read a signal value from the IODataType '{0}'", signalInfo.Type.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}

				string retStr;
				int rc = _cServer.Get(signalInfo.Url, "Read", "-Mode Valu", out retStr);

				// An empty reply leaves value 0 and quality Unknown and is logged together with
				// rc.
				if (retStr.Length > 0)
				{
					string[] str = retStr.Split('/');

					if (str.Length != 5)
						DclConsole.WriteLine("[Dcl.OSystem] Warning: Reading signal expecting '-Value %lx/%lx/%lu/%d' and received '{0}'", retStr);

					string sValue = str[str.Length - 2];
					string sQuality = str[str.Length - 1];

					quality = (IOData.Quality)int.Parse(sQuality);

					if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Digital) || IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Group))
						value = int.Parse(sValue);
					else if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Analog))
						value = float.Parse(sValue, System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				else
				{
					DclConsole.WriteLine("[Dcl.IOSystem] Error: calling GET Read -Mode Value for signal '{0}' failed. ({1:X})", signalInfo.Url, rc);
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				// Same split as in SearchSignals: one HResult is passed to ReThrowException and
				// every other controller exception goes to GenerateException.
				if (GenEx.HResult == -1073414146)
					ExceptionHelp.ReThrowException(this, "ReadSignal", GenEx);
				else
					ExceptionHelp.GenerateException(this, "ReadSignal", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ReadSignal", SysEx);
			}
		}

		/// <summary>
		/// Reads a Digital, Analog or group signal value. Throws an exception
		/// if something wrong happens.
		/// </summary>
		/// <param name="signalInfo">IODataInfo of the signal that is to be read. Has to be information of a signal.</param>
		/// <param name="state">Information of the actual state and value of the signal.</param>
		public void ReadSignal(IODataInfo signalInfo, out IOSignalState state)
		{
			// Uses the Prop reply instead of Read and expects nine '/' fields. Field 1 is the
			// blocked flag ('b' in any letter case), field 4 the value and the last field the
			// quality. Digital and group values parse as unsigned integers and are stored as
			// float.
			state = new IOSignalState();
			try
			{
				if (signalInfo.Type == IODataType.IOBus || 
					signalInfo.Type == IODataType.IOUnit)
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read a signal value from the IODataType '{0}'", signalInfo.Type.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}

				string retStr;
				_cServer.Get(signalInfo.Url, "Prop", "", out retStr);

                // A reply with fewer than five fields makes str[4] throw; the System.Exception
                // catch handles it.
                string[] str = retStr.Split('/');

                if (str.Length != 9)
                    DclConsole.WriteLine("[Dcl.OSystem] Warning: Reading signal '{0}' expecting '[A|D]/%c/%lx/%lx/%lu/%lx/%lx/%lu/%u' and received '{1}'", signalInfo.Name, retStr);

				bool blocked = string.Compare(str[1], "b", true) == 0;
				string quality = str[str.Length - 1];

				IOData.Quality qua = (IOData.Quality)int.Parse(quality);

				float val = 0;
				string logVal = str[4];
				if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Digital) || IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Group))
					val = uint.Parse(logVal);
				else if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Analog))
					val = float.Parse(logVal, System.Globalization.NumberFormatInfo.InvariantInfo);

				// The default state set on entry is replaced only after every field has parsed.
				state = new IOSignalState(val, blocked, qua);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				if (GenEx.HResult == -1073414146)
					ExceptionHelp.ReThrowException(this, "ReadSignal", GenEx);
				else
					ExceptionHelp.GenerateException(this, "ReadSignal", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ReadSignal", SysEx);
			}
		}

		#endregion

		#region WriteSignal

		/// <summary>
		/// Builds one Write option string and sends it with Set. Digital and group signals use the
		/// prefix 'D' and analog signals 'A'. For example, the default pulse on a digital output
		/// sends 'D -Mode Puls -Delay 0 -ActPulse 200 -PasPulse 200 -PulseNo 1 -Value 1'.
		/// </summary>
		private void WriteSignalExt(IODataInfo signalInfo, RobIOSignalWriteMode writeMode, long delay, 
			long actPulse, long pasPulse, long pulseNo, double newValue)
		{
			try
			{
				if (signalInfo.Type == IODataType.IOBus || 
					signalInfo.Type == IODataType.IOUnit)
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read a signal value from the IODataType '{0}'", signalInfo.Type.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}

				string sVal = "0";

				StringBuilder opts = new StringBuilder();

				if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Digital) || IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Group))
				{
					opts.Append("D");

					if (!IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Group) && newValue != 0)
					{
						// Any non-zero value on a plain digital signal becomes 1. Writing 5 to a
						// digital output therefore sends -Value 1, while a group output keeps 5.
						newValue = 1;
					}
					
					sVal = newValue.ToString();
				}
				else
				{
					opts.Append("A");
					// G9 with invariant culture gives at most nine significant digits and a '.'
					// separator. For example, 0.1 becomes '0.1' and 1234.56789012 becomes
					// '1234.56789'.
					sVal = newValue.ToString("G9",System.Globalization.CultureInfo.InvariantCulture);
				}

				opts.Append(" -Mode ");
				// A mode outside the five cases appends nothing after '-Mode '.
				switch (writeMode)
				{
					case RobIOSignalWriteMode.Value:
						opts.Append("Valu");
						break;

					case RobIOSignalWriteMode.Invert:
						opts.Append("InvV");
						break;

					case RobIOSignalWriteMode.Pulse:
						opts.Append("Puls");
						break;

					case RobIOSignalWriteMode.PulseToggle:
						opts.Append("PTog");
						break;

					case RobIOSignalWriteMode.QueueDelay:
						opts.Append("QDel");
						break;
				}

                opts.Append(" -Delay ");
				opts.Append(delay.ToString());

				opts.Append(" -ActPulse ");
				opts.Append(actPulse.ToString());

				opts.Append(" -PasPulse ");
				opts.Append(pasPulse.ToString());

				opts.Append(" -PulseNo ");
				opts.Append(pulseNo.ToString());

				opts.Append(" -Value ");
				opts.Append(sVal);

				_cServer.Set(signalInfo.Url, "Write", opts.ToString());
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				// A fixed list of HResult codes is passed to ReThrowException; any other
				// controller exception goes to GenerateException.
				if (GenEx.HResult == -1073414146)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073445853)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073445867)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073438207)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073438206)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073445860)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else if (GenEx.HResult == -1073438204)
					ExceptionHelp.ReThrowException(this, "WriteSignalExt", GenEx);

				else
					ExceptionHelp.GenerateException(this, "WriteSignalExt", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "WriteSignalExt", SysEx);
			}
		}

		/// <summary>
		/// Fixed single pulse with 200 active and 200 passive time units, written as value 1.
		/// </summary>
		public void WriteSignalPulse(IODataInfo signalInfo)
		{
			try
			{
				WriteSignalExt(signalInfo, RobIOSignalWriteMode.Pulse, 0, 200, 200, 1, 1);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "WriteSignalPulse", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "WriteSignalPulse", SysEx);
			}
		}

		/// <summary>
		/// Writes a pulse with a length specified by time onto the specified 
		/// signal. Throws an exception if something wrong happens.
		/// </summary>
		/// <param name="signalInfo">Digital or group output signal that should 
		/// write a pluse. If given an instance of an analog writing a pulse 
		/// will throw an exception stating types missmatch.</param>
		/// <param name="time">Number of mllieseconds the pulse should last.</param>
		public void WriteSignalPulse(IODataInfo signalInfo, long time)
		{
			try
			{
				// The same time is used for both the active and the passive part of the single
				// pulse.
				WriteSignalExt(signalInfo, RobIOSignalWriteMode.Pulse, 0, time, time, 1, 1);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "WriteSignalPulse", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "WriteSignalPulse", SysEx);
			}
		}

		public void WriteSignalInvert(IODataInfo signalInfo)
		{
			try
			{
				// Sends mode InvV with zero delay, zero pulse timing and value 0.
				WriteSignalExt(signalInfo, RobIOSignalWriteMode.Invert, 0, 0, 0, 0, 0);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "WriteSignalInvert", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "WriteSignalInvert", SysEx);
			}
		}

		/// <summary>
		/// Writes a value to a signal. Throws an exception if something wrong
		/// happens.
		/// </summary>
		/// <param name="signalInfo">Signal that should write the new value to.
		/// If signal is a digital output newValue must be either 0 or 1,
		/// if accepted otherwise and exception is thrown.</param>
		/// <param name="newValue">New value of the signal.</param>
		public void WriteSignal(IODataInfo signalInfo, double newValue)
		{
			try
			{
				// Plain value write: mode Valu with no delay or pulse.
				WriteSignalExt(signalInfo, RobIOSignalWriteMode.Value, 0, 0, 0, 0, newValue);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "WriteSignal", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "WriteSignal", SysEx);
			}
		}

		#endregion

		#region BlockSignal
		/// <summary>
		/// Blocks or Unblocks an signal. Throws an exception if something wrong happens.
		/// </summary>
		/// <param name="signalInfo">Singal that should be blocked or unblocked.</param>
		/// <param name="block">Flag that determines if signal should be blocked 
		/// or unblocked, if true then blocked.</param>
		public void BlockSignal(IODataInfo signalInfo, bool block)
		{
			// Builds the same '-S blk' or '-S unblk' option as SetLogicalState, but rejects buses
			// and units first.
			try
			{
				if (signalInfo.Type == IODataType.IOBus || 
					signalInfo.Type == IODataType.IOUnit)
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read a signal value from the IODataType '{0}'", signalInfo.Type.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}

				StringBuilder opts = new StringBuilder("-S ");
				if (block)
					opts.Append("blk");
				else
					opts.Append("unblk");

				_cServer.Set(signalInfo.Url, _STATE, opts.ToString());
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "BlockSignal", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "BlockSignal", SysEx);
			}
		}
		#endregion

		#region InternalSlave

		/// <summary>
		/// Detects if the unit defined by its name is Internal Slave type
		/// </summary>
		/// <param name="unitName">Unit name</param>
		/// <returns>True if unit is of type Internal Slave, and False otherwise</returns>
		public bool InternalSlave(string unitName)
		{
			// Makes two configuration reads: the unit's UnitType, then that unit type's
			// InternalSlave attribute. Convert.ToBoolean accepts 'True' or 'false' in any letter
			// case; other text throws FormatException.
			bool internalSlave = false;
			string unitType = string.Empty;
			string path = string.Empty;
			string internalSlaveStr = string.Empty;
			try
			{
				path = string.Format("{0}/CONFIG/EIO/EIO_UNIT/{1}/UnitType", DclBase.ControllerUrl, unitName);
				_cfgHelper.ReadData(path, out unitType);
				path = string.Format("{0}/CONFIG/EIO/EIO_UNIT_TYPE/{1}/InternalSlave", DclBase.ControllerUrl, unitType);
				_cfgHelper.ReadData(path, out internalSlaveStr);
				internalSlave = Convert.ToBoolean(internalSlaveStr);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "InternalSlave", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "InternalSlave", SysEx);
			}
			return internalSlave;
		}

		/// <summary>
		/// Detects if the unit defined by its name is a child of a fieldbus adapter.
		/// </summary>
		/// <param name="unitName">Unit name</param>
		/// <param name="bus">Bus name</param>
		/// <returns>True if the bus is connected as a fieldbus adapter, and False otherwise</returns>
		public bool IsFieldbusAdapter(string unitName, string bus)
		{
			// Reads the Connection attribute of the named industrial network and returns true only
			// for the exact value 'FA'. The result depends only on bus.
			bool isFieldbusAdapter = false;
			string busPath = string.Empty;
			string busType = string.Empty;
			try
			{
				busPath = string.Format("{0}/CONFIG/EIO/INDUSTRIAL_NETWORK/{1}/Connection", DclBase.ControllerUrl, bus);
				_cfgHelper.ReadData(busPath, out busType);
				isFieldbusAdapter = busType == "FA";
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "IsFieldbusAdapter", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "IsFieldbusAdapter", SysEx);
			}
			return isFieldbusAdapter;
		}

		/// <summary>
		/// Group signals get 2^bits - 1 from the runtime SignalBits, so 8 bits give 255 and 0 bits
		/// give 0. Other signals read MaxLog from their configuration. Null or empty text leaves
		/// value at 0; numbers parse with invariant culture.
		/// </summary>
		public void ReadSignalMaxValue(IODataInfo signalInfo, out double value)
		{
			value = 0.0;
            string maxValue = string.Empty;
			try
			{
				// Throws only when the info is neither a signal nor analog, so a digital signal
				// passes and reads MaxLog.
				if (signalInfo.Type != IODataType.IOSignal && !IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Analog))
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read the maximum value from the IODataType '{0}' with filter", signalInfo.Type.ToString(), signalInfo.FilterType.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}
				else
				{
					if (IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Group))
					{
						int nBits = this.GetSignalBits(signalInfo);
						// The value is converted to text here so that both branches go through the
						// same parse below.
						double maxVal = Math.Pow(2, nBits) - 1;
						maxValue = Convert.ToString(maxVal);
					}
					else
					{
						string path = string.Format("{0}/CONFIG/EIO/EIO_SIGNAL/{1}/MaxLog", DclBase.ControllerUrl, signalInfo.Name);
						_cfgHelper.ReadData(path, out maxValue);
					}
					if (maxValue != null && maxValue.Length > 0)
					{
						value = double.Parse(maxValue, NumberFormatInfo.InvariantInfo); 
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "ReadSignalMaxValue", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ReadSignalMaxValue", SysEx);
			}
		}

		/// <summary>
		/// Reads MinLog from configuration for any signal, groups included, with the same rules for
		/// empty text and parsing as the maximum.
		/// </summary>
		public void ReadSignalMinValue(IODataInfo signalInfo, out double value)
		{
			value = 0.0;
			try
			{
				if (signalInfo.Type != IODataType.IOSignal && !IOSignalData.CheckFilter(signalInfo.FilterType, IOFilterType.Analog))
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to read the minimun value from the IODataType '{0}' with filter", signalInfo.Type.ToString(), signalInfo.FilterType.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}
				else
				{
					string minValue;
					string path = string.Format("{0}/CONFIG/EIO/EIO_SIGNAL/{1}/MinLog", DclBase.ControllerUrl, signalInfo.Name);
					_cfgHelper.ReadData(path, out minValue);
					if (minValue != null && minValue.Length > 0)
					{
						value = double.Parse(minValue, NumberFormatInfo.InvariantInfo); 
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "ReadSignalMinValue", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "ReadSignalMinValue", SysEx);
			}
		}
		#endregion

		#region IOBus, IOUnit, Logical/Physical State
		/// <summary>
		/// Starting a bus is an unblk write on its State property; SetLogicalState does not check
		/// the data type.
		/// </summary>
		public void StartIOBus(IODataInfo bus)
		{
			try
			{
				this.SetLogicalState(bus, "unblk");
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "StartIOBus", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "StartIOBus", SysEx);
			}
		}

		/// <summary>
		/// Enabling a unit is the same unblk write as starting a bus.
		/// </summary>
		public void EnableIOUnit(IODataInfo unit)
		{
			try
			{
				this.SetLogicalState(unit, "unblk");
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "EnableIOUnit", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "EnableIOUnit", SysEx);
			}
		}

		public void DisableIOUnit(IODataInfo unit)
		{
			try
			{
				// Disabling sends '-S blk' on the unit's State property.
				this.SetLogicalState(unit, "blk");
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "DisableIOUnit", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "DisableIOUnit", SysEx);
			}
		}

		/// <summary>
		/// Reads attrName from the EIO configuration instance named after the signal, under the
		/// configuration type IODataInfo.GetConfigType returns for its data type. value is empty
		/// until the read sets it.
		/// </summary>
		public void GetRuntimeAttribute(IODataInfo signalInfo, string attrName, out string value)
		{
			value = string.Empty;
			try{
				_cfgHelper.ReadData(
					string.Format("{0}/CONFIG/EIO/{1}/{2}/{3}", DclBase.ControllerUrl, IODataInfo.GetConfigType( signalInfo.Type ), signalInfo.Name, attrName ), 
					out value );
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetRuntimeAttribute", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetRuntimeAttribute", SysEx);
			}
		}

		/// <summary>
		/// Adding always creates a new instance, even when the name is already listed; the Common
		/// search in GetSignals later deletes duplicates. Removing deletes only the first instance
		/// whose signal_name matches exactly.
		/// </summary>
		public void SetMostCommonSignal(IODataInfo signalInfo, bool addSignal)
		{
			try
			{				 
				if (signalInfo.Type != IODataType.IOSignal)
				{
					string message = String.Format("[Dcl.IOSystem] Error: Not possible to add a IODataType '{0}' to the most common list.", signalInfo.Type.ToString());
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "signalInfo");
				}
			
				string sQueryAll = string.Format(_commonUrl, DclBase.ControllerUrl);
		
				if (addSignal)
				{
					string instance;
					// signal_type stores the RobIOSignalType name from ParseSignalType: 'DO' for a
					// digital output, or a list such as 'DI, DO' for a combined mask.
					_cfgHelper.CreateInstance(sQueryAll, out instance);

					// Sets signal name
					_cfgHelper.WriteData(instance + "/signal_name", signalInfo.Name);

					// Sets filter type
					_cfgHelper.WriteData(instance + "/signal_type", this.ParseSignalType(signalInfo.FilterType).ToString());
				}
				else
				{
					RobObjectInfo[] roCommonInstances;
					_oBrowser.GetChildren(sQueryAll, out roCommonInstances);

					string signalName;
					foreach (RobObjectInfo roCommon in roCommonInstances)
					{
						_cfgHelper.ReadData(roCommon.Url + "/signal_name", out signalName);

						// The comparison is exact and case-sensitive.
						if (signalName == signalInfo.Name)
						{
							_cfgHelper.DeleteInstance(roCommon.Url);
							break;
						}
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SetMostCommonSignal", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SetMostCommonSignal", SysEx);
			}
		}

		/// <summary>
		/// Deletes every child of the list in order. A failure part way through leaves the
		/// remaining entries in place.
		/// </summary>
		public void RemoveAllMostCommonSignals()
		{
			try
			{
				string sQueryAll = string.Format(_commonUrl, DclBase.ControllerUrl);

				RobObjectInfo[] roCommonInstances;
				_oBrowser.GetChildren(sQueryAll, out roCommonInstances);

				foreach (RobObjectInfo roCommon in roCommonInstances)
				{
					_cfgHelper.DeleteInstance(roCommon.Url);
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "RemoveAllMostCommonSignals", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "RemoveAllMostCommonSignals", SysEx);
			}
		}

		#region physical
		/// <summary>
		/// Maps the one-letter physical code from GetPhysicalState: d, r, e, u, f, s and i. Any
		/// other letter, or an empty result, gives Unknown.
		/// </summary>
		public IOUnitPhysicalState GetIOUnitPhysicalState(IODataInfo unit)
		{
			try
			{
				if (unit.Type != IODataType.IOUnit)
					throw new ArgumentException(" Parameter unit is not of type Unit! ");

				string retStr = string.Empty;
				this.GetPhysicalState(unit, out retStr);

				if (retStr != string.Empty)
				{
					switch (retStr)
					{
						case "d":
							return IOUnitPhysicalState.Deactivated;

						case "r":
							return IOUnitPhysicalState.Running;

						case "e":
							return IOUnitPhysicalState.Error;

						case "u":
							return IOUnitPhysicalState.Unconnected;

						case "f":
							return IOUnitPhysicalState.Unconfigured;

						case "s":
							return IOUnitPhysicalState.Startup;

						case "i":
							return IOUnitPhysicalState.Init;

						default:
							return IOUnitPhysicalState.Unknown;
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOUnitPhysicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOUnitPhysicalState", SysEx);
			}

			return IOUnitPhysicalState.Unknown;
		}

		/// <summary>
		/// The bus codes are e, h, i, r and s. 'u' means Unconnected for a unit but gives Unknown
		/// for a bus.
		/// </summary>
		public IOBusPhysicalState GetIOBusPhysicalState(IODataInfo bus)
		{
			try
			{
				if (bus.Type != IODataType.IOBus)
					throw new ArgumentException(" Parameter bus is not of type Bus! ");

				string retStr = string.Empty;
				this.GetPhysicalState(bus, out retStr);

				if (retStr != string.Empty)
				{
					switch (retStr)
					{
						case "e":
							return IOBusPhysicalState.Error;

						case "h":
							return IOBusPhysicalState.Halted;

						case "i":
							return IOBusPhysicalState.Init;

						case "r":
							return IOBusPhysicalState.Running;

						case "s":
							return IOBusPhysicalState.Startup;

						default:
							return IOBusPhysicalState.Unknown;
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOBusPhysicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOBusPhysicalState", SysEx);
			}

			return IOBusPhysicalState.Unknown;
		}
		#endregion

		#region logical
		/// <summary>
		/// 'u' maps to Enabled and 'b' to Disabled; for buses the same letters mean Started and
		/// Stopped.
		/// </summary>
		public IOUnitLogicalState GetIOUnitLogicalState(IODataInfo unit)
		{
			try
			{
				if (unit.Type != IODataType.IOUnit)
					throw new ArgumentException(" Parameter unit is not of type Unit! ");

                string retStr = string.Empty;

                this.GetLogicalState(unit, out retStr);

                if (retStr != string.Empty)
				{
					switch (retStr)
					{
						case "u":
							return IOUnitLogicalState.Enabled;

						case "b":
							return IOUnitLogicalState.Disabled;

						default:
							return IOUnitLogicalState.Unknown;
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOUnitLogicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOUnitLogicalState", SysEx);
			}

			return IOUnitLogicalState.Unknown;
		}

		/// <summary>
		/// Anything other than 'u' or 'b', including an empty result, gives Unknown.
		/// </summary>
		public IOBusLogicalState GetIOBusLogicalState(IODataInfo bus)
		{
			try
			{
				if (bus.Type != IODataType.IOBus)
					throw new ArgumentException(" Parameter bus is not of type Bus! ");

				string retStr = string.Empty;
				this.GetLogicalState(bus, out retStr);

				if (retStr != string.Empty)
				{
					switch (retStr)
					{
						case "u":
							return IOBusLogicalState.Started;

						case "b":
							return IOBusLogicalState.Stopped;

						default:
							return IOBusLogicalState.Unknown;
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOBusLogicalState", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOBusLogicalState", SysEx);
			}

			return IOBusLogicalState.Unknown;
		}
		#endregion
		#endregion

		#region BusType

		/// <summary>
		/// Finds the bus in the cached IOBuses list by case-insensitive name, then reads BusType
		/// from its General configuration. An unknown name throws ArgumentException.
		/// </summary>
		public string GetBusType(string busName)
		{
			string busType = string.Empty;
			try
			{
				IODataInfo busInfo = null;
				foreach (IODataInfo info in this.IOBuses)
				{
					if (info.Name.ToUpper() == busName.ToUpper())
					{
						busInfo = info;
						break;
					}
				}
				if (busInfo != null)
				{
					busType = this.GetBusType(busInfo);
				}
				else
				{
					throw new ArgumentException(string.Format("No bus with the name '{0}' was found! ", busName));
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetBusType", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetBusType", SysEx);
			}
			return busType;
	}

		/// <summary>
		/// BusType is read by Name attribute from General XML that may come from the shared cache.
		/// </summary>
		public string GetBusType(IODataInfo bus)
		{
			string busType = string.Empty;
			try
			{
				string configStr = this.GetConfiguration(bus, IOConfigurationType.General);

				this.ReadNamedValue(configStr, "BusType", out busType);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetBusType", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetBusType", SysEx);
			}
			return busType;
		}
		#endregion

		#region Other scenarios
		/// <summary>
		/// Returns the General configuration XML, which is cached after the first successful read
		/// for each signal Url.
		/// </summary>
		internal string GetSignalConfigurations(IODataInfo signal)
		{
			string configStr = string.Empty;

			try
			{
				if (signal.Type != IODataType.IOSignal)
					throw new ArgumentException(" Parameter info is not of type Signal! ");

				configStr = this.GetConfiguration(signal, IOConfigurationType.General);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalConfigurations", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalConfigurations", SysEx);
			}

			return configStr;
		}

		/// <summary>
		/// Null and non-signal arguments throw before the try block. The label comes from cached
		/// General XML, so a label changed on the controller after the first read is not seen until
		/// the shared cache is released.
		/// </summary>
		public string GetSignalLabel(IODataInfo signal)
		{
            if (signal == null)
                throw new ArgumentNullException(" Parameter signal is null! ");
            
            if (signal.Type != IODataType.IOSignal)
				throw new ArgumentException(" Parameter signal is not of type Signal! ");

			string signalLabel = string.Empty;
			try
			{
				string configStr = this.GetConfiguration(signal, IOConfigurationType.General);

				this.ReadNamedValue(configStr, "Label", out signalLabel);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalLabel", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalLabel", SysEx);
			}

			return signalLabel;
		}

		/// <summary>
		/// Same checks and caching as GetSignalLabel; only the Category entry is read.
		/// </summary>
		public string GetSignalCategory(IODataInfo signal)
		{
			if (signal == null)
				throw new ArgumentNullException(" Parameter signal is null! ");

			if (signal.Type != IODataType.IOSignal)
				throw new ArgumentException(" Parameter signal is not of type Signal! ");

			string signalCategory = string.Empty;
			try
			{
				string configStr = this.GetConfiguration(signal, IOConfigurationType.General);

				this.ReadNamedValue(configStr, "Category", out signalCategory);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalCategory", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalCategory", SysEx);
			}

			return signalCategory;
		}

		/// <summary>
		/// True only when the category equals 'internal' in any letter case. The length test avoids
		/// making a lowercase copy for categories of other lengths.
		/// </summary>
		public bool IsInternal(IODataInfo signal)
		{
			bool isInternal = false;

			string category = this.GetSignalCategory(signal);

			if (category.Length == "internal".Length)
			{
				isInternal = category.ToLower() == "internal";
			}

			return isInternal;
		}

		/// <summary>
		/// Returns the blocked status of a signal.
		/// </summary>
		/// <param name="signal">The signal to retrive the data from.</param>
		public bool GetSignalBlockedStatus(IODataInfo signal)
		{
			// Reports blocked when the logical field of the Prop reply is exactly 'b'. Any other
			// value, including an empty result, reports false.
			try
			{
				if (signal.Type != IODataType.IOSignal)
					throw new ArgumentException(" Parameter signal is not of type Signal! ");

				string retStr = string.Empty;
				this.GetLogicalState(signal, out retStr);

				if (retStr == "b")
					return true;
				else
					return false;
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalBlockedStatus", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalBlockedStatus", SysEx);
			}

			return false;
		}

		/// <summary>
		/// Reads WriteAccessLocalAuto as a boolean from runtime XML fetched on every call. A
		/// missing element reports false.
		/// </summary>
		public bool GetSignalAutoModeWriteAccess(IODataInfo signal)
		{
			if (signal == null)
				throw new ArgumentNullException(" Parameter signal is null! ");

			if (signal.Type != IODataType.IOSignal)
				throw new ArgumentException(" Parameter signal is not of type Signal! ");

			bool accessRight = false;
			try
			{
				string configStr = this.GetConfiguration(signal, IOConfigurationType.Runtime);

				this.ReadNamedValueRunTime(configStr, "WriteAccessLocalAuto", ref accessRight);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetSignalAutoModeWriteAccess", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetSignalAutoModeWriteAccess", SysEx);
			}

			return accessRight;
		}
		#endregion
		#endregion

		#region Object manipulation
		/// <summary>
		/// Returns the object information for the object given by the type.
		/// </summary>
		/// <returns>CfgInstanceInfo information array for instances of the requested type.</returns>
		public CfgInstanceInfo[] GetCfgInstances(IODataType type)
		{
			// Lists the children of the EIO configuration type that matches the data type and
			// wraps each one. configInfo starts empty, so there is a value to return if the try
			// block exits early.
			RobObjectInfo[] info;
			CfgInstanceInfo[] configInfo = new CfgInstanceInfo[0];
			try
			{
				_oBrowser.GetChildren(string.Format("{0}/CONFIG/EIO/{1}", DclBase.ControllerUrl, IODataInfo.GetConfigType(type)), out info);
				configInfo = new CfgInstanceInfo[info.Length];
				for (int i = 0; i < info.Length; i++)
					configInfo[ i ] = CfgInstanceInfo.CreateFromRobObjectInfo( info[ i ] );
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetCfgInstances", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetCfgInstances", SysEx);
			}
			return configInfo;
		}

		/// <summary>
		/// Creates and object instance from a given type. 
		/// The new objects info is returned.
		/// </summary>
		/// <param name="type">The object type to use.</param>
		public void CreateCfgInstance(IODataType type, out CfgInstanceInfo instanceInfo)
		{
			// The URL of the new instance from CreateInstance becomes a CfgInstanceInfo. Until
			// then, the out value is a default-constructed CfgInstanceInfo.
			instanceInfo = new CfgInstanceInfo();
			try
			{
				string sourceUrl = string.Format("{0}/CONFIG/EIO/{1}", DclBase.ControllerUrl, IODataInfo.GetConfigType(type));
				string newUrl;
				_cfgHelper.CreateInstance(sourceUrl, out newUrl);
				instanceInfo = CfgInstanceInfo.CreateFromUrl( newUrl );
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "CreateCfgInstance", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "CreateCfgInstance", SysEx);
			}
		}

		/// <summary>
		/// Deletes an object. The object is removed from the object model and from the file systems.
		/// </summary>
		/// <param name="instanceInfo">The information about the object, as gotten by previous calls.</param>
		public void DeleteCfgInstance(CfgInstanceInfo instanceInfo)
		{
			try
			{
				// Instances outside the EIO configuration domain are rejected before anything is
				// deleted.
				if(instanceInfo.TypeInfo.DomainInfo.Type != CfgDomainType.EIOCfg)
				{
					string message = String.Format("[Dcl.IOSystem] Error: The Cfg instance '{0}' does not belongs to the domain EIO", instanceInfo.Url);
					DclConsole.WriteLine(message);
					throw new ArgumentException(message, "instanceInfo");
				}
				_cfgHelper.DeleteInstance(instanceInfo.Url);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "DeleteCfgInstance", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "DeleteCfgInstance", SysEx);
			}
		}
		#endregion

		#region Extended Search
		/// <summary>
		/// Calls the adapter only when the client handle is valid. Without one, data stays an empty
		/// array and no error is raised.
		/// </summary>
		public void SearchBuses(BusSearchMethod Method, string Name, string Type,
			bool Stopped, bool Invert, out IOBus[] data)
		{
			data = new IOBus[0];

			try
			{
				if (_client >= 0) 
					AdaptIO.SearchBuses(_client, Method, Name, Type, Stopped, Invert, ref data);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SearchBuses", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SearchBuses", SysEx);
			}
		}

		/// <summary>
		/// Same guard as SearchBuses; without a handle the result is an empty unit array.
		/// </summary>
		public void SearchUnits(UnitSearchMethod Method, string Name, string Type,
			string Bus, bool Disabled, bool Invert, out IOUnit[] data)
		{
			data = new IOUnit[0];

			try
			{
				if (_client >= 0)
					AdaptIO.SearchUnits(_client, Method, Name, Type, Bus, Disabled, Invert, ref data);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SearchUnits", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SearchUnits", SysEx);
			}
		}

		/// <summary>
		/// Returns the inner XML of the named Parameter element from the General configuration, or
		/// empty when there is none.
		/// </summary>
		public string GetIOUnitConfigurationAttribute(IODataInfo bus, string attribute)
		{
			string result = string.Empty;
			try
			{
				var resultStr = this.GetConfiguration(bus, IOConfigurationType.General);

				this.ReadConfigurationXML(resultStr, attribute, out result);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOUnitConfigurationXml", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOUnitConfigurationXml", SysEx);
			}
			return result;
		}

		/// <summary>
		/// Returns the data from the "General" configuration.
		/// </summary>
		/// <param name="bus">Configuration of this unit will be returned.</param>
		/// <returns>XML data that describes the configuration</returns>
		public string GetIOUnitConfigurationXmlData(IODataInfo bus)
		{
			string result = string.Empty;
			try
			{
				// Returns the raw General XML, taken from the shared cache after the first
				// successful read.
				result = this.GetConfiguration(bus, IOConfigurationType.General);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetIOUnitConfigurationXmlData", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetIOUnitConfigurationXmlData", SysEx);
			}
			return result;
		}

		/// <summary>
		/// Address element text from the runtime configuration, fetched on every call.
		/// </summary>
		public string GetBusAddress(IODataInfo bus)
		{
			string busAddress = string.Empty;
			try
			{
				string configStr = this.GetConfiguration(bus, IOConfigurationType.Runtime);

				this.ReadNamedValueRunTime(configStr, "Address", out busAddress);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "GetBusAddress", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "GetBusAddress", SysEx);
			}
			return busAddress;
		}

		/// <summary>
		/// Always fetches the General configuration directly, bypassing the _configs cache, and
		/// reads Simulated by Name attribute. Only the exact text '1' counts as simulated.
		/// </summary>
		public bool IsBusSimulated(IODataInfo info)
		{
			int rc = RetCode.E_OK;
			bool isSimulated = false;

			string busConfig = string.Empty;
			try
			{
				string type = "-ConfType 2";

				// get function information
				rc = _cServer.Get(info.Url, "ConfigXML", type, out busConfig);

				if (rc < RetCode.E_OK)
				{
					ReturnCodeRobAPI[] retCodes = new ReturnCodeRobAPI[]{ unchecked((ReturnCodeRobAPI)(-1073445866)) };
					string errorMessage = string.Empty;
					if (_client >= 0)
						errorMessage = AdaptIO.GetLastError(_client, rc);

					// Report what we know
					ExceptionHelp.GenerateException(this, "IsBusSimulated", (ReturnCodeRobAPI)rc, retCodes, errorMessage);
				}
				else
				{
					string simulatedStr = string.Empty;
					this.ReadNamedValue(busConfig, "Simulated", out simulatedStr);

					isSimulated = (string.IsNullOrEmpty(simulatedStr) ? false : (simulatedStr == "1"));
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "IsBusSimulated", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "IsBusSimulated", SysEx);
			}

			return isSimulated;
		}

		/// <summary>
		/// Maps the configuration type to a scan keyword (UNITS, BITS, GROUPS, BOTH or SCAN; empty
		/// for anything else), sends it as BusConfig2 to the bus URL and parses the XML reply.
		/// Network is copied as text, Client_Action is cast from an integer, and Success is true
		/// when Status is 0.
		/// </summary>
		public RobIOBusAutoConfigurationResult AutoConfigureIOBus(string busName, RobIOBusAutoConfigurationType configType)
		{
			string scanOpt;
			switch (configType)
			{
				case RobIOBusAutoConfigurationType.OnlyUnits:
					scanOpt = "UNITS";
					break;

				case RobIOBusAutoConfigurationType.OnlyBits:
					scanOpt = "BITS";
					break;

				case RobIOBusAutoConfigurationType.OnlyGroups:
					scanOpt = "GROUPS";
					break;

				case RobIOBusAutoConfigurationType.BitsAndGroups:
					scanOpt = "BOTH";
					break;

				case RobIOBusAutoConfigurationType.OnlyScan:
					scanOpt = "SCAN";
					break;

				default:
					scanOpt = "";
					break;
			};

			XmlElement root = null;

			try
			{
				string result = string.Empty;
				string url = string.Format("{0}/IOSYSTEM/IOBUSES/{1}", DclBase.ControllerUrl, busName);

				_cServer.Set(url, "BusConfig2", scanOpt, out result);

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				// XmlResolver is null, so no DTD or external entity in the reply is fetched.
				doc.LoadXml(result);
				root = doc.DocumentElement;
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "AutoConfigureIOBus", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "AutoConfigureIOBus", SysEx);
			}

			// Null is returned when no XML root was obtained.
			if (root != null)
			{
				var result = new RobIOBusAutoConfigurationResult();

				result.Network = root.SelectSingleNode("Network").InnerText;
				result.Action = (RobIOBusAutoConfigurationClientAction)int.Parse(root.SelectSingleNode("Client_Action").InnerText);
				result.Success = int.Parse(root.SelectSingleNode("Status").InnerText) == 0;
				
				return result;
			}

			return null;
		}
		#endregion

		#region YuMi

		/// <summary>
		/// Sets the VP_MOTOPB signal to 1 when it reads 0. Outside auto mode it does the same for
		/// VP_ENABLE afterwards. A signal that its property could not find is skipped.
		/// </summary>
		public void YuMiMotorOn(bool isAutoMode)
		{
			try
			{

				IOSignalState state = null;
				if (isAutoMode)
				{
					// set to auto mode
					if (this.Ios_VP_MOTOPB != null)
					{
						// read value
						this.ReadSignal(this.Ios_VP_MOTOPB, out state);

						if (state.Value == 0)
						{
							this.WriteSignal(this.Ios_VP_MOTOPB, 1);
						}
					}
				}
				else
				{
					// set to AUTO to Guarded Motors On
					if (this.Ios_VP_MOTOPB != null)
					{
						// read value
						this.ReadSignal(this.Ios_VP_MOTOPB, out state);

						if (state.Value == 0)
						{
							this.WriteSignal(this.Ios_VP_MOTOPB, 1);
						}
					}
					// set to Manual Run with Enabling Device
					if (this.Ios_VP_ENABLE != null)
					{
						// read value
						this.ReadSignal(this.Ios_VP_ENABLE, out state);

						if (state.Value == 0)
						{
							this.WriteSignal(this.Ios_VP_ENABLE, 1);
						}
					}
				}

			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "MotorOnForYuMi", SysEx);
			}
		}

		#endregion
		#region Event Handlers

		#region Subscription
		/// <summary>
		/// One event-server subscription per Url; later subscribers are combined into the same
		/// delegate. A bus or unit passed here is subscribed on State instead of StateAndValue, but
		/// its events still go to OnSignalChange.
		/// </summary>
		public void SubscribeSignal(IODataInfo signalInfo, IOSignalChangeHandler handler)
		{
			lock (_dSubTable.SyncRoot)
			{
				try
				{
					IOEventData dSub = (IOEventData)_dSubTable[signalInfo.Url];

					if (dSub == null)
					{
						string property = _STATE_AND_VALUE;

						switch (signalInfo.Type)
						{
							case IODataType.IOUnit:
							case IODataType.IOBus:
								property = _STATE;
								break;
						}

						DataSubscription ds = new DataSubscription(signalInfo.Url, property, "", true, new EventServerHandler(this.OnSignalChange), 0u);
						// Subscribe runs before the table entry is added, so a subscription that
						// fails leaves no entry behind.
						_eServer.Subscribe(ref ds);

						dSub = new IOEventData(ds, signalInfo);

						_dSubTable.Add(signalInfo.Url, dSub);

						dSub.Handler = Delegate.Combine(dSub.Handler, handler);
					}
					else
						dSub.Handler = Delegate.Combine(dSub.Handler, handler);
				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "SubscribeSignal", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "SubscribeSignal", SysEx);
				}
			}
		}

		public void SubscribeIOUnit(IODataInfo unitInfo, IOUnitChangeHandler handler)
		{
			try
			{
				this.SubscribeIOUnitOrBus(unitInfo, handler,_STATE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SubscribeIOUnit", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SubscribeIOUnit", SysEx);
			}
		}

		/// <summary>
		/// Uses StateAndValue, so a unit can hold a state subscription and a bitmap subscription at
		/// the same time under different keys.
		/// </summary>
		public void SubscribeIOUnitBitmap(IODataInfo unitInfo, IOUnitChangeHandler handler)
		{
			try
			{
				this.SubscribeIOUnitOrBus(unitInfo, handler,_STATE_AND_VALUE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SubscribeIOUnitBitmap", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SubscribeIOUnitBitmap", SysEx);
			}
		}

		public void SubscribeIOBus(IODataInfo busInfo, IOBusChangeHandler handler)
		{
			try
			{
				this.SubscribeIOUnitOrBus(busInfo, handler,_STATE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SubscribeIOBus", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SubscribeIOBus", SysEx);
			}
		}

		/// <summary>
		/// Units are keyed and subscribed under Url plus '/' plus property, for example '&lt;unit
		/// url&gt;/State'. Buses use their plain Url and pass the property separately. Any other
		/// type throws before subscribing.
		/// </summary>
		private void SubscribeIOUnitOrBus(IODataInfo ubInfo, Delegate handler, string property)
		{
			lock (_dSubTable.SyncRoot)
			{
				try
				{
					string url = ubInfo.Url;
					
					if (ubInfo.Type == IODataType.IOUnit)
					{
						url = this.CreateSubscriptionTag(ubInfo.Url, property);
					}

					IOEventData dSub = (IOEventData)_dSubTable[url];

					if (dSub == null)
					{
						EventServerHandler message = null;

						switch (ubInfo.Type)
						{
							case IODataType.IOUnit:
								message = new EventServerHandler(this.OnUnitChange);
								break;

							case IODataType.IOBus:
								message = new EventServerHandler(this.OnBusChange);
								break;

							default:
								// For other types only the property changes and no callback is
								// chosen, so the next step throws ArgumentException.
								property = _STATE_AND_VALUE;
								break;
						}
						
						DataSubscription ds = null;
						if (message != null)
							ds = new DataSubscription(url, property, "", true, message, 0u);
						else
							throw new ArgumentException(" Subscriber is not of type IOUnit or IOBus! ");
						_eServer.Subscribe(ref ds);

						dSub = new IOEventData(ds, ubInfo);

						_dSubTable.Add(url, dSub);
						dSub.Handler = Delegate.Combine(dSub.Handler, handler);
					}
					else
						dSub.Handler = Delegate.Combine(dSub.Handler, handler);
				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "SubscribeIOUnitOrBus", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "SubscribeIOUnitOrBus", SysEx);
				}
			}
		}

		#endregion

		#region UnSubscription
		/// <summary>
		/// Removes one handler. When none remain, the event-server subscription is cancelled and
		/// the table entry removed.
		/// </summary>
		public void UnSubscribeSignal(IODataInfo signalInfo, IOSignalChangeHandler handler)
		{
			lock (_dSubTable.SyncRoot)
			{
				try
				{
					IOEventData dSub = (IOEventData)_dSubTable[signalInfo.Url];

					if (dSub != null)
					{
						dSub.Handler = (IOSignalChangeHandler)Delegate.Remove(dSub.Handler, handler);

						if (dSub.Handler == null)
						{
							_eServer.Unsubscribe(dSub.DSub);
							_dSubTable.Remove(signalInfo.Url);
						}
					}
					else
						DclConsole.WriteLine("[Dcl.IOSystem] Error: Not possible to unsubscribe from {0}", signalInfo.Name);
				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "UnSubscribeSignal", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "UnSubscribeSignal", SysEx);
				}
			}
		}

		public void UnSubscribeIOUnit(IODataInfo unitInfo, IOUnitChangeHandler handler)
		{
			try
			{
				this.UnSubscribeIOUnitOrBus(unitInfo, handler, _STATE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "UnSubscribeIOUnit", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "UnSubscribeIOUnit", SysEx);
			}
		}

		public void UnSubscribeIOUnitBitmap(IODataInfo unitInfo, Delegate handler)
		{
			try
			{
				this.UnSubscribeIOUnitOrBus(unitInfo, handler,_STATE_AND_VALUE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "UnSubscribeIOUnitBitmap", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "UnSubscribeIOUnitBitmap", SysEx);
			}
		}

		public void UnSubscribeIOBus(IODataInfo busInfo, IOBusChangeHandler handler)
		{
			try
			{
				this.UnSubscribeIOUnitOrBus(busInfo, handler, _STATE);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "UnSubscribeIOBus", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "UnSubscribeIOBus", SysEx);
			}
		}

		private void UnSubscribeIOUnitOrBus(IODataInfo ubInfo, Delegate handler, string property)
		{
			lock (_dSubTable.SyncRoot)
			{
				try
				{
					// Units are looked up under Url plus "/" plus property and buses under the bare
					// Url, as they were stored at subscribe time.
					string url = (ubInfo.Type == IODataType.IOUnit) ? this.CreateSubscriptionTag(ubInfo.Url, property) : ubInfo.Url;

					IOEventData dSub = (IOEventData)_dSubTable[url];

					if (dSub != null)
					{
						// Delegate.Remove returns null once the last handler is gone, which
						// triggers the unsubscribe below.
						dSub.Handler = Delegate.Remove(dSub.Handler, handler);

						if (dSub.Handler == null)
						{
							_eServer.Unsubscribe(dSub.DSub);
							_dSubTable.Remove(url);
						}
					}
					else
						DclConsole.WriteLine("[Dcl.IOSystem] Error: Not possible to unsubscribe from {0}", ubInfo.Name);

				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "UnSubscribeIOUnitOrBus", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "UnSubscribeIOUnitOrBus", SysEx);
				}
			}
		}

		#endregion

		/// <summary>
		/// Builds the unit key; for example, 'X' and 'State' give 'X/State'. Subscribe and
		/// unsubscribe must pass the same property for the keys to match.
		/// </summary>
		private string CreateSubscriptionTag(string unitUrl, string property)
		{
			try
			{
				return (unitUrl + '/' + property);
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "CreateSubscriptionTag", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "CreateSubscriptionTag", SysEx);
			}

			return string.Empty;
		}

		/// <summary>
		/// Cancels every subscription and clears its handlers before emptying the table. If one
		/// Unsubscribe throws, the table is not cleared.
		/// </summary>
		public void UnSubscribeAll()
		{
			lock (_dSubTable.SyncRoot)
			{
				try
				{
					foreach (IOEventData dSub in _dSubTable.Values)
					{
						_eServer.Unsubscribe(dSub.DSub);
						dSub.Handler = null;
					}
					_dSubTable.Clear();
				}
				catch(DRAVEVIO.Robotics.GeneralException GenEx)
				{
					ExceptionHelp.ReThrowException(this, "UnSubscribeAll", GenEx);
				}
				catch(System.Exception SysEx)
				{
					ExceptionHelp.GenerateException(this, "UnSubscribeAll", SysEx);
				}
			}
		}

		/// <summary>
		/// Keyed by the IOSYSTEM URL and subscribed on State. Handlers are combined, and
		/// OnIOSystemChange later calls them as IOSystemHandler with the raw message.
		/// </summary>
		public void SubscribeIOSystem(Delegate handler)
		{
			try
			{
				lock (_dSubTable.SyncRoot)
				{
					try
					{
						string url = String.Format("{0}/IOSYSTEM", DclBase.ControllerUrl);
						IODataInfo ubInfo = new IODataInfo(url, "IOSystem", IODataType.IOSystemOutput);

						IOEventData dSub = (IOEventData)_dSubTable[url];

						if (dSub == null)
						{
							EventServerHandler message = null;

							message = new EventServerHandler(this.OnIOSystemChange);

							string property = _STATE;
							DataSubscription ds = null;
							if (message != null)
								ds = new DataSubscription(url, property, "", true, message, 0u);
							else
								throw new ArgumentException(" Subscriber is not of SubscribeIOSystem! ");
							_eServer.Subscribe(ref ds);

							dSub = new IOEventData(ds, ubInfo);

							_dSubTable.Add(url, dSub);
							dSub.Handler = Delegate.Combine(dSub.Handler, handler);
						}
						else
							dSub.Handler = Delegate.Combine(dSub.Handler, handler);
					}
					catch(DRAVEVIO.Robotics.GeneralException GenEx)
					{
						ExceptionHelp.ReThrowException(this, "SubscribeIOSystem", GenEx);
					}
					catch(System.Exception SysEx)
					{
						ExceptionHelp.GenerateException(this, "SubscribeIOSystem", SysEx);
					}
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "SubscribeIOSystem", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "SubscribeIOSystem", SysEx);
			}
		}
		#endregion

		#region EventHandler(s)
		/// <summary>
		/// The lock is held only for the table lookup, not while handlers run. Six '/' fields are
		/// expected: field 1 is the blocked flag, the second-to-last field the value and the last
		/// field the quality.
		/// </summary>
		private void OnSignalChange(EventServerMsg evtMsg)
		{
			try
			{
				IOEventData dSub;
				lock (_dSubTable.SyncRoot)
					dSub = (IOEventData)_dSubTable[evtMsg.Url];

				if (dSub != null)
				{
					double val = 0;
					string[] str = evtMsg.Data.Split('/');
					if (str.Length != 6)
						DclConsole.WriteLine("[Dcl.OSystem] Warning: Signal Change Event expecting '-Value [A/D]/%c/%lx/%lx/%lu/%u' and received '{0}'", evtMsg.Data);

					string sValue = str[str.Length - 2];

					// Digital and group values parse with the current culture and analog values
					// with invariant culture. Any other filter reports 0.
					if (IOSignalData.CheckFilter(dSub.SignalInfo.FilterType, IOFilterType.Digital) || IOSignalData.CheckFilter(dSub.SignalInfo.FilterType, IOFilterType.Group))
						val = double.Parse(sValue);
					else if (IOSignalData.CheckFilter(dSub.SignalInfo.FilterType, IOFilterType.Analog))
						val = double.Parse(sValue, NumberFormatInfo.InvariantInfo);

					bool blocked = string.Compare(str[1], "b", true) == 0;
					string quality = str[str.Length - 1];

					IOData.Quality qua = (IOData.Quality)int.Parse(quality);

					IOSignalChangeEventArgs evtargs = new IOSignalChangeEventArgs(dSub.SignalInfo, new IOSignalState(val, blocked, qua));

					if (dSub.Handler != null)
						((IOSignalChangeHandler)dSub.Handler)(this, evtargs);

				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "OnSignalChange", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "OnSignalChange", SysEx);
			}
		}

		private void OnUnitChange(EventServerMsg evtMsg)
		{
			try
			{				
				IOEventData dSub;
				lock (_dSubTable.SyncRoot)
					dSub = (IOEventData)_dSubTable[evtMsg.Url];
				
				if (dSub != null)
				{
					// Length 10 is the expected '-Value x/y' shape; any other length only produces
					// a warning.
					if (evtMsg.Data.Length != 10)
						DclConsole.WriteLine("[Dcl.OSystem] Warning: Signal Change Event expecting '-Value [LogicalState]/[PhysicalState]' and received '{0}'", evtMsg.Data);

					// Drops the seven-character '-Value ' prefix. For example, '-Value u/r' gives
					// logical 'u' (Enabled) and physical 'r' (Running).
					string[] temp = evtMsg.Data.Remove(0,7).Split("/".ToCharArray());

					IOUnitLogicalState logState;
					switch (temp[0])
					{
						case "u":
							logState = IOUnitLogicalState.Enabled;
							break;

						case "b":
							logState = IOUnitLogicalState.Disabled;
							break;

						default:
							logState = IOUnitLogicalState.Unknown;
							break;
					}

					IOUnitPhysicalState phyState;
					switch (temp[1])
					{
						case "d":
							phyState = IOUnitPhysicalState.Deactivated;
							break;

						case "r":
							phyState = IOUnitPhysicalState.Running;
							break;

						case "e":
							phyState = IOUnitPhysicalState.Error;
							break;

						case "u":
							phyState = IOUnitPhysicalState.Unconnected;
							break;

						case "f":
							phyState = IOUnitPhysicalState.Unconfigured;
							break;

						case "s":
							phyState = IOUnitPhysicalState.Startup;
							break;

						case "i":
							phyState = IOUnitPhysicalState.Init;
							break;

						default:
							phyState = IOUnitPhysicalState.Unknown;
							break;
					}

					IOSUnitChangeEventArgs evtargs = new IOSUnitChangeEventArgs(dSub.SignalInfo, new IOUnitState(logState, phyState));

					if (dSub.Handler != null)
						((IOUnitChangeHandler)dSub.Handler)(this, evtargs);

				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "OnUnitChange", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "OnUnitChange", SysEx);
			}
		}

		private void OnBusChange(EventServerMsg evtMsg)
		{
			try
			{
				IOEventData dSub;
				lock (_dSubTable.SyncRoot)
					dSub = (IOEventData)_dSubTable[evtMsg.Url];

				if (dSub != null)
				{
					if (evtMsg.Data.Length != 10)
						DclConsole.WriteLine("[Dcl.OSystem] Warning: Signal Change Event expecting '-Value [LogicalState]/[PhysicalState]' and received '{0}'", evtMsg.Data);

					// Same parsing as for units; for example, '-Value b/h' gives Stopped and
					// Halted.
					string[] temp = evtMsg.Data.Remove(0,7).Split("/".ToCharArray());

					IOBusLogicalState logState;
					switch (temp[0])
					{
						case "u":
							logState = IOBusLogicalState.Started;
							break;

						case "b":
							logState = IOBusLogicalState.Stopped;
							break;

						default:
							logState = IOBusLogicalState.Unknown;
							break;
					}

					IOBusPhysicalState phyState;
					switch (temp[1])
					{
						case "e":
							phyState = IOBusPhysicalState.Error;
							break;

						case "h":
							phyState = IOBusPhysicalState.Halted;
							break;

						case "i":
							phyState = IOBusPhysicalState.Init;
							break;

						case "r":
							phyState = IOBusPhysicalState.Running;
							break;

						case "s":
							phyState = IOBusPhysicalState.Startup;
							break;

						default:
							phyState = IOBusPhysicalState.Unknown;
							break;
					}

					IOBusChangeEventArgs evtargs = new IOBusChangeEventArgs(dSub.SignalInfo, new IOBusState(logState, phyState));

					if (dSub.Handler != null)
						((IOBusChangeHandler)dSub.Handler)(this, evtargs);

				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "OnBusChange", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "OnBusChange", SysEx);
			}
		}

		/// <summary>
		/// The message is not parsed; the handler receives it as delivered.
		/// </summary>
		private void OnIOSystemChange(EventServerMsg msg)
		{
			try
			{
				IOEventData dSub;
				
				lock (_dSubTable.SyncRoot)
					dSub = (IOEventData)_dSubTable[msg.Url];

				if (dSub != null && dSub.Handler != null)
				{
					 ((IOSystemHandler)dSub.Handler)(msg);
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException GenEx)
			{
				ExceptionHelp.ReThrowException(this, "OnIOSystemChange", GenEx);
			}
			catch(System.Exception SysEx)
			{
				ExceptionHelp.GenerateException(this, "OnIOSystemChange", SysEx);
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Explicit interface route to the base Dispose().
		/// </summary>
		void IDisposable.Dispose()
		{
			this.Dispose();
		}
		#endregion
		#endregion

		/// <summary>
		/// Table entry for one event-server subscription: the subscription to cancel, the info
		/// reported to handlers, and the combined handler delegate. The delegate's concrete type
		/// depends on which Subscribe method created the entry.
		/// </summary>
		class IOEventData : FPBase
		{
			private DataSubscription _dSub;
			private IODataInfo _signalInfo;

			public IODataInfo SignalInfo
			{
				get{return _signalInfo;}
			}

			public DataSubscription DSub
			{
				get{return _dSub;}
			}

			public Delegate Handler;

			public IOEventData(DataSubscription dSub, IODataInfo signalInfo)
			{
				_dSub = dSub;
				_signalInfo = signalInfo;
			}
		}
	}
}

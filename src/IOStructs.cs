using System;
using System.Collections.Generic;
using System.Collections; // For Sorter
using DRAVEVIO.Robotics;


namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Defines an IOBus and its state
	/// </summary>
	public struct IOBus
	{
		public String Name;
		public String Type;
		public IOBusLogicalState LogicalState;
		public IOBusPhysicalState PhysicalState;
		public IOAccessLevels AccessLevel;

		private IOBus(IOBus bus)
		{
			Name = bus.Name;
			Type = bus.Type;
			LogicalState = bus.LogicalState;
			PhysicalState = bus.PhysicalState;
			AccessLevel = bus.AccessLevel;
		}
	}

	/// <summary>
	/// Result of an automatic configuration of an IO bus
	/// </summary>
	public class RobIOBusAutoConfigurationResult
	{
		/// <summary>The network that was configured</summary>
		public string Network;
		/// <summary>The action taken by the client</summary>
		public RobIOBusAutoConfigurationClientAction Action;
		/// <summary>True if the configuration succeeded</summary>
		public bool Success;
	}

	/// <summary>
	/// Defines an IODataInfo class, which contains information about the url and type of the IO object
	/// </summary>
	public class IODataInfo
	{
		/// <summary>
		/// Identity of an I/O item is its full URL, used by both Equals and GetHashCode.
		/// </summary>
		private string _name; 
		private IODataType _type;
		private string _url;
		private string _configType;
		internal IOFilterType _filterType;
		/// <summary>
		/// The name of the IO item (without URL)
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// The URL to the IO item
		/// </summary>
		public string Url { get { return _url; } }
		/// <summary>
		/// The IO item type
		/// </summary>
		public IODataType Type { get { return _type; } }
		/// <summary>
		/// Gets the signal nature of a signal, input or output
		/// </summary>
		public IOFilterType FilterType
		{
			get { return _filterType; }
		}

		/// <summary>
		/// Computed on first read and cached; an unknown type caches an empty string.
		/// </summary>
		internal string ConfigType
		{
			get 
			{
				if (_configType == null)
					_configType = GetConfigType(_type);

				return _configType;			
			}
		}

		/// <summary>
		/// normal constructor
		/// </summary>
		/// <param name="url">The url of the IO item</param>
		/// <param name="name">The name of the IO item</param>
		/// <param name="type">The type</param>
		internal IODataInfo(string url, string name, IODataType type)
		{
			_name = name;
			_type = type;
			// The URL is the parent URL joined to the name with a slash, e.g. "ctrl/bus1" plus
			// "unit2" gives "ctrl/bus1/unit2".
			_url = string.Format("{0}/{1}", url, name);
			_filterType = IOFilterType.None;
			_configType = null;
		}
		/// <summary>
		/// constructor used by filter
		/// </summary>
		/// <param name="url"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="filterType"></param>
		public IODataInfo(string url, string name, IODataType type, IOFilterType filterType)
		{
			_name = name;
			_type = type;
			_url = string.Format("{0}/{1}", url, name);
			_filterType = filterType;
			_configType = null;
		}
		/// <summary>
		/// constructor for inherited classes
		/// </summary>
		public IODataInfo()
		{
			_name = null;
			// The parameterless constructor defaults to IOUnit with a null URL and name.
			_type = IODataType.IOUnit; 
			_url = null;
			_configType = null;
			_filterType = IOFilterType.None;
		}

		/// <summary>
		/// Maps an item type to its configuration domain name; any other type yields an empty
		/// string.
		/// </summary>
		internal static string GetConfigType(IODataType dataType)
		{
			switch (dataType)
			{
				case IODataType.IOBus: return "EIO_BUS";
				case IODataType.IOUnit: return "EIO_UNIT";
				case IODataType.IOSignal: return "EIO_SIGNAL";
				case IODataType.IOCrossConnection: return "EIO_CROSS";
				case IODataType.IOSystemInput: return "SYSSIG_IN";
				case IODataType.IOSystemOutput: return "SYSSIG_OUT";
				default: return "";
			}
		}
		/// <summary>
		/// Compares the IODatainfo to the specified object.
		/// </summary>
		/// <param name="obj">The object to compare against</param>
		/// <returns>True if the objects are the same</returns>
		/// <remarks>The objects are compared by address.</remarks>
		public override bool Equals(object obj)
		{
			// Two infos are equal when they are the same object or have equal URLs, whatever the
			// name, type or filter.
			try
			{
				if (!(obj is IODataInfo))
					return false;
				bool bRetVal = base.Equals(obj);
				if (!bRetVal)
					bRetVal = (_url == ((IODataInfo)obj)._url);
				return bRetVal;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Equals", ex);
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException(this, "Equals", ee);
			}	
			return false;
		}

		/// <summary>
		/// Get hash code for the object.
		/// </summary>
		/// <returns>Hash code for the object.</returns>
		public override int GetHashCode()
		{
			try
			{
				// Hashes the URL alone to stay consistent with Equals; a null URL hashes to zero.
				return (_url == null) ? 0 : _url.GetHashCode();
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetHashCode", ex);
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException(this, "GetHashCode", ee);
			}	
			return -1;
		}
	}

	/// <summary>
	/// Defines an IO signal state, or signal value
	/// </summary>
	public class IOSignalState
	{
		private double _value;
		private bool _blocked;
		private IOData.Quality _quality;
		/// <summary>The signal value</summary>
		public double Value
		{
			get { return _value; }
		}
		/// <summary>The signal blocated state</summary>
		public bool Blocked
		{
			get { return _blocked; }
		}
		/// <summary>The signal quality</summary>
		public IOData.Quality Quality
		{
			get { return _quality; }

		}

		internal IOSignalState(double value, bool blocked, IOData.Quality quality)
		{
			_value = value;
			_blocked = blocked;
			_quality = quality;
		}

		/// <summary>
		/// Default state before any read: value 0, not blocked, quality Unknown.
		/// </summary>
		internal IOSignalState()
		{
			_value = 0;
			_blocked = false;
			_quality = IOData.Quality.Unknown;
		}
	}

	/// <summary>
	/// Defines an IO unit state
	/// </summary>
	public struct IOUnitState
	{
		private IOUnitLogicalState _logicalState;
		private IOUnitPhysicalState _physicalState;
		/// <summary>The logical state of the unit</summary>
		public IOUnitLogicalState LogicalState { get { return _logicalState; } }
		/// <summary>The physical state of the unit</summary>
		public IOUnitPhysicalState PhysicalState { get { return _physicalState; } }

		internal IOUnitState(IOUnitLogicalState lState, IOUnitPhysicalState pState)
		{
			_logicalState = lState;
			_physicalState = pState;
		}
	}

	/// <summary>
	/// Defines an IO bus state
	/// </summary>
	public struct IOBusState
	{
		private IOBusLogicalState _logicalState;
		private IOBusPhysicalState _physicalState;
		/// <summary>The logical state of the bus</summary>
		public IOBusLogicalState LogicalState { get { return _logicalState; } }
		/// <summary>The physical state of the bus</summary>
		public IOBusPhysicalState PhysicalState { get { return _physicalState; } }
		
		internal IOBusState(IOBusLogicalState lState, IOBusPhysicalState pState)
		{
			_logicalState = lState;
			_physicalState = pState;
		}
	}

	/// <summary>
	/// DataInfo Collection. It is a collection of IODataInfo
	/// </summary>
	public class IODataInfoCollection : List<IODataInfo>
	{		
		/// <summary>
		/// default constructor
		/// </summary>
		public IODataInfoCollection():base()
		{;}

		/// <summary>
		/// constructor to Provide dataInfoCollection with predefined initial capacity
		/// </summary>
		/// <param name="capacity">The size of the intial capacity</param>
		public IODataInfoCollection(int capacity) : base(capacity)
		{;}
		/// <summary>
		/// constructor from an already existing IODataInfoCollection
		/// </summary>
		/// <param name="col">The IODataInfoCollection to copy</param>
		public IODataInfoCollection(IODataInfoCollection col) : base(col)
		{;}
	
		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		/// <param name="item"></param>
		public void Add(IODataInfo item)
		{
			// A library exception is rethrown as is; any other is wrapped by the exception helper.
			try
			{
				base.Add(item);
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Add", ex);
			}
			catch (Exception ee)
			{
				ExceptionHelp.GenerateException(this, "Add", ee);
			}	
		}
        
		/// <summary>
		/// Get or set a IODataInfo on specified index.
		/// </summary>
		public IODataInfo this[int index]
		{
			get { return base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Sorts the collection by Name
		/// </summary>
		public void SortByName()
		{
			try
			{
				// Orders by Name ignoring case using the current culture; a null name compares as
				// smaller than any string.
				this.Sort(new IODataInfoSortByNameClass());
			}
			catch (Exception ee)
			{
				ExceptionHelp.ReThrowException(this, "Sort", ee);
			}
		}

		/// <summary>
		/// A helper Class for sorting the IODataInfoCollection collection.
		/// </summary>
		class IODataInfoSortByNameClass : IComparer, IComparer<IODataInfo>
		{
			/// <summary>
			/// A <see cref="T:IODataInfoCollection"/> element compare function.
			/// </summary>
			#region IComparer
			/// <summary>
			/// Compares two objects not of the same type.
			/// </summary>
			/// <param name="x">An 'object' </param>
			/// <param name="y">An 'object' </param>
			/// <returns> 0 : if they are equal, -1 : if x less than y, 1: if y less than x</returns>
			int IComparer.Compare(object x, object y)
			{
				try
				{
					// A cast or compare failure is traced and the pair is treated as equal rather
					// than aborting the sort.
					return (new CaseInsensitiveComparer().Compare(((IODataInfo)x).Name, ((IODataInfo)y).Name));
				}
				catch (Exception sEx)
				{
					ExceptionHelp.TraceHandledSystemExceptions(this, "Compare", sEx);
				}
				return 0;
			}
			#endregion

			#region IComparer<IODataInfo>
			/// <summary>
			/// Compares two IODataInfos
			/// </summary>
			/// <param name="x">an IODataInfo </param>
			/// <param name="y">an IODataInfo </param>
			/// <returns> 0 : if they are equal, -1 : if x less than y, 1: if y less than x</returns>
			int IComparer<IODataInfo>.Compare(IODataInfo x, IODataInfo y)
			{
				try
				{
					// Returning 0 on failure keeps List.Sort running instead of propagating the
					// exception.
					return (new CaseInsensitiveComparer().Compare(x.Name, y.Name));
				}
				catch (Exception sEx)
				{
					ExceptionHelp.TraceHandledSystemExceptions(this, "Compare<IODataInfo>", sEx);
				}
				return 0;
			}
			#endregion
		}
	} // class
}

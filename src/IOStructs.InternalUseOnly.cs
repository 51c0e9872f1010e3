using System.Runtime;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// <b>Internal use only.</b>
	/// IODataInfo for an AliasIO
	/// </summary>
	/// <remarks> Used in Access Levels, and its used to do a IO-search,
	/// normally we do not want to have any support for IO- search related
	/// context such as the connenctions to the IODataInfo...</remarks>
	internal class AliasIOInfo : IODataInfo
	{
		private string _alias;
		private string _taskName;
		public AliasIOInfo(string url, string alias, string name, IOFilterType type, string task):
			base(url, name, IODataType.IOSignal, type)
        {
			_alias = alias;
			_taskName = task;
		}
		/// <summary>
		/// The alias name
		/// </summary>
		public string AliasName
		{
			get { return _alias; }
		}
		/// <summary>
		/// The taskname context.
		/// </summary>
		public string TaskName
		{
			get { return _taskName; }
		}
	}
	/// <summary>
	/// <b>Internal use only.</b>
	/// IODataInfo for an IOSignal. 
	/// </summary>

	internal class IOSignalInfo : IODataInfo
	{
		/// <summary>
		/// False until State is set; the constructors always set State, so this is true right after
		/// construction.
		/// </summary>
		bool _stateSet; // marked if a read has been done
		IOSignalState _state;
		public bool StateSet { get { return _stateSet; } }
		public IOSignalState State
		{
			get { return _state; }
			set 
			{
				_state = value;
				_stateSet = true;
			}
		}
		public IOSignalInfo(IODataInfo info) :
			this(info, new IOSignalState())
		{ 
		}
		/// <summary>
		/// Takes URL, name and filter type from info; the parent URL is info.Url without the name.
		/// </summary>
		public IOSignalInfo(IODataInfo info, IOSignalState state) :
			this(info.Url.Remove(info.Url.Length - info.Name.Length - 1), info.Name, info.FilterType, state)
		{ }
		/// <summary>
		/// Creates an instance of a IOSignal
		/// </summary>
		/// <param name="url">The url name of the signal</param>
		/// <param name="type">The signal type</param>
		/// <param name="name">The name of the signal</param>
		/// <param name="state">The initial signal state</param>
		public IOSignalInfo(string url, string name, IOFilterType type, IOSignalState state) :
			base(url, name, IODataType.IOSignal, type)
		{
			State = state;
		}
	}
}

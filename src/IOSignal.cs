using System;
using System.Runtime;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// <b>IOSignal</b> construtor
	/// </summary>
	public class IOSignal
	{
		//
		// Private members
		//
		private IOSignalType _type;
		private String _name;
		private String _value;
		//
		// Construcors
		//
		/// <summary>
		/// Constructor for an IOSignal. <b>Note:</b>This constructor kan only be used by RobAPI.
		/// </summary>
		/// <param name="name">The name on the signal</param>
		/// <param name="type">The type of the signal (IOSignalType)</param>
		/// <param name="value">The value of the signal</param>
		internal IOSignal(String name, IOSignalType type, String value)
		{
			_type = type;
			_name = name;
			_value = value;
		}

		//
		// Accessors
		//
		/// <summary>The name of the signal</summary>
		public String Name
		{
			get { return _name; }
		}
		/// <summary>The type of the signal</summary>
		public IOSignalType Type
		{
			get { return _type; }
		}
		/// <summary>The value of the signal</summary>
		public String Value
		{
			get { return _value; }
		}
	}
}

using System;
using Internal = DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Structure of data values for an unit
	/// </summary>
	public struct IOUnit
	{
		/// <summary>
		/// Name of unit
		/// </summary>
		public string Name;

		/// <summary>
		/// Type of unit
		/// </summary>
		public string Type;

		/// <summary>
		/// Bus name of unit
		/// </summary>
		public string Bus;

		/// <summary>
		/// Address of unit
		/// </summary>
		public string Address;

		/// <summary>
		/// Logical state of unit
		/// </summary>
		public IOUnitLogicalState LogicalState;

		/// <summary>
		/// Physical state of unit
		/// </summary>
		public IOUnitPhysicalState PhysicalState;

		/// <summary>
		/// Access level
		/// </summary>
		public IOAccessLevels AccessLevel;

		/// <summary>
		/// Copies the values of another IOUnit structure.
		/// </summary>
		private IOUnit(IOUnit data)
		{
			// Init...
			this.Name = data.Name;
			// Every field is copied one by one, so a field added to this struct must also be
			// copied here, or copies made through this constructor will keep that field at its
			// default value.
			this.Type = data.Type;
			this.Bus = data.Bus;
			this.Address = data.Address;
			this.LogicalState = data.LogicalState;
			this.PhysicalState = data.PhysicalState;
			this.AccessLevel = data.AccessLevel;
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Configuration types.
	/// </summary>
	public enum IOConfigurationType
	{
		/// <summary>
		/// Runtime configuration.
		/// </summary>
		Runtime		= 1,

		/// <summary>
		/// General configuration.
		/// </summary>
		General		= 2
	}
}

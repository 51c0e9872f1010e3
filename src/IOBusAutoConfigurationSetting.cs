namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Specifies the way bus units,bits, and groups are automatically configured during startup.
	/// Each bus can register different methods of auto-configuration.
	/// </summary>
	public enum RobIOBusAutoConfigurationType
	{

		/// <summary>
		/// Auto configure units only.
		/// <I>Default value.</I>
		/// </summary>
		OnlyUnits		 = 0,

		/// <summary>
		/// Auto configure signals of type bit only.
		/// </summary>
		OnlyBits		 = 1,

		/// <summary>
		/// Auto configure signals of type group only.
		/// </summary>
		OnlyGroups		 = 2,

		/// <summary>
		/// Auto configure signals of type bit and group.
		/// </summary>
		BitsAndGroups	 = 3,

		/// <summary>
		/// Auto wizard.
		/// </summary>
		OnlyScan		 = 4
	}

	/// <summary>
	/// Enumerium for client auto configuration.
	/// </summary>
    public enum RobIOBusAutoConfigurationClientAction
    {
        /// <summary>
        /// No action taken.
        /// </summary>
        None = 0,

        /// <summary>
        /// Inform user of a warning.
        /// </summary>
        Inform = 1,

        /// <summary>
        /// Inform user of a warning and restart after dialog.
        /// </summary>
        Restart = 2,
    }
}

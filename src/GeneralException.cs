using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// Return codes of the controller's API that the library names.
	/// </summary>
	public enum ReturnCodeRobAPI
	{
		/// <summary>
		/// The call succeeded.
		/// </summary>
		OK = 0,

		/// <summary>
		/// The search criteria matched more than one object where one was expected.
		/// </summary>
		SearchInfoNotUnique = -1073445874
	}

	/// <summary>
	/// The exception the library raises; its HResult is the controller's return code.
	/// </summary>
	[Serializable]
	public class GeneralException : Exception
	{
		/// <summary>
		/// Creates an exception with the controller's return code and text.
		/// </summary>
		/// <param name="message">The text of the error</param>
		/// <param name="code">The return code, kept as HResult</param>
		/// <param name="inner">The exception that caused this one, or null</param>
		public GeneralException(string message, int code, Exception inner) : base(message, inner)
		{
			this.HResult = code;
		}
	}
}

using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base of the library's own data carriers.
	/// </summary>
	public abstract class FPBase
	{
		/// <summary>
		/// Creates a carrier.
		/// </summary>
		protected FPBase()
		{
		}
	}

	/// <summary>
	/// Base of the library's event arguments.
	/// </summary>
	public class DclEventArgs : EventArgs
	{
	}

	/// <summary>
	/// An object on the controller, as the object browser lists it.
	/// </summary>
	public class RobObjectInfo
	{
		private string _name;
		private string _url;

		/// <summary>The name of the object (without URL)</summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>The URL of the object</summary>
		public string Url
		{
			get { return _url; }
		}

		internal RobObjectInfo(string parentUrl, string name)
		{
			_name = name;
			_url = parentUrl + "/" + name;
		}
	}
}

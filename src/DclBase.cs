using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base of the library's objects: the URL of the controller object and its lifetime.
	/// </summary>
	public class DclBase : IDisposable
	{
		//
		// Statics set by the start of a program
		//
		private static string _controllerUrl = string.Empty;
		private static UInt32 _clientID = 0;

		//
		// Private members
		//
		private string _url;
		private bool _isDisposed;

		/// <summary>
		/// The URL of the controller that the library talks to.
		/// </summary>
		public static string ControllerUrl
		{
			get { return _controllerUrl; }
			set { _controllerUrl = value; }
		}

		/// <summary>
		/// The id this client connects to the controller with.
		/// </summary>
		public static UInt32 ClientID
		{
			get { return _clientID; }
			set { _clientID = value; }
		}

		/// <summary>
		/// The URL of the object on the controller.
		/// </summary>
		public string Url
		{
			get { return _url; }
			protected set { _url = value; }
		}

		/// <summary>
		/// True once the object has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Creates an object with no URL.
		/// </summary>
		public DclBase()
		{
			_url = string.Empty;
			_isDisposed = false;
		}

		/// <summary>
		/// Releases an object that was not disposed.
		/// </summary>
		~DclBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the object; subclasses release their own parts first.
		/// </summary>
		/// <param name="disposing">True when called from Dispose, false from the finalizer</param>
		protected virtual void Dispose(bool disposing)
		{
			_isDisposed = true;
		}
	}
}

using System;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// IOdata is the parent class of all IO-Object handling classes.
	/// </summary>
	public abstract class IOData : DclBase , IDisposable
	{
		/// <summary> The quality of a signal value </summary>
		public enum Quality
		{
			/// <summary> Unknown quality </summary>
			Unknown = 0,
			/// <summary> Good quality </summary>
			Good,
			/// <summary> Bad quality </summary>
			Bad
		}
		//
		// Protected members
		//
		/// <summary>Information about the IO item</summary>
		protected IODataInfo _dataInfo;
		/// <summary>
		/// Handles to Dcl  
		/// </summary>
		internal static ObjectBrowser _oBrowser;
		/// <summary>
		/// Browser and command server are shared by all IOData instances and torn down when the
		/// last one is disposed.
		/// </summary>
		internal static CmdServer _cServer;
		private static int _refCount;
		private static object _refCountObj;
		//
		// Accessors
		//
		/// <summary>Information about the IO item</summary>
		protected IODataInfo DataInfo
		{
			get { return _dataInfo; }
		}

		/// <summary>
		/// IOData is a class, which implements the IO-Data, a prent used by all other derived classes
		/// </summary>
		/// <param name="dataInfo"></param>
		protected IOData(IODataInfo dataInfo)
		{
			_dataInfo = dataInfo;
			base.Url = dataInfo.Url ;
			// Increments the shared count under lock so concurrent constructors create the shared
			// objects only once.
			lock (_refCountObj)
			{
				try
				{
					_refCount++;
					if (_oBrowser == null)
					{
						_oBrowser = new ObjectBrowser();
					}

					if (_cServer == null)
					{
						_cServer = CmdServer.CreateCmdServer();
					}
				}
				catch (Exception ee)
				{
					ExceptionHelp.GenerateException("IOData.cs", "IOData", ee);
				}		
			}
		}
		//
		// IDispose
		//
		static IOData()
		{
			_oBrowser = null;
			_cServer = null;
			_refCount = 0;
			// Locking needs a reference type; the int is boxed once and that same box is used for
			// every lock.
			_refCountObj = _refCount; // shouldn't be necessary - a workaround because the CLS compatcheck give error CS0197 - when _refCountObj started out as an int an we try to lock it (as above).
		}

		/// <summary>
		/// Implements IDisposable Dispose.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Guarded so a second Dispose does not decrement the shared count again.
				if (IsDisposed == false)
				{
					try
					{
						lock (_refCountObj)
						{
							_refCount--;
							// Clamped at zero so extra disposals cannot drive the count negative
							// and delay a later teardown.
							if (_refCount <= 0)
							{
								_refCount = 0;

								if (_oBrowser != null)
								{
									_oBrowser.Dispose();
								}

								_oBrowser = null;

								if (_cServer != null)
								{
									_cServer.Dispose();
								}

								_cServer = null;
							}
						} // lock
					}
					finally
					{
						// In finally so base cleanup runs even when disposing the shared objects
						// throws.
						base.Dispose(disposing);		
					}
				} // IsDisposed

			}
			catch (Exception ee)
			{
				ExceptionHelp.HandleException(this, "Dispose", ee);
			}
		}

		void IDisposable.Dispose()
		{
			this.Dispose();
		}
	}
}

using System;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// IOBusData is a representation of an IOBus.
	/// </summary>
	public class IOBusData : IOData, IDisposable
	{		
		/// <summary>
		/// Constructor to create an IOBusData. 
		/// </summary>
		/// <param name="busInfo">IODataInfo for bus.</param>
		public IOBusData(IODataInfo busInfo) : base(busInfo)
		{
			try
			{
				// Rejects any info that is not a bus; the base constructor has already counted
				// this instance by then, so the catch below disposes it.
				if (busInfo.Type != IODataType.IOBus)
				{
					string msg = string.Format("[Dcl.IOSystem] Error: Unable to Init an IOBusData from IODataType '{0}'", busInfo.Type.ToString());
					DclConsole.WriteLine(msg);
					throw new ArgumentException(msg, "busInfo");
				}
			}
			catch (Exception ee)
			{
				Dispose();
				ExceptionHelp.GenerateException("IOBus.cs", "IOBusData", ee);
			}		
		}
		/// <summary>
		/// Read-Only property to get a collection containing the IOUnit(s) the controller I/O bus has configured.
		/// </summary>
		public IODataInfoCollection IOUnits
		{
			get
			{
				IODataInfoCollection dic = null;
				try
				{
					// To get configured I/O units.
					RobObjectInfo[] ioUnitObj;
					// The bus's children are listed through the shared browser and reported as
					// units under the bus URL.
					_oBrowser.GetChildren(this.Url, out ioUnitObj);

					// Add the returned I/O Unit to the data info collection.
					dic = new IODataInfoCollection(ioUnitObj.Length);
					foreach (RobObjectInfo ioUnitInfo in ioUnitObj)
					{
						dic.Add(new IODataInfo(this.Url, ioUnitInfo.Name, IODataType.IOUnit));
					}
				}
				catch (DRAVEVIO.Robotics.GeneralException ex)
				{
					ExceptionHelp.ReThrowException(this, "IOUnits", ex);
				}
				catch (Exception ee)
				{
					ExceptionHelp.GenerateException(this, "IOUnits", ee);
				}	
				// Stays null if the browser call threw and the exception helper did not rethrow.
				return dic;
			} // get
			 
		} // property IOUnits
	} // class
}

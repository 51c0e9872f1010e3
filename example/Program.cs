using System;
using VirtualController;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Example
{
	/// <summary>
	/// The library's example: starts the virtual controller from a data file and uses its I/O
	/// system through IOSystem, IOBusData and IOUnitData.
	/// </summary>
	internal static class Program
	{
		private const string ControllerUrl = "/RobotController";

		/// <param name="args">The data file's path; the virtual controller's own by default</param>
		private static void Main(string[] args)
		{
			Controller.Start(ControllerUrl, (args.Length > 0) ? args[0] : Controller.DefaultDataFile);
			DclBase.ControllerUrl = ControllerUrl;
			try
			{
				using (IOSystem io = new IOSystem())
				{
					//
					// Buses and units with their states
					//
					foreach (IODataInfo bus in io.IOBuses)
					{
						Console.WriteLine("Bus {0}: {1}, {2}", bus.Name, io.GetIOBusLogicalState(bus), io.GetIOBusPhysicalState(bus));
						using (IOBusData busData = new IOBusData(bus))
						{
							foreach (IODataInfo unit in busData.IOUnits)
								Console.WriteLine("  Unit {0}: {1}, {2}", unit.Name, io.GetIOUnitLogicalState(unit), io.GetIOUnitPhysicalState(unit));
						}
					}

					//
					// Signals with their values
					//
					foreach (IODataInfo info in io.GetSignals(IOFilterType.None, true))
					{
						IOSignalState state = ((IOSignalInfo)info).State;
						Console.WriteLine("Signal {0} ({1}) = {2}, {3}{4}", info.Name, info.FilterType, state.Value, state.Quality, state.Blocked ? ", blocked" : "");
					}

					//
					// Write a digital output, read it back, and the change event it raised
					//
					IODataInfo signal = io.GetSignals(IOFilterType.Digital | IOFilterType.Output)[0];
					io.SubscribeSignal(signal, new IOSignalChangeHandler(OnSignalChange));
					double value;
					IOData.Quality quality;
					io.ReadSignal(signal, out value, out quality);
					io.WriteSignal(signal, (value == 0) ? 1 : 0);
					io.ReadSignal(signal, out value, out quality);
					Console.WriteLine("Read back {0} = {1}, {2}", signal.Name, value, quality);

					//
					// The output data of the signal's unit
					//
					string unitName;
					io.GetRuntimeAttribute(signal, "Unit", out unitName);
					foreach (IODataInfo unit in io.IOUnits)
					{
						if (unit.Name != unitName)
							continue;
						using (IOUnitData unitData = new IOUnitData(unit))
						{
							IOUnitData.UnitByteData[] bytes;
							unitData.ReadOutputData(out bytes);
							for (int i = 0; i < bytes.Length; i++)
								Console.WriteLine("Unit {0} output byte {1}: mask 0x{2:X2}, data 0x{3:X2}", unit.Name, i, bytes[i].Mask, bytes[i].Data);
						}
					}
				}
			}
			finally
			{
				Controller.Stop();
			}
		}

		private static void OnSignalChange(object sender, IOSignalChangeEventArgs e)
		{
			Console.WriteLine("Change event: {0} = {1}, {2}", e.SignalInfo.Name, e.NewSignalState.Value, e.NewSignalState.Quality);
		}
	}
}

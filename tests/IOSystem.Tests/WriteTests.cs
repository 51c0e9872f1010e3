/*
 * Checks writes and state changes made through IOSystem by reading them back: value writes with
 * range checks, inversion, pulses, blocking, bus start and unit enable and disable states, the
 * panel signals set by the motor-on call, and per-byte unit data read through IOUnitData. Read
 * keeps only the value from ReadSignal's state, so each check needs one assertion.
 */
using System.Threading;
using VirtualController;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	public class WriteTests : ControllerTest
	{
		private static double Read(IOSystem io, IODataInfo signal)
		{
			IOSignalState state;
			io.ReadSignal(signal, out state);
			return state.Value;
		}

		[Fact]
		public void WrittenValuesReadBackAndOutOfRangeValuesRaise()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo do1 = io.GetSignals("do1")[0];
				IODataInfo go1 = io.GetSignals("go1")[0];
				IODataInfo ao1 = io.GetSignals("ao1")[0];
				io.WriteSignal(do1, 5);
				// Writing 5 to a digital output reads back as 1.
				Assert.Equal(1, Read(io, do1));
				io.WriteSignal(go1, 255);
				// 255 is go1's maximum from SignalLimitsAndBits and is accepted.
				Assert.Equal(255, Read(io, go1));
				io.WriteSignal(ao1, -2.25);
				Assert.Equal(-2.25, Read(io, ao1));

				// Each invert flips the output, from 1 to 0 and back to 1.
				io.WriteSignalInvert(do1);
				Assert.Equal(0, Read(io, do1));
				io.WriteSignalInvert(do1);
				Assert.Equal(1, Read(io, do1));

				// 256 is one past go1's maximum and 10.5 is past ao1's 10; both raise
				// E_OUT_OF_RANGE. ao1 still reads -2.25, so a rejected write changes nothing.
				GeneralException e = Assert.Throws<GeneralException>(delegate { io.WriteSignal(go1, 256); });
				Assert.Equal(Controller.E_OUT_OF_RANGE, e.HResult);
				e = Assert.Throws<GeneralException>(delegate { io.WriteSignal(ao1, 10.5); });
				Assert.Equal(Controller.E_OUT_OF_RANGE, e.HResult);
				Assert.Equal(-2.25, Read(io, ao1));
			}
		}

		[Fact]
		public void PulseIsOneDuringThePulseAndBackAfter()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo do2 = io.GetSignals("do2")[0];
				// The output reads 1 right away, and the test waits 600 ms, twice the 300 ms
				// pulse, before expecting 0.
				io.WriteSignalPulse(do2, 300);
				Assert.Equal(1, Read(io, do2));
				Thread.Sleep(600);
				Assert.Equal(0, Read(io, do2));

				// Without a length, the pulse also ends within the 500 ms wait.
				io.WriteSignalPulse(do2);
				Assert.Equal(1, Read(io, do2));
				Thread.Sleep(500);
				Assert.Equal(0, Read(io, do2));
			}
		}

		[Fact]
		public void BlockSignalChangesTheBlockedState()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo do1 = io.GetSignals("do1")[0];
				io.BlockSignal(do1, true);
				IOSignalState state;
				io.ReadSignal(do1, out state);
				Assert.True(state.Blocked);
				Assert.True(io.GetSignalBlockedStatus(do1));
				io.BlockSignal(do1, false);
				Assert.False(io.GetSignalBlockedStatus(do1));
			}
		}

		[Fact]
		public void BusAndUnitStatesFollowStartEnableAndDisable()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo deviceNet = io.IOBuses[2];
				IODataInfo dnUnit = io.IOUnits[4];
				IODataInfo board10 = io.IOUnits[0];
				// DeviceNet1 starts stopped and halted with its unit unconnected; starting the bus
				// puts both the bus and the unit in Running.
				Assert.Equal(IOBusLogicalState.Stopped, io.GetIOBusLogicalState(deviceNet));
				Assert.Equal(IOBusPhysicalState.Halted, io.GetIOBusPhysicalState(deviceNet));
				Assert.Equal(IOUnitPhysicalState.Unconnected, io.GetIOUnitPhysicalState(dnUnit));
				io.StartIOBus(deviceNet);
				Assert.Equal(IOBusLogicalState.Started, io.GetIOBusLogicalState(deviceNet));
				Assert.Equal(IOBusPhysicalState.Running, io.GetIOBusPhysicalState(deviceNet));
				Assert.Equal(IOUnitPhysicalState.Running, io.GetIOUnitPhysicalState(dnUnit));

				// Disabling a unit sets it to Disabled and Deactivated, and enabling it brings
				// back Enabled and Running.
				io.DisableIOUnit(board10);
				Assert.Equal(IOUnitLogicalState.Disabled, io.GetIOUnitLogicalState(board10));
				Assert.Equal(IOUnitPhysicalState.Deactivated, io.GetIOUnitPhysicalState(board10));
				io.EnableIOUnit(board10);
				Assert.Equal(IOUnitLogicalState.Enabled, io.GetIOUnitLogicalState(board10));
				Assert.Equal(IOUnitPhysicalState.Running, io.GetIOUnitPhysicalState(board10));

				// Asking a bus for a unit state, or a unit for a bus state, raises
				// GeneralException.
				Assert.Throws<GeneralException>(delegate { io.GetIOUnitLogicalState(deviceNet); });
				Assert.Throws<GeneralException>(delegate { io.GetIOBusPhysicalState(board10); });
			}
		}

		[Fact]
		public void YuMiMotorOnRaisesThePanelSignals()
		{
			using (IOSystem io = new IOSystem())
			{
				Assert.Equal("VP_MODEKEY", io.Ios_VP_MODEKEY.Name);
				// Passing true sets VP_MOTOPB and clears VP_ENABLE; passing false sets both.
				io.YuMiMotorOn(true);
				Assert.Equal(1, Read(io, io.Ios_VP_MOTOPB));
				Assert.Equal(0, Read(io, io.Ios_VP_ENABLE));
				io.YuMiMotorOn(false);
				Assert.Equal(1, Read(io, io.Ios_VP_MOTOPB));
				Assert.Equal(1, Read(io, io.Ios_VP_ENABLE));
			}
		}

		[Fact]
		public void UnitDataGivesMaskAndDataPerByte()
		{
			using (IOSystem io = new IOSystem())
			{
				// Setting do3 to 1 shows up as data 4 in board10's first output byte (1 shifted
				// left by 2), and unpacking that byte gives 1 at index 2.
				io.WriteSignal(io.GetSignals("do3")[0], 1);
				using (IOUnitData board10 = new IOUnitData(io.IOUnits[0]))
				{
					IOUnitData.UnitByteData[] output;
					board10.ReadOutputData(out output);
					// Ten output bytes: a full byte has mask 0xFF, a byte with mask 3 unpacks to
					// two values, one for each mask bit, and output[5] has mask 0.
					Assert.Equal(10, output.Length);
					Assert.Equal(0xFF, output[0].Mask);
					Assert.Equal(4, output[0].Data);
					Assert.Equal(3, output[1].Mask);
					Assert.Equal(5, output[2].Data);
					Assert.Equal(0, output[5].Mask);
					Assert.Equal(0xFF, output[9].Mask);
					Assert.Equal(new int[] { 0, 0, 1, 0, 0, 0, 0, 0 }, board10.UnpackUnitByteData(output[0]));
					Assert.Equal(new int[] { 0, 0 }, board10.UnpackUnitByteData(output[1]));

					IOUnitData.UnitByteData[] input;
					board10.ReadInputData(out input);
					Assert.Equal(4, input.Length);
					// Four input bytes; the first has mask 15 and data 1.
					Assert.Equal(15, input[0].Mask);
					Assert.Equal(1, input[0].Data);
					Assert.Equal(12, input[2].Data);
				}
				using (IOUnitData board11 = new IOUnitData(io.IOUnits[2]))
				{
					IOUnitData.UnitByteData[] input;
					board11.ReadInputData(out input);
					// board11, which starts disabled, gives an empty input array.
					Assert.Empty(input);
				}
			}
		}
	}
}

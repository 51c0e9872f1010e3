/*
 * Tests the record-based searches. IOSystem.SearchBuses and SearchUnits return arrays of bus and
 * unit records filtered by method flags. AdaptIO.SearchSignals searches signals through a raw
 * client handle with one or two sets of criteria. The Search helper builds one
 * SignalSearchProperties, runs a single search and flattens the result into name:type text. The
 * AdaptIO test opens its own client with Connect and releases it in finally, because that path
 * does not go through IOSystem.
 */
using System;
using VirtualController;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	public class SearchTests : ControllerTest
	{
		[Fact]
		public void SearchBusesAndUnitsReturnTheMatchingRecords()
		{
			using (IOSystem io = new IOSystem())
			{
				IOBus[] buses;
				io.SearchBuses(BusSearchMethod.All, null, null, false, false, out buses);
				Assert.Equal("Virtual1,PROFINET,DeviceNet1", string.Join(",", Array.ConvertAll(buses, delegate(IOBus b) { return b.Name; })));
				// Records come back in controller order. DeviceNet1 reports DNET, stopped and
				// halted, while Virtual1 is running.
				Assert.Equal("DNET", buses[2].Type);
				Assert.Equal(IOBusLogicalState.Stopped, buses[2].LogicalState);
				Assert.Equal(IOBusPhysicalState.Halted, buses[2].PhysicalState);
				Assert.Equal(IOBusPhysicalState.Running, buses[0].PhysicalState);
				// ByName matches "profinet" to PROFINET, ignoring case.
				io.SearchBuses(BusSearchMethod.ByName, "profinet", null, false, false, out buses);
				Assert.Equal("PROFINET", buses[0].Name);
				io.SearchBuses(BusSearchMethod.ByType, null, "DNET", false, false, out buses);
				Assert.Equal("DeviceNet1", buses[0].Name);
				io.SearchBuses(BusSearchMethod.ByStatus, null, null, true, true, out buses);
				// With both status flags set, only the two running buses are returned and the
				// stopped DeviceNet1 is left out.
				Assert.Equal("Virtual1,PROFINET", string.Join(",", Array.ConvertAll(buses, delegate(IOBus b) { return b.Name; })));

				IOUnit[] units;
				io.SearchUnits(UnitSearchMethod.All, null, null, null, false, false, out units);
				Assert.Equal(5, units.Length);
				Assert.Equal(IOUnitPhysicalState.Unconnected, units[4].PhysicalState);
				// The flags combine as AND: panel is on Virtual1 but is not returned, so a unit
				// must be on Virtual1 and also of type d651. The record gives bus, address and
				// type as strings.
				io.SearchUnits(UnitSearchMethod.ByBus | UnitSearchMethod.ByType, null, "d651", "Virtual1", false, false, out units);
				Assert.Equal("board10,board11", string.Join(",", Array.ConvertAll(units, delegate(IOUnit u) { return u.Name; })));
				Assert.Equal("Virtual1", units[0].Bus);
				Assert.Equal("10", units[0].Address);
				Assert.Equal("d651", units[0].Type);
				io.SearchUnits(UnitSearchMethod.ByStatus, null, null, null, true, false, out units);
				// With the first status flag set, the search finds only board11, which starts
				// disabled and deactivated.
				Assert.Equal("board11", units[0].Name);
				Assert.Equal(IOUnitLogicalState.Disabled, units[0].LogicalState);
				Assert.Equal(IOUnitPhysicalState.Deactivated, units[0].PhysicalState);
				io.SearchUnits(UnitSearchMethod.ByName, "panel", null, null, false, true, out units);
				// With the last flag set, a ByName search for panel returns four of the five units
				// rather than panel alone.
				Assert.Equal(4, units.Length);

				// A failing search raises the client's last error text
				GeneralException e = Assert.Throws<GeneralException>(delegate { io.SearchUnits(UnitSearchMethod.ByBus, null, null, "nosuch", false, false, out units); });
				Assert.Equal("No bus nosuch to search the units of", e.Message);
				// The HResult is the controller's E_NOT_FOUND.
				Assert.Equal(Controller.E_NOT_FOUND, e.HResult);
			}
		}

		/// <summary>
		/// Starts from an empty array that SearchSignals replaces through ref, then joins name:type
		/// pairs; when nothing matches, the result is the empty string.
		/// </summary>
		private static string Search(int client, IOSystem.SignalSearchMethod method, string name, string unit, string bus, IOSystem.RobIOSignalType type, bool includeData)
		{
			IOSystem.SignalSearchProperties properties = new IOSystem.SignalSearchProperties();
			properties.Method = method;
			properties.Name = name;
			properties.Unit = unit;
			properties.Bus = bus;
			properties.Type = type;
			IOSignal[] signals = new IOSignal[0];
			AdaptIO.SearchSignals(client, properties, includeData, ref signals);
			return string.Join(",", Array.ConvertAll(signals, delegate(IOSignal s) { return s.Name + ":" + s.Type; }));
		}

		[Fact]
		public void AdaptIOSearchSignalsWithOneAndTwoSetsOfCriteria()
		{
			int client = -1;
			// Connect must return 0 and fill client; every search below and the Disconnect in
			// finally use that handle.
			Assert.Equal(0, AdaptIO.Connect(C + "/IOSYSTEM", 0, ref client));
			try
			{
				// The name search ignores case, so "AI1" finds ai1.
				Assert.Equal("ai1:AI", Search(client, IOSystem.SignalSearchMethod.Name, "AI1", null, null, 0, true));
				Assert.Equal("VP_MOTOPB:DO,VP_ENABLE:DO,VP_MODEKEY:DO,SafetyIn1:DI,SafetyOut1:DO,int_ready:DO", Search(client, IOSystem.SignalSearchMethod.Unit, null, "panel", null, 0, false));
				Assert.Equal("pn_di1:DI,pn_do1:DO", Search(client, IOSystem.SignalSearchMethod.Bus, null, null, "PROFINET", 0, false));
				// Type flags are ORed, so GI | GO returns both groups, with go1 before gi1.
				Assert.Equal("go1:GO,gi1:GI", Search(client, IOSystem.SignalSearchMethod.Type, null, null, null, IOSystem.RobIOSignalType.GI | IOSystem.RobIOSignalType.GO, false));
				Assert.Equal("", Search(client, IOSystem.SignalSearchMethod.Name, "nosuch", null, null, 0, false));

				IOSystem.SignalSearchProperties outputs = new IOSystem.SignalSearchProperties();
				outputs.Method = IOSystem.SignalSearchMethod.Type | IOSystem.SignalSearchMethod.Unit;
				outputs.Type = IOSystem.RobIOSignalType.DO;
				outputs.Unit = "panel";
				IOSystem.SignalSearchProperties notSafety = new IOSystem.SignalSearchProperties();
				notSafety.Method = IOSystem.SignalSearchMethod.Category;
				notSafety.Category = "Safety|Internal";
				notSafety.Inverted = true;
				IOSignal[] signals = new IOSignal[0];
				// Only signals that meet both sets are returned. Of the five panel DO signals
				// listed above, the second set, whose category pattern is marked Inverted, removes
				// SafetyOut1 and int_ready.
				AdaptIO.SearchSignals(client, outputs, notSafety, true, ref signals);
				Assert.Equal("VP_MOTOPB,VP_ENABLE,VP_MODEKEY", string.Join(",", Array.ConvertAll(signals, delegate(IOSignal s) { return s.Name; })));
				IOSystem.SignalSearchProperties onProfinet = new IOSystem.SignalSearchProperties();
				onProfinet.Method = IOSystem.SignalSearchMethod.Bus;
				onProfinet.Bus = "PROFINET";
				// Here the category set comes first, and the bus set narrows the result to the two
				// PROFINET signals.
				AdaptIO.SearchSignals(client, notSafety, onProfinet, false, ref signals);
				Assert.Equal("pn_di1,pn_do1", string.Join(",", Array.ConvertAll(signals, delegate(IOSignal s) { return s.Name; })));
			}
			finally
			{
				AdaptIO.Disconnect(client);
			}
		}
	}
}

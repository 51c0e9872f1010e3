/*
 * Tests how IOSystem and the per-object data classes share and release their controller
 * connection, how a failed connection is reported, and how the bus and unit lists are held until
 * they are refreshed. The assertions use Controller.ConnectedClients to see when a client is
 * opened or closed. RuleTests needs no controller and calls the exception wrapper and the enum
 * reply parser directly.
 */
using DRAVEVIO.Robotics.Dcl.Internal;
using VirtualController;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	public class ConnectionTests : ControllerTest
	{
		[Fact]
		public void IOSystemConnectsAndDisposeDisconnects()
		{
			IOSystem io = new IOSystem();
			// Constructing one IOSystem opens exactly one controller client.
			Assert.Equal(1, Controller.ConnectedClients);
			// Disposing another IOSystem leaves the lists this one returned
			IODataInfoCollection buses = io.IOBuses;
			IODataInfoCollection units = io.IOUnits;
			new IOSystem().Dispose();
			// The lists were taken before the second IOSystem was created and disposed, and they
			// still hold 3 buses and 5 units afterwards.
			Assert.Equal(3, buses.Count);
			Assert.Equal(5, units.Count);
			io.Dispose();
			// Disposing the last IOSystem closes its client.
			Assert.Equal(0, Controller.ConnectedClients);

			// Signal data objects share one IOSystem, released with the last of them
			IODataInfo do1 = new IODataInfo(C + "/IOSYSTEM/IOSIGNALS", "do1", IODataType.IOSignal, IOFilterType.Digital | IOFilterType.Output);
			// Both IOSignalData objects are built from the same hand-made info and share one
			// client. The count stays at 1 after the first Dispose and drops to 0 after the
			// second.
			IOSignalData first = new IOSignalData(do1);
			IOSignalData second = new IOSignalData(do1);
			Assert.Equal(1, Controller.ConnectedClients);
			first.Dispose();
			Assert.Equal(1, Controller.ConnectedClients);
			second.Dispose();
			Assert.Equal(0, Controller.ConnectedClients);
		}

		[Fact]
		public void ConnectingToNoControllerRaisesTheControllersText()
		{
			// With ControllerUrl set to a path where no controller runs, the constructor throws.
			// The message names the IOSYSTEM path built from that URL, and the HResult is the
			// controller's E_NO_CONTROLLER.
			DclBase.ControllerUrl = "/NoSuchController";
			GeneralException e = Assert.Throws<GeneralException>(delegate { new IOSystem(); });
			Assert.Equal("No controller answers at '/NoSuchController/IOSYSTEM'", e.Message);
			Assert.Equal(Controller.E_NO_CONTROLLER, e.HResult);

			// A failed connect keeps no share: the last Dispose still drops the lists
			DclBase.ControllerUrl = C;
			using (IOSystem io = new IOSystem())
				Assert.Equal(5, io.IOUnits.Count);
			string unit;
			// A unit added after the first IOSystem was disposed appears in the next one (6
			// instead of 5), so no unit list was kept across the failed attempt and the disposal.
			Controller.CreateCfgInstance(C + "/CONFIG/EIO/EIO_UNIT", out unit);
			Controller.WriteCfg(unit + "/Bus", "PROFINET");
			using (IOSystem io = new IOSystem())
				Assert.Equal(6, io.IOUnits.Count);

			Controller.Stop();
			// When the controller is stopped, the error text differs from the wrong-URL case.
			e = Assert.Throws<GeneralException>(delegate { new IOSystem(); });
			Assert.Equal("No virtual controller is running", e.Message);
		}

		[Fact]
		public void BusesAndUnitsAreListedAndReadAgainAfterRefresh()
		{
			using (IOSystem io = new IOSystem())
			{
				Assert.Equal("Virtual1,PROFINET,DeviceNet1", Names(io.IOBuses));
				Assert.Equal("board10,panel,board11,PN_Internal_Device,dn_unit", Names(io.IOUnits));
				// Buses and units come in controller order, and a unit's URL sits under its bus in
				// the IOSYSTEM tree; for example, panel is under Virtual1.
				Assert.Equal(C + "/IOSYSTEM/IOBUSES/Virtual1/panel", io.IOUnits[1].Url);
				// IOBusData lists only the units on its own bus.
				using (IOBusData bus = new IOBusData(io.IOBuses[1]))
					Assert.Equal("PN_Internal_Device", Names(bus.IOUnits));

				string unit;
				Controller.CreateCfgInstance(C + "/CONFIG/EIO/EIO_UNIT", out unit);
				Controller.WriteCfg(unit + "/Bus", "PROFINET");
				// The unit list is cached, so a unit configured on the second bus is missing until
				// RefreshUnits runs. After that, the bus data shows the unit under its generated
				// instance name.
				Assert.Equal(5, io.IOUnits.Count);
				io.RefreshUnits();
				Assert.Equal(6, io.IOUnits.Count);
				using (IOBusData bus = new IOBusData(io.IOBuses[1]))
					Assert.Equal("PN_Internal_Device,EIO_UNIT_1", Names(bus.IOUnits));
			}
		}
	}

	public class RuleTests
	{
		[Fact]
		public void WrappedControllerErrorKeepsItsCode()
		{
			GeneralException inner = new GeneralException("controller text", Controller.E_OUT_OF_RANGE, null);
			// GenerateException wraps the inner error but keeps its HResult, keeps the error
			// itself as InnerException, and puts the caller's type and method name into the
			// message.
			GeneralException e = Assert.Throws<GeneralException>(delegate { ExceptionHelp.GenerateException(this, "Write", inner); });
			Assert.Equal(Controller.E_OUT_OF_RANGE, e.HResult);
			Assert.Same(inner, e.InnerException);
			Assert.Contains("RuleTests.Write", e.Message);
		}

		[Fact]
		public void EnumParserSplitsItemsAndFieldsAndCountsThem()
		{
			// The parser expects three fields per item, split by ';', with a tab between items.
			CmdServerEnumParser parser = new CmdServerEnumParser(3, ';', '\t');
			System.Collections.Generic.List<string> found = new System.Collections.Generic.List<string>();
			parser.ItemFound = delegate(object state, object[] fields)
			{
				found.Add(state + ":" + fields.Length + ":" + string.Join("|", (string[])fields));
			};
			int count;
			// The leading and trailing tabs yield no items, so the string gives two. The second
			// item has four parts but only three fields, so the last field keeps the rest as
			// "f;g"; the state object "s" is passed to each callback.
			parser.Parse("\ta;b;c\td;e;f;g\t", "s", out count);
			Assert.Equal(2, count);
			Assert.Equal(new string[] { "s:3:a|b|c", "s:3:d|e|f;g" }, found.ToArray());

			// A string that holds only an item separator counts zero items.
			parser.Parse("\t", "s", out count);
			Assert.Equal(0, count);
		}
	}
}

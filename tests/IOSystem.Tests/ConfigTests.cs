/*
 * Tests IOSystem's configuration calls against the virtual controller that ControllerTest starts:
 * the most-common signal list, signal limits and bit widths, configuration and runtime attribute
 * lookups, creating and deleting configuration instances, and bus auto-configuration. Each test
 * opens its own IOSystem in a using block, so the connection is released before the base class
 * stops the controller. Several tests also go straight to the controller's configuration tree
 * through Controller.GetChildren or Controller.WriteCfg, either to confirm what IOSystem stored or
 * to change data without IOSystem seeing it.
 */
using System;
using DRAVEVIO.Robotics.Dcl.Cfg;
using VirtualController;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the ControllerTest constructor restarts the
	/// controller from its default data and each test starts from the same state.
	/// </summary>
	public class ConfigTests : ControllerTest
	{
		[Fact]
		public void MostCommonListIsFilteredAddedToAndEmptied()
		{
			using (IOSystem io = new IOSystem())
			{
				// The duplicate do1 entry is removed from the configuration
				IODataInfoCollection common = io.GetSignals(IOFilterType.Common, false);
				// Entries come back in stored order rather than by name, with do1 before di1 and
				// the group output last.
				Assert.Equal("do1,di1,go1", Names(common));
				string[] instances;
				Controller.GetChildren(C + "/CONFIG/MMC/IO_MOST_COMMON", out instances);
				// The stored list now holds three instances, while
				// CfgInstancesAreListedCreatedAndDeleted, which never reads the list through
				// GetSignals, finds four, so reading the list also shrank the stored list from
				// four entries to three.
				Assert.Equal(3, instances.Length);
				// A most-common entry takes its filter type from the signal itself; writing 7 and
				// reading it back shows the entry can be used like any other signal info.
				Assert.Equal(IOFilterType.Group | IOFilterType.Output, common[2].FilterType);
				double value;
				IOData.Quality quality;
				io.WriteSignal(common[2], 7);
				io.ReadSignal(common[2], out value, out quality);
				Assert.Equal(7, value);

				// The name criterion "D" matches the lower-case do1 and di1 and drops go1, so the
				// name comparison ignores case; the category "Tool" with an empty name gives the
				// same two signals.
				Assert.Equal("do1,di1", Names(io.GetSignals(IOFilterType.Common, "D", false)));
				Assert.Equal("do1,di1", Names(io.GetSignals(IOFilterType.Common, "", "Tool", false)));

				// A signal found by name is added at the end of the list, after go1, and keeps its
				// analog output filter type.
				io.SetMostCommonSignal(io.GetSignals("ao1")[0], true);
				common = io.GetSignals(IOFilterType.Common, false);
				Assert.Equal("do1,di1,go1,ao1", Names(common));
				Assert.Equal(IOFilterType.Analog | IOFilterType.Output, common[3].FilterType);
				// Removing an entry leaves the others in their order; after
				// RemoveAllMostCommonSignals, GetSignals returns an empty collection rather than
				// null.
				io.SetMostCommonSignal(common[0], false);
				Assert.Equal("di1,go1,ao1", Names(io.GetSignals(IOFilterType.Common, false)));
				io.RemoveAllMostCommonSignals();
				Assert.Empty(io.GetSignals(IOFilterType.Common, false));
			}
		}

		[Fact]
		public void SignalLimitsAndBits()
		{
			using (IOSystem io = new IOSystem())
			{
				double value;
				// go1 has a maximum of 255 and ao1 a range of -10 to 10; WriteTests relies on
				// these limits when it expects 256 and 10.5 to be rejected.
				io.ReadSignalMaxValue(io.GetSignals("go1")[0], out value);
				Assert.Equal(255, value);
				io.ReadSignalMaxValue(io.GetSignals("ao1")[0], out value);
				Assert.Equal(10, value);
				io.ReadSignalMinValue(io.GetSignals("ao1")[0], out value);
				Assert.Equal(-10, value);
				// A group reports its width (4 bits for gi1), while a digital signal reports 1.
				Assert.Equal(4, io.GetSignalBits(io.GetSignals("gi1")[0]));
				Assert.Equal(1, io.GetSignalBits(io.GetSignals("do1")[0]));
			}
		}

		[Fact]
		public void ConfigurationLookUpsGiveTheDataFilesValues()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo do1 = io.GetSignals("do1")[0];
				IODataInfo virtual1 = io.IOBuses[0];
				IODataInfo profinet = io.IOBuses[1];
				IODataInfo board10 = io.IOUnits[0];

				// The runtime configuration is XML text with SignalBits as an element, while the
				// general configuration lists Parameter elements by name.
				Assert.Contains("<SignalBits>1</SignalBits>", io.GetConfiguration(do1, IOConfigurationType.Runtime));
				string general = io.GetSignalConfigurations(do1);
				Assert.Contains("<Parameter Name=\"Label\">Gripper open</Parameter>", general);
				// The general configuration is kept per URL
				Controller.WriteCfg(C + "/CONFIG/EIO/EIO_SIGNAL/do1/Label", "Changed");
				// After the label is changed in the controller, both the general text and
				// GetSignalLabel still return the first value, so this IOSystem does not see a
				// change made outside it.
				Assert.Equal(general, io.GetConfiguration(do1, IOConfigurationType.General));
				Assert.Equal("Gripper open", io.GetSignalLabel(do1));

				Assert.Equal("Tool", io.GetSignalCategory(do1));
				Assert.False(io.IsInternal(do1));
				// int_ready counts as internal, and it is absent from the plain digital output
				// list that SignalTests expects.
				Assert.True(io.IsInternal(io.GetSignals("int_ready")[0]));
				Assert.True(io.GetSignalAutoModeWriteAccess(do1));
				Assert.False(io.GetSignalAutoModeWriteAccess(io.GetSignals("do2")[0]));
				// ReadRuntime returns the attribute as text, so the device map is compared as the
				// string "0".
				Assert.Equal("0", ReadRuntime(io, do1, "DeviceMap"));

				// GetBusType accepts a bus name, matched here without regard to case ("profinet"
				// finds PROFINET), or a bus info; an unknown name raises GeneralException instead
				// of returning null.
				Assert.Equal("PNET", io.GetBusType("profinet"));
				Assert.Equal("VIRT", io.GetBusType(virtual1));
				Assert.Throws<GeneralException>(delegate { io.GetBusType("nosuch"); });
				// The bus address comes back as a string.
				Assert.Equal("3", io.GetBusAddress(profinet));
				Assert.True(io.IsBusSimulated(virtual1));
				Assert.False(io.IsBusSimulated(profinet));

				Assert.Equal("d651", io.GetIOUnitConfigurationAttribute(board10, "UnitType"));
				Assert.Contains("<Parameter Name=\"Address\">10</Parameter>", io.GetIOUnitConfigurationXmlData(board10));
				Assert.Equal("Virtual1", ReadRuntime(io, board10, "Bus"));
				// InternalSlave and IsFieldbusAdapter take unit and bus names. The internal
				// PROFINET device passes both checks, and board10 on Virtual1 passes neither.
				Assert.True(io.InternalSlave("PN_Internal_Device"));
				Assert.False(io.InternalSlave("board10"));
				Assert.True(io.IsFieldbusAdapter("PN_Internal_Device", "PROFINET"));
				Assert.False(io.IsFieldbusAdapter("board10", "Virtual1"));

				// An object with no configuration is the controller's error
				GeneralException e = Assert.Throws<GeneralException>(delegate
				{
					// The info is built by hand from a URL that has no configuration behind it, so
					// the lookup has to reach the controller and fail there.
					io.GetConfiguration(new IODataInfo(C + "/IOSYSTEM/IOSIGNALS", "nosuch", IODataType.IOSignal, IOFilterType.None), IOConfigurationType.Runtime);
				});
				// The HResult is the controller's own code, not a code added by IOSystem.
				Assert.Equal(Controller.E_NO_CONFIG, e.HResult);
			}
		}

		/// <summary>
		/// Turns GetRuntimeAttribute's out parameter into a return value so that each runtime
		/// attribute can be checked in one assertion.
		/// </summary>
		private static string ReadRuntime(IOSystem io, IODataInfo info, string attribute)
		{
			string value;
			io.GetRuntimeAttribute(info, attribute, out value);
			return value;
		}

		[Fact]
		public void CfgInstancesAreListedCreatedAndDeleted()
		{
			using (IOSystem io = new IOSystem())
			{
				// Units are listed in configuration order with their CONFIG URL; the starting data
				// has five of them.
				CfgInstanceInfo[] units = io.GetCfgInstances(IODataType.IOUnit);
				Assert.Equal(5, units.Length);
				Assert.Equal(C + "/CONFIG/EIO/EIO_UNIT/board10", units[0].Url);
				// The type info of each instance carries its domain, which is EIOCfg for units.
				Assert.Equal(CfgDomainType.EIOCfg, units[0].TypeInfo.DomainInfo.Type);

				CfgInstanceInfo created;
				// A created signal instance is added at the end of the signal list, so its URL
				// matches the last entry.
				io.CreateCfgInstance(IODataType.IOSignal, out created);
				CfgInstanceInfo[] signals = io.GetCfgInstances(IODataType.IOSignal);
				Assert.Equal(created.Url, signals[signals.Length - 1].Url);

				io.DeleteCfgInstance(created);
				// After the deletion the list is one shorter than the list that contained the
				// created instance.
				Assert.Equal(signals.Length - 1, io.GetCfgInstances(IODataType.IOSignal).Length);

				CfgInstanceInfo common = CfgInstanceInfo.CreateFromUrl(C + "/CONFIG/MMC/IO_MOST_COMMON/IO_MOST_COMMON_1");
				// Deleting a most-common entry through IOSystem raises an exception, and the check
				// that follows finds all four stored entries, so the failed call removed nothing.
				Assert.Throws<GeneralException>(delegate { io.DeleteCfgInstance(common); });
				string[] instances;
				Controller.GetChildren(C + "/CONFIG/MMC/IO_MOST_COMMON", out instances);
				// Four entries remain because this test never reads the list through GetSignals,
				// which cuts the stored list to three in the first test of this class.
				Assert.Equal(4, instances.Length);
			}
		}

		[Fact]
		public void AutoConfigureIOBusGivesNetworkActionAndSuccess()
		{
			using (IOSystem io = new IOSystem())
			{
				// Unit auto-configuration on Virtual1 succeeds, and the result names the network
				// and asks the client to restart.
				RobIOBusAutoConfigurationResult result = io.AutoConfigureIOBus("Virtual1", RobIOBusAutoConfigurationType.OnlyUnits);
				Assert.Equal("Virtual1", result.Network);
				Assert.Equal(RobIOBusAutoConfigurationClientAction.Restart, result.Action);
				Assert.True(result.Success);
				// Each mode that configures bits or groups asks for a restart, while a scan alone
				// only asks the client to inform.
				foreach (RobIOBusAutoConfigurationType type in new RobIOBusAutoConfigurationType[] { RobIOBusAutoConfigurationType.OnlyBits, RobIOBusAutoConfigurationType.OnlyGroups, RobIOBusAutoConfigurationType.BitsAndGroups })
					Assert.Equal(RobIOBusAutoConfigurationClientAction.Restart, io.AutoConfigureIOBus("PROFINET", type).Action);
				result = io.AutoConfigureIOBus("PROFINET", RobIOBusAutoConfigurationType.OnlyScan);
				Assert.Equal(RobIOBusAutoConfigurationClientAction.Inform, result.Action);
				Assert.True(result.Success);

				// On DeviceNet1 the request fails without an exception: the result still names the
				// network but reports Success false and action None.
				result = io.AutoConfigureIOBus("DeviceNet1", RobIOBusAutoConfigurationType.OnlyUnits);
				Assert.Equal("DeviceNet1", result.Network);
				Assert.False(result.Success);
				Assert.Equal(RobIOBusAutoConfigurationClientAction.None, result.Action);
			}
		}
	}
}

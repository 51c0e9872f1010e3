/*
 * Tests IOSystem.GetSignals and GetNumberOfSignals with filter, name, category, unit and blocked
 * criteria, along with the states returned when they are requested, signal reads and the alias
 * list. Outputs holds the expected digital outputs in controller order, not name order: do10
 * follows do9. CheckFilterAndSortByName needs no controller and calls the static IOSignalData
 * helpers and the collection's sort directly.
 */
using System.Collections.Generic;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	public class SignalTests : ControllerTest
	{
		private const string Outputs = "do1,do2,do3,do4,do5,do6,do7,do8,do9,do10,VP_MOTOPB,VP_ENABLE,VP_MODEKEY,pn_do1,dn_do1";

		[Fact]
		public void GetSignalsFindsAndCountsTheSignalsOfAFilter()
		{
			using (IOSystem io = new IOSystem())
			{
				// 15 digital outputs arrive over two chunks, without the Safety and Internal ones
				IODataInfoCollection outputs = io.GetSignals(IOFilterType.Digital | IOFilterType.Output);
				Assert.Equal(Outputs, Names(outputs));
				Assert.Equal(IOFilterType.Digital | IOFilterType.Output, outputs[0].FilterType);
				Assert.Equal(C + "/IOSYSTEM/IOSIGNALS/do1", outputs[0].Url);
				// The count matches the list (15) when the name and category are empty and blocked
				// is false.
				Assert.Equal(15, io.GetNumberOfSignals(IOFilterType.Digital | IOFilterType.Output, "", "", false));

				// A unit's search includes its Safety signals
				Assert.Equal("VP_MOTOPB,VP_ENABLE,VP_MODEKEY,SafetyOut1", Names(io.GetSignals(io.IOUnits[1], IOFilterType.Output)));

				// The System filter returns only the safety signals, and their filter type carries
				// Safety together with Digital and Input.
				IODataInfoCollection safety = io.GetSignals(IOFilterType.System);
				Assert.Equal("SafetyIn1,SafetyOut1", Names(safety));
				Assert.Equal(IOFilterType.Digital | IOFilterType.Input | IOFilterType.Safety, safety[0].FilterType);
				Assert.Equal(2, io.GetNumberOfSignals(IOFilterType.System, "", "", false));
			}
		}

		[Fact]
		public void NameCategoryAndBlockedCriteriaNarrowTheList()
		{
			using (IOSystem io = new IOSystem())
			{
				// The name match ignores case, so "DO3" finds do3.
				Assert.Equal("do3", Names(io.GetSignals(IOFilterType.Output, "DO3", false)));
				// A category pattern with '|' accepts either category. With filter None,
				// "Tool|Line" returns seven signals of every kind.
				Assert.Equal("do1,do2,di1,di2,pn_di1,pn_do1,dn_do1", Names(io.GetSignals(IOFilterType.None, "", "Tool|Line", false)));
				// The unit, filter and category together narrow board10's inputs to the two Tool
				// inputs.
				Assert.Equal("di1,di2", Names(io.GetSignals(io.IOUnits[0], IOFilterType.Input, "", "Tool", false)));
				// The last flag keeps only blocked signals: di4 is the one blocked input, and the
				// count with blocked set to true agrees at 1.
				Assert.Equal("di4", Names(io.GetSignals(IOFilterType.Input, false, true)));
				Assert.Equal(1, io.GetNumberOfSignals(IOFilterType.Input, "", "", true));
				Assert.Equal("di3,gi1,ai1,b11_di1", Names(io.GetSignals(IOFilterType.Input, "", "Cell", false, false)));
				Assert.Equal("SafetyOut1", Names(io.GetSignals(IOFilterType.System, "safetyout1", false)));
				// An unknown name gives an empty collection, not null or an exception.
				Assert.Empty(io.GetSignals("nosuch"));
				Assert.Empty(io.GetSignals(IOFilterType.Output, "nosuch", false));
			}
		}

		[Fact]
		public void SignalsWithStatesCarryValueBlockedAndQuality()
		{
			using (IOSystem io = new IOSystem())
			{
				// When states are requested, the eight inputs come back as IOSignalInfo items
				// carrying value, blocked state and quality.
				IODataInfoCollection inputs = io.GetSignals(IOFilterType.Input, true);
				Assert.Equal("di1,di2,di3,di4,gi1,ai1,b11_di1,pn_di1", Names(inputs));
				IOSignalState ai1 = ((IOSignalInfo)inputs[5]).State;
				Assert.Equal(12.5, ai1.Value);
				Assert.Equal(IOData.Quality.Good, ai1.Quality);
				Assert.True(((IOSignalInfo)inputs[3]).State.Blocked);
				// b11_di1 has Bad quality; ReadSignalGivesValueQualityAndBlockedState reads the
				// same for that signal on its disabled unit.
				Assert.Equal(IOData.Quality.Bad, ((IOSignalInfo)inputs[6]).State.Quality);

				// The item found with states is the signal found without, and it can be read
				Assert.Equal(io.GetSignals("ai1")[0], inputs[5]);
				Assert.Equal(C + "/IOSYSTEM/IOSIGNALS/ai1", inputs[5].Url);
				IOSignalState state;
				// ReadSignal accepts the stateful item like any other signal info.
				io.ReadSignal(inputs[5], out state);
				Assert.Equal(12.5, state.Value);
			}
		}

		[Fact]
		public void CheckFilterAndSortByName()
		{
			IOFilterType digitalOutput = IOFilterType.Digital | IOFilterType.Output;
			// Each check passes when the filter is None or when all of its flags are set in the
			// signal's type. Digital|Input fails because Input is missing, and Analog fails on a
			// digital signal.
			Assert.True(IOSignalData.CheckFilter(digitalOutput, IOFilterType.None));
			Assert.True(IOSignalData.CheckFilter(digitalOutput, IOFilterType.Output));
			Assert.True(IOSignalData.CheckFilter(digitalOutput, digitalOutput));
			Assert.False(IOSignalData.CheckFilter(digitalOutput, IOFilterType.Digital | IOFilterType.Input));
			Assert.False(IOSignalData.CheckFilter(digitalOutput, IOFilterType.Analog));
			// GetSignalType turns the controller's type text IOSigGI into a group input type.
			Assert.True(IOSignalData.CheckFilter(IOSignalData.GetSignalType("IOSigGI"), IOFilterType.Group | IOFilterType.Input));

			IODataInfoCollection infos = new IODataInfoCollection();
			foreach (string name in new string[] { "do10", "DI2", "b", "di1" })
				infos.Add(new IODataInfo("/c/IOSYSTEM/IOSIGNALS", name, IODataType.IOSignal, IOFilterType.None));
			// SortByName ignores case and compares text: DI2 falls between di1 and do10.
			infos.SortByName();
			Assert.Equal("b,di1,DI2,do10", Names(infos));
		}

		[Fact]
		public void ReadSignalGivesValueQualityAndBlockedState()
		{
			using (IOSystem io = new IOSystem())
			{
				double value;
				IOData.Quality quality;
				io.ReadSignal(io.GetSignals("go1")[0], out value, out quality);
				Assert.Equal(5, value);
				Assert.Equal(IOData.Quality.Good, quality);
				io.ReadSignal(io.GetSignals("ai1")[0], out value, out quality);
				Assert.Equal(12.5, value);

				IOSignalState state;
				io.ReadSignal(io.GetSignals("di4")[0], out state);
				// A blocked input reads value 0 with Blocked true, and GetSignalBlockedStatus
				// agrees.
				Assert.Equal(0, state.Value);
				Assert.True(state.Blocked);
				Assert.True(io.GetSignalBlockedStatus(io.GetSignals("di4")[0]));
				Assert.False(io.GetSignalBlockedStatus(io.GetSignals("di1")[0]));

				// On a disabled unit and on a stopped bus the quality is bad
				io.ReadSignal(io.GetSignals("b11_di1")[0], out value, out quality);
				// b11_di1 sits on the disabled unit and dn_do1 on the stopped bus.
				Assert.Equal(IOData.Quality.Bad, quality);
				io.ReadSignal(io.GetSignals("dn_do1")[0], out state);
				Assert.Equal(IOData.Quality.Bad, state.Quality);
			}
		}

		[Fact]
		public void GetAliasIOListsEveryEntryOverChunks()
		{
			using (IOSystem io = new IOSystem())
			{
				// The entries are read in chunks but come back as one list of ten. Each entry
				// gives the alias, the signal it refers to, that signal's URL and its filter type.
				List<AliasIOInfo> aliases = io.GetAliasIO();
				Assert.Equal(10, aliases.Count);
				Assert.Equal("gripper_open", aliases[0].AliasName);
				Assert.Equal("do1", aliases[0].Name);
				Assert.Equal(C + "/IOSYSTEM/IOSIGNALS/do1", aliases[0].Url);
				Assert.Equal(IOFilterType.Digital | IOFilterType.Output, aliases[0].FilterType);
				Assert.Equal("pressure", aliases[9].AliasName);
				Assert.Equal(IOFilterType.Analog | IOFilterType.Input, aliases[9].FilterType);
			}
		}
	}
}

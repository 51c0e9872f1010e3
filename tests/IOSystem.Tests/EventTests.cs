/*
 * Checks that IOSystem's signal, unit, unit-bitmap, bus and system subscriptions call their
 * handlers when the virtual controller's state changes, and that the calls stop after
 * unsubscribing or disposing. Each handler adds a tagged entry to _calls. Calls joins the entries
 * and clears the list, so each assertion sees only the calls made since the previous one, in the
 * order the handlers ran.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl.Internal;
using VirtualController;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	public class EventTests : ControllerTest
	{
		/// <summary>
		/// Every handler adds to this list, and the tags 1, 2, u, m, b and s show which handler
		/// wrote each entry.
		/// </summary>
		private List<string> _calls = new List<string>();

		private void First(object sender, IOSignalChangeEventArgs e)
		{
			// Blocked appears as "b" in front of the quality, so "1:do1=1Good" means value 1, not
			// blocked, Good quality.
			_calls.Add(string.Format("1:{0}={1}{2}{3}", e.SignalInfo.Name, e.NewSignalState.Value, e.NewSignalState.Blocked ? "b" : "", e.NewSignalState.Quality));
		}

		private void Second(object sender, IOSignalChangeEventArgs e)
		{
			_calls.Add(string.Format("2:{0}={1}", e.SignalInfo.Name, e.NewSignalState.Value));
		}

		private void Unit(object sender, IOSUnitChangeEventArgs e)
		{
			_calls.Add(string.Format("u:{0}={1}/{2}", e.IOUnitInfo.Name, e.NewIOUnitState.LogicalState, e.NewIOUnitState.PhysicalState));
		}

		private void Bitmap(object sender, IOSUnitChangeEventArgs e)
		{
			_calls.Add(string.Format("m:{0}={1}", e.IOUnitInfo.Name, e.NewIOUnitState.LogicalState));
		}

		private void Bus(object sender, IOBusChangeEventArgs e)
		{
			_calls.Add(string.Format("b:{0}={1}/{2}", e.IOBusInfo.Name, e.NewIOBusState.LogicalState, e.NewIOBusState.PhysicalState));
		}

		private void System(EventServerMsg msg)
		{
			_calls.Add("s:" + msg.Data);
		}

		private string Calls()
		{
			string calls = string.Join(",", _calls.ToArray());
			_calls.Clear();
			return calls;
		}

		[Fact]
		public void SignalHandlersAreCalledOnChangesUntilUnsubscribed()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo do1 = io.GetSignals("do1")[0];
				io.SubscribeSignal(do1, First);
				io.SubscribeSignal(do1, Second);
				io.WriteSignal(do1, 1);
				// Both handlers on one signal run, in the order they were subscribed.
				Assert.Equal("1:do1=1Good,2:do1=1", Calls());
				io.UnSubscribeSignal(do1, First);
				io.WriteSignal(do1, 0);
				Assert.Equal("2:do1=0", Calls());
				io.BlockSignal(do1, true);
				// Blocking the signal calls Second with the current value 0, even though the value
				// did not change.
				Assert.Equal("2:do1=0", Calls());
				io.SubscribeSignal(do1, First);
				io.BlockSignal(do1, false);
				// First was subscribed again and now runs after Second, so subscribing again puts
				// a handler at the end.
				Assert.Equal("2:do1=0,1:do1=0Good", Calls());
				io.UnSubscribeAll();
				io.WriteSignal(do1, 1);
				Assert.Equal("", Calls());
			}
		}

		[Fact]
		public void UnitBusAndIOSystemHandlersAreCalledOnStateChanges()
		{
			using (IOSystem io = new IOSystem())
			{
				IODataInfo board10 = io.IOUnits[0];
				IODataInfo deviceNet = io.IOBuses[2];
				io.SubscribeIOUnit(board10, Unit);
				io.SubscribeIOUnitBitmap(board10, Bitmap);
				io.SubscribeIOBus(deviceNet, Bus);
				io.SubscribeIOSystem(new IOSystemHandler(System));

				io.DisableIOUnit(board10);
				// One unit state change reaches the unit, bitmap and system handlers, in that
				// order; the system entry is the controller's message text as it arrived.
				Assert.Equal("u:board10=Disabled/Deactivated,m:board10=Disabled,s:-Value b/d", Calls());
				io.EnableIOUnit(board10);
				Assert.Equal("u:board10=Enabled/Running,m:board10=Enabled,s:-Value u/r", Calls());
				io.StartIOBus(deviceNet);
				Assert.Equal("b:DeviceNet1=Started/Running,s:-Value u/r", Calls());

				io.UnSubscribeIOUnit(board10, Unit);
				// The new delegate wraps the same method on the same instance, and C# delegate
				// equality compares target and method, so it matches the earlier subscription.
				io.UnSubscribeIOUnitBitmap(board10, new IOUnitChangeHandler(Bitmap));
				io.UnSubscribeIOBus(deviceNet, Bus);
				io.DisableIOUnit(board10);
				string reply;
				// The bus state is set directly on the controller. Only the system handler is
				// still subscribed, and it sees both this change and the unit disable.
				Controller.Set(deviceNet.Url, "State", "-S blk", out reply);
				Assert.Equal("s:-Value b/d,s:-Value b/h", Calls());
			}
			// Dispose ends the rest
			using (IOSystem io = new IOSystem())
				io.EnableIOUnit(io.IOUnits[0]);
			// The enable done through a second IOSystem adds nothing, so disposing the first one
			// also ended its system subscription.
			Assert.Equal("", Calls());
		}
	}
}

using System;
using DRAVEVIO.Robotics.Dcl;
using VirtualController;
using Xunit;

// The tests share one running controller and the library's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.IOSystem.Tests
{
	/// <summary>
	/// Starts the virtual controller from its data file before each test and stops it after.
	/// </summary>
	public abstract class ControllerTest : IDisposable
	{
		protected const string C = "/TestController";

		protected ControllerTest()
		{
			Controller.Start(C, Controller.DefaultDataFile);
			DclBase.ControllerUrl = C;
		}

		public void Dispose()
		{
			Controller.Stop();
		}

		/// <summary>
		/// The names of a collection's items, in its order.
		/// </summary>
		protected static string Names(IODataInfoCollection infos)
		{
			string[] names = new string[infos.Count];
			for (int i = 0; i < infos.Count; i++)
				names[i] = infos[i].Name;
			return string.Join(",", names);
		}
	}
}

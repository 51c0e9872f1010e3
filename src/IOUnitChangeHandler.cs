/*
 * Defines the handler signature for unit-change events: sender plus IOSUnitChangeEventArgs.
 */
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Internal = DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	public delegate void IOUnitChangeHandler(object sender, IOSUnitChangeEventArgs se);

}

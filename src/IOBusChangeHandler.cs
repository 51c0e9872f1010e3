/*
 * Declares the delegate signature that bus-change event subscribers must match.
 */
namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	public delegate void IOBusChangeHandler(object sender, IOBusChangeEventArgs se);

}

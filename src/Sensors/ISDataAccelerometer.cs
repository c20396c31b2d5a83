/*
 * Read-only access to a sensor's three acceleration components: AccX, AccY and AccZ.
 */
namespace Sensors
{
	public interface ISDataAccelerometer
	{
		double AccX { get; }

		double AccY { get; }

		double AccZ { get; }
	}
}

/*
 * Read-only access to a sensor's three angular-rate components: GyroX, GyroY and GyroZ.
 */
namespace Sensors
{
	public interface ISDataGyroscope
	{
		double GyroX { get; }

		double GyroY { get; }

		double GyroZ { get; }
	}
}

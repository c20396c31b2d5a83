/*
 * Read-only access to a sensor's three magnetic-field components: MagX, MagY and MagZ.
 */
namespace Sensors
{
	public interface ISDataMagnetometer
	{
		double MagX { get; }

		double MagY { get; }

		double MagZ { get; }
	}
}

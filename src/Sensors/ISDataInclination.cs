/*
 * Read-only yaw, pitch and roll readings from a sensor, plus a Quaternion value.
 */
using Ixvalin.Mathematics;

namespace Sensors
{
	public interface ISDataInclination
	{
		double InclinoYaw { get; }

		double InclinoPitch { get; }

		double InclinoRoll { get; }

		Quaternion InclinoQuat { get; }
	}
}

/*
 * Contract for sensors: a placement, the latest measured value, count and frequency statistics, a
 * measurement event with its raising method, and a PipeFileWriter saver.
 */
using System;
using Ixvalin.Mathematics;
using Ixvalin.Comm;
using Ixvalin.Comm.PipeFile;

namespace Sensors
{
	public interface ISensor
	{
		Placement SensorPlacement { get; set; }

		object SensorMeasValue { get; }

		SensorStatistics Statistics { get; }

		event Action<object, object> SensorMeasured;

		void OnSensorMeasured(object Value);
        PipeFileWriter Saver { get; set; }
	}

    public struct SensorStatistics
	{
		public long Count;

		public float Frequency;
	}
}

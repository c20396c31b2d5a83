/*
 * A sensor that can also be opened, closed, named, and probed with IsAlive.
 */
namespace Sensors.Scanners
{
	public interface IScanner : ISensor
	{
		object Params { get; }

		void Open();

		void Close();

		string Name { get; }

		/// <summary>
		/// Устройство определено?
		/// </summary>
		bool IsAlive();
	}
}

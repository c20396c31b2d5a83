/*
 * Packs a rotation, a position and a flags word into one value type whose fields stay in
 * declaration order with 4-byte packing.
 */
using System.Runtime.InteropServices;

namespace Ixvalin.Mathematics {
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct Placement {
		/// <summary>
		/// Поворот [-1..1]
		/// </summary>
		public Quaternion Quat;
		/// <summary>
		/// Позиция в мировых координатах. [-1..1]
		/// </summary>
		public Float3 Position;
		/// <summary>
		/// Флаги.
		/// </summary>
		public uint Flags;

		/// <summary>
		/// Both constructors give Flags the same starting value, so placements built either way
		/// differ only in position and rotation.
		/// </summary>
		public Placement(Float3 pos, Quaternion rot) {
			this.Position = pos;
			this.Flags = 0x70000000u;
			this.Quat = rot;
		}

		public Placement(float x, float y, float z, Quaternion rot) {
			this.Position.X = x;
			this.Position.Y = y;
			this.Position.Z = z;
			this.Flags = 0x70000000u;
			this.Quat = rot;
		}

		public override string ToString() {
			return Position.ToString() + Quat.ToString();
		}
	}
}

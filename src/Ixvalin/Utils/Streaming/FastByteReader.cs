/*
 * Reads binary data sequentially from a private unmanaged copy of the input. The copy is allocated
 * with AllocHGlobal at _Base and read through the cursor _Ptr, and Position and Remaining are
 * derived from the difference between them. Scalar reads and peeks dereference the cursor directly
 * with no end check. Array reads call EnsureAvailable first, and string reads stop at the end.
 * Append reallocates the buffer while keeping the cursor offset. Dispose frees the buffer, and the
 * finalizer does so only if Dispose has not already run.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace Ixvalin.Utils.Streaming
{
	internal static class UnsafeNativeMethods
	{
		/// <summary>
		/// Copies Length bytes between two native addresses; it is used where both sides are raw
		/// pointers.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "RtlMoveMemory", SetLastError = false)]
		public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
	}
	
	/// <summary>
	/// Fast data reader from memory. Only array and string reads check inputs overrun.
	/// </summary>
	public unsafe sealed class FastByteReader : IDisposable
	{
		#region Constructor.
		
		/// <summary>
		/// Number of bytes held in the unmanaged buffer; reads see it only through Remaining.
		/// </summary>
		private int _Length = 0;

		/// <summary>
		/// A null array throws NullReferenceException at buf.Length before anything is allocated.
		/// </summary>
		public FastByteReader(byte[] buf)
		{			
			_Length = buf.Length;
			_Base = (byte*)Marshal.AllocHGlobal(_Length);
			Marshal.Copy(buf, 0, (IntPtr)_Base, _Length);
			_Ptr = _Base;
		}

		/// <summary>
		/// A single Stream.Read may return fewer bytes than requested, so the length is the count
		/// actually read. For example, len 100 with 40 bytes left in the stream gives Length 40.
		/// </summary>
		public FastByteReader(Stream fs, int len)
		{
			byte[] buf = new byte[len];
			len = fs.Read(buf, 0, len);
			_Length = len;
			_Base = (byte*)Marshal.AllocHGlobal(_Length);
			Marshal.Copy(buf, 0, (IntPtr)_Base, _Length);
			_Ptr = _Base;
		}

		/// <summary>
		/// Copies count bytes starting at buf + index; the caller must make sure that range is
		/// readable.
		/// </summary>
		public FastByteReader(IntPtr buf, int index, int count)
		{
			_Length = count;
			_Base = (byte*)Marshal.AllocHGlobal(_Length);
			UnsafeNativeMethods.CopyMemory((IntPtr)_Base, buf + index, _Length);
			_Ptr = _Base;
		}

		/// <summary>
		/// Allocates a block for the old and new bytes, copies both in, then frees the old block.
		/// The cursor offset is captured before the free and rebuilt on the new block. For example,
		/// Length 10 at Position 4, after appending 6 bytes, gives Length 16, Position 4 and
		/// Remaining 12.
		/// </summary>
		public void Append(byte[] array)
		{
			byte* tempBase = (byte*)Marshal.AllocHGlobal(_Length + array.Length);
			byte* tempPtr = tempBase + (_Ptr - _Base);
			UnsafeNativeMethods.CopyMemory((IntPtr)tempBase, (IntPtr)_Base, _Length);
			Marshal.Copy(array, 0, (IntPtr)(tempBase + _Length), array.Length);
			Marshal.FreeHGlobal((IntPtr)_Base);
			_Base = tempBase;
			_Ptr = tempPtr;
			_Length += array.Length;
		}

		public void Append(System.IO.Stream stm, int count)
		{
			byte[] buf = new byte[count];
			// Trims the buffer to the bytes the stream actually returned, so no zero padding is
			// appended.
			Array.Resize(ref buf, stm.Read(buf, 0, count));
			Append(buf);
		}

		#endregion

		#region Destructor

		unsafe ~FastByteReader()
		{
			// Dispose sets _Base to null, so the finalizer does not free the same memory a second
			// time.
			if (_Base != null)
				Dispose();
		}

		#endregion

		#region IDisposable Members
		
		/// <summary>
		/// After this call any read dereferences a null pointer; Position and Length become 0.
		/// </summary>
		public void Dispose()
		{
			Debug.Assert(_Base != null);
			Marshal.FreeHGlobal((IntPtr)_Base);
			_Base = null;
			_Ptr = null;
			_Length = 0;
		}

		#endregion

		private byte* _Base;
		private byte* _Ptr;

		public long Position
		{
			get { return _Ptr - _Base; }
		}

		public long Length
		{
			get { return _Length; }
		}

		public long Remaining
		{
			get { return _Length - (_Ptr - _Base); }
		}

		/// <summary>
		/// Sets an absolute offset. Seeking past Length makes Remaining negative, and
		/// EnsureAvailable then rejects every count.
		/// </summary>
		public void Seek(long pos)
		{
			_Ptr = _Base + pos;
		}

		/// <summary>
		/// Moves the cursor relative to its current place; a negative count moves it back.
		/// </summary>
		public void Skip(int cnt)
		{
			_Ptr += cnt;
		}

		/// <summary>
		/// With Remaining 6, ReadArrayInt32(2) needs 8 bytes and throws before the cursor moves.
		/// </summary>
		private void EnsureAvailable(long count)
		{
			if (count < 0 || count > Remaining)
				throw new EndOfStreamException();
		}
		#region Generic read

		/// <summary>
		/// Scalar reads take the value at the cursor in the machine's byte order and advance by its
		/// size; callers must check Remaining themselves.
		/// </summary>
		public byte ReadByte()
		{
			return *_Ptr++;
		}

		public sbyte ReadSByte()
		{
			return *(sbyte*)_Ptr++;
		}

		public ushort ReadUInt16()
		{
			ushort val = *((ushort*)_Ptr);
			_Ptr += sizeof(ushort);
			return val;
		}

		public uint ReadUInt32()
		{
			uint val = *((uint*)_Ptr);
			_Ptr += sizeof(uint);
			return val;
		}

		public ulong ReadUInt64()
		{
			ulong val = *((ulong*)_Ptr);
			_Ptr += sizeof(ulong);
			return val;
		}

		public short ReadInt16()
		{
			short val = *((short*)_Ptr);
			_Ptr += sizeof(short);
			return val;
		}

		public int ReadInt32()
		{
			int val = *((int*)_Ptr);
			_Ptr += sizeof(int);
			return val;
		}

		public long ReadInt64()
		{
			long val = *((long*)_Ptr);
			_Ptr += sizeof(long);
			return val;
		}

		public float ReadSingle()
		{
			float val = *((float*)_Ptr);
			_Ptr += sizeof(float);
			return val;
		}

		public double ReadDouble()
		{
			double val = *((double*)_Ptr);
			_Ptr += sizeof(double);
			return val;
		}

		public T ReadStruct<T>()
			where T : struct
		{
			// Marshals T from the cursor and advances by T's marshaled size; the end of the buffer
			// is not checked.
			T val = (T)Marshal.PtrToStructure((IntPtr)_Ptr, typeof(T));
			_Ptr += Marshal.SizeOf(val);
			return val;
		}

		#endregion

		#region Array read

		public byte[] ReadArrayByte(int sz)
		{
			// Checks the whole byte count before a single block copy, so a failed read leaves the
			// cursor unchanged.
			EnsureAvailable(sz);
			byte[] array = new byte[sz];
			Marshal.Copy((IntPtr)_Ptr, array, 0, sz);
			_Ptr += sz;
			return array;
		}

		public ushort[] ReadArrayUInt16(int sz)
		{
			// The product is computed as long so sz * 2 cannot overflow int; a negative sz throws
			// before allocation.
			EnsureAvailable((long)sz * sizeof(ushort));
			ushort[] array = new ushort[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt16();
			return array;
		}

		public short[] ReadArrayInt16(int sz)
		{
			EnsureAvailable((long)sz * sizeof(short));
			short[] array = new short[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadInt16();
			return array;
		}

		public uint[] ReadArrayUInt32(int sz)
		{
			EnsureAvailable((long)sz * sizeof(uint));
			uint[] array = new uint[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt32();
			return array;
		}

		public int[] ReadArrayInt32(int sz)
		{
			EnsureAvailable((long)sz * sizeof(int));
			int[] array = new int[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadInt32();
			return array;
		}

		public ulong[] ReadArrayUInt64(int sz)
		{
			EnsureAvailable((long)sz * sizeof(ulong));
			ulong[] array = new ulong[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt64();
			return array;
		}

		public long[] ReadArrayInt64(int sz)
		{
			EnsureAvailable((long)sz * sizeof(long));
			long[] array = new long[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadInt64();
			return array;
		}

		public float[] ReadArraySingle(int sz)
		{
			EnsureAvailable((long)sz * sizeof(float));
			float[] array = new float[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadSingle();
			return array;
		}

		public double[] ReadArrayDouble(int sz)
		{
			EnsureAvailable((long)sz * sizeof(double));
			double[] array = new double[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadDouble();
			return array;
		}

		#endregion

		#region String read

		/// <summary>
		/// Reads UTF-16 units until maxlen units are read, a zero unit is found, or fewer than 2
		/// bytes remain. The zero is consumed but not appended. For example, bytes 41 00 42 00 00
		/// 00 43 00 with maxlen 10 give "AB" with the cursor at 6. A negative maxlen makes the
		/// StringBuilder capacity negative and throws ArgumentOutOfRangeException.
		/// </summary>
		public string ReadStringUnicode(int maxlen)
		{
			StringBuilder sb = new StringBuilder((int)Math.Min(maxlen, Remaining / sizeof(ushort)));
			ushort ch = 1;
			while (maxlen-- > 0 && ch != 0 && Remaining >= sizeof(ushort))
			{
				if ((ch = ReadUInt16()) != 0)
					sb.Append((char)ch);
			}
			return sb.ToString();
		}

		public string ReadStringAscii(int length)
		{
			// Each byte becomes the char with the same code, so 0x80 to 0xFF map to U+0080 to
			// U+00FF rather than being decoded. The loop stops as in ReadStringUnicode.
			var sb = new StringBuilder((int)Math.Min(length, Remaining));
			byte ch = 1;
			while (length-- > 0 && ch != 0 && Remaining >= sizeof(byte))
			{
				if ((ch = ReadByte()) != 0)
					sb.Append((char)ch);
			}
			return sb.ToString();
		}

		#endregion

		#region Peek

		/// <summary>
		/// Peeks read at the cursor without moving it and do not check the end.
		/// </summary>
		public byte PeekByte() { return *_Ptr; }
		public sbyte PeekSByte() { return *(sbyte*)_Ptr; }
		public ushort PeekUInt16() { return *(ushort*)(_Ptr); }
		public uint PeekUInt32() { return *(uint*)_Ptr; }
		public ulong PeekUInt64() { return *(ulong*)_Ptr; }
		public short PeekInt16() { return *(short*)_Ptr; }
		public int PeekInt32() { return *(int*)_Ptr; }
		public long PeekInt64() { return *(long*)_Ptr; }
		public float PeekSingle() { return *(float*)_Ptr; }
		public double PeekDouble() { return *(double*)_Ptr; }

		/// <summary>
		/// The offset is relative to the cursor, not the start of the buffer; a negative offset
		/// looks back.
		/// </summary>
		public byte PeekByte(int offset) { return *(_Ptr + offset); }
		public sbyte PeekSByte(int offset) { return *(sbyte*)(_Ptr + offset); }
		public ushort PeekUInt16(int offset) { return *(ushort*)(_Ptr + offset); }
		public uint PeekUInt32(int offset) { return *(uint*)(_Ptr + offset); }
		public ulong PeekUInt64(int offset) { return *(ulong*)(_Ptr + offset); }
		public short PeekInt16(int offset) { return *(short*)(_Ptr + offset); }
		public int PeekInt32(int offset) { return *(int*)(_Ptr + offset); }
		public long PeekInt64(int offset) { return *(long*)(_Ptr + offset); }
		public float PeekSingle(int offset) { return *(float*)(_Ptr + offset); }
		public double PeekDouble(int offset) { return *(double*)(_Ptr + offset); }

		#endregion

		#region ToBeRemoved

		[Obsolete("neni mozno kontrolovat rozsah")]
		public byte[] ReadArrayByteSize08()
		{
			// The one-byte prefix allows up to 255 bytes. It is consumed even when EnsureAvailable
			// throws. For example, prefix 5 with 3 bytes left throws with the cursor just past the
			// prefix.
			int sz = ReadByte();
			EnsureAvailable(sz);
			byte[] array = new byte[sz];
			Marshal.Copy((IntPtr)_Ptr, array, 0, sz);
			_Ptr += sz;
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public byte[] ReadArrayByteSize16()
		{
			int sz = ReadUInt16();
			EnsureAvailable(sz);
			byte[] array = new byte[sz];
			Marshal.Copy((IntPtr)_Ptr, array, 0, sz);
			_Ptr += sz;
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public byte[] ReadArrayByteSize32()
		{
			// The prefix is signed, so a value with its high bit set is negative and
			// EnsureAvailable throws.
			int sz = ReadInt32();
			EnsureAvailable(sz);
			byte[] array = new byte[sz];
			Marshal.Copy((IntPtr)_Ptr, array, 0, sz);
			_Ptr += sz;
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public ushort[] ReadArrayUInt16Size08()
		{
			int sz = ReadByte();
			EnsureAvailable((long)sz * sizeof(ushort));
			ushort[] array = new ushort[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt16();
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public ushort[] ReadArrayUInt16Size16()
		{
			int sz = ReadUInt16();
			EnsureAvailable((long)sz * sizeof(ushort));
			ushort[] array = new ushort[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt16();
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public ushort[] ReadArrayUInt16Size32()
		{
			int sz = ReadInt32();
			EnsureAvailable((long)sz * sizeof(ushort));
			ushort[] array = new ushort[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt16();
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public uint[] ReadArrayUInt32Size08()
		{
			int sz = ReadByte();
			EnsureAvailable((long)sz * sizeof(uint));
			uint[] array = new uint[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt32();
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public uint[] ReadArrayUInt32Size16()
		{
			int sz = ReadUInt16();
			EnsureAvailable((long)sz * sizeof(uint));
			uint[] array = new uint[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt32();
			return array;
		}

		[Obsolete("neni mozno kontrolovat rozsah")]
		public uint[] ReadArrayUInt32Size32()
		{
			int sz = ReadInt32();
			EnsureAvailable((long)sz * sizeof(uint));
			uint[] array = new uint[sz];
			for (int i = 0; i < sz; ++i)
				array[i] = ReadUInt32();
			return array;
		}

		/// <summary>
		/// Чтение строки в кодировке UNICODE с префиксом размером 1 байт.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringUnicodeSize08()
		{
			// The prefix is a maximum count of UTF-16 units; the read still ends early at a zero
			// unit.
			return ReadStringUnicode(ReadByte());
		}

		/// <summary>
		/// Чтение строки в кодировке UNICODE с префиксом размером 2 байта.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringUnicodeSize16()
		{
			return ReadStringUnicode(ReadUInt16());
		}

		/// <summary>
		/// Чтение строки в кодировке UNICODE с префиксом размером 4 байта.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringUnicodeSize32()
		{
			// A prefix above int.MaxValue becomes negative after the cast, so ReadStringUnicode
			// throws ArgumentOutOfRangeException.
			return ReadStringUnicode((int)ReadUInt32());
		}

		/// <summary>
		/// Чтение строки в кодировке UNICODE до нулевого символа, не более 1024 символов.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringUnicode()
		{
			return ReadStringUnicode(1024);
		}

		/// <summary>
		/// Чтение строки в кодировке ASCII с префиксом размером 1 байт.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringAsciiSize08()
		{
			return ReadStringAscii(ReadByte());
		}

		/// <summary>
		/// Чтение строки в кодировке ASCII с префиксом размером 2 байта.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringAsciiSize16()
		{
			return ReadStringAscii(ReadUInt16());
		}

		/// <summary>
		/// Чтение строки в кодировке ASCII с префиксом размером 4 байта.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringAsciiSize32()
		{
			// As with the Unicode variant, a prefix above int.MaxValue turns negative and the
			// StringBuilder constructor throws.
			return ReadStringAscii((int)ReadUInt32());
		}

		/// <summary>
		/// Чтение строки в кодировке ASCII до нулевого символа, не более 1024 символов.
		/// </summary>
		[Obsolete("neni mozno kontrolovat rozsah")]
		public string ReadStringAsciiz()
		{
			return ReadStringAscii(1024);
		}

		#endregion
	}
}

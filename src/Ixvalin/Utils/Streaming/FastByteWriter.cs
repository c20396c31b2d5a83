/*
 * Serializes primitive values, arrays and strings into one fixed-size block of unmanaged memory
 * that the writer allocates at construction and frees on Dispose or finalization. Every write
 * stores at the current pointer in the machine's native byte order and advances the pointer by the
 * value's size. No write checks Remaining, so the caller must size the buffer for all the data.
 * Strings end with a zero terminator and may carry an 8-, 16- or 32-bit length prefix that counts
 * that terminator. AsArray copies everything from the start up to the current position into a
 * managed array, and Seek moves the pointer.
 */
using System;

using System.Diagnostics;
using System.Runtime.InteropServices;


namespace Ixvalin.Utils.Streaming
{
    public unsafe sealed class FastByteWriter : IDisposable
    {
        /// <summary>
        /// Start of the unmanaged block; null after Dispose, which lets the finalizer skip a second
        /// free.
        /// </summary>
        private byte* _Base;
        /// <summary>
        /// Next write address, advanced by the size of each value written, so Position is _Ptr
        /// minus _Base.
        /// </summary>
        private byte* _Ptr;
        /// <summary>
        /// Allocated size in bytes as passed to the constructor; reset to 0 by Dispose.
        /// </summary>
        private Int32 _Length = 0;

        public Int64 Position
        { get { return _Ptr - _Base; } }

        public Int64 Length { get { return _Length; } }

        /// <summary>
        /// Bytes left before the end of the block, e.g. size 16 after writing an Int32 and a Double
        /// gives 16 - 12 = 4.
        /// </summary>
        public Int64 Remaining
        { get { return _Length - (_Ptr - _Base); } }

        public FastByteWriter(Int32 size)
        {
            // The nested assignments store size in _Length, allocate that many bytes and point
            // both _Base and _Ptr at the start; the memory is not cleared, so bytes never written
            // hold whatever was there.
            _Base = (_Ptr = (
                (byte*)Marshal.AllocHGlobal(
                    (_Length = size)
                )));
        }

        /// <summary>
        /// Frees the block only if Dispose was never called; the null check stops an already
        /// disposed writer from being freed again.
        /// </summary>
        ~FastByteWriter()
        {
            if (_Base != null)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            // Dispose expects a live block; a second call fails this assertion in debug builds.
            Debug.Assert(_Base != null);
            Marshal.FreeHGlobal((IntPtr)this._Base);
            // Clearing the pointers tells the finalizer the block is gone and makes Position and
            // Length read 0.
            _Base = null;
            _Ptr = null;
            _Length = 0;
        }

        /// <summary>
        /// Presune ukazatel zapisu na zadany offset
        /// od zacatku bufferu.
        /// </summary>
        /// <param name="offset">Offset od zacatku bufferu.</param>
        public void Seek(Int64 offset)
        {
            // The offset counts from the buffer start and is not range-checked; later writes and
            // AsArray use the new position, e.g. Seek(0) after writing makes AsArray return an
            // empty array.
            this._Ptr = this._Base + offset;
        }

        public byte[] AsArray()
        {
            // Only bytes up to the current position are copied, not the full Length, so a Seek
            // backwards shortens the result.
            Int32 len = (Int32)(_Ptr-_Base);
            byte[] p = new byte[len];
            Marshal.Copy((IntPtr)this._Base, p, 0, len);
            return p;
        }

        public void WriteByte(byte val)
        {
            *(this._Ptr++) = val;
        }

        public void WriteSByte(sbyte val)
        {
            *(this._Ptr++) = (byte)val;
        }

        /// <summary>
        /// Stores the two bytes through a pointer cast in native byte order, then advances the
        /// pointer by two.
        /// </summary>
        public void WriteUInt16(UInt16 val)
        {
            *(UInt16*)this._Ptr = val;
            this._Ptr += 0x02;
        }

        public void WriteInt16(Int16 val)
        {
            *(Int16*)this._Ptr = val;
            this._Ptr += 0x02;
        }

        /// <summary>
        /// Stored through an Int32 pointer, so the four bytes land in the same native order as any
        /// other 32-bit write.
        /// </summary>
        public void WriteUInt32(UInt32 val)
        {
            *(Int32*)this._Ptr = (Int32)(val);
            this._Ptr += 0x04;
        }

        public void WriteInt32(Int32 val)
        {
            *(Int32*)this._Ptr = val;
            this._Ptr += 0x04;
        }

        public void WriteUInt64(UInt64 val)
        {
            *(Int64*)this._Ptr = (Int64)(val);
            this._Ptr += 0x08;
        }

        public void WriteInt64(Int64 val)
        {
            *(Int64*)this._Ptr = val;
            this._Ptr += 0x08;
        }

        public void WriteSingle(Single val)
        {
            *(Single*)this._Ptr = val;
            this._Ptr += 0x04;
        }

        public void WriteDouble(Double val)
        {
            *(Double*)this._Ptr = val;
            this._Ptr += 0x08;
        }

        /// <summary>
        /// Writes one byte: 1 for true, 0 for false.
        /// </summary>
        public void WriteBoolByte(bool val)
        {
            if (val)
            {
                *(this._Ptr++) = 0x01;
            }
            else
            {
                *(this._Ptr++) = 0x00;
            }
        }

        /// <summary>
        /// Copies byte by byte with no count in front; an empty array writes nothing, and a null
        /// array throws before anything is written.
        /// </summary>
        public void WriteArrayByte(byte[] val)
        {
            foreach (byte a in val)
            {
                *(this._Ptr++) = a;
            }
        }

        public void WriteArraySByte(sbyte[] val)
        {
            foreach (sbyte a in val)
            {
                *(this._Ptr++) = (byte)a;
            }
        }

        /// <summary>
        /// Each element goes through WriteUInt16 with no count written first, so the reader must
        /// know the element count.
        /// </summary>
        public void WriteArrayUInt16(UInt16[] val)
        {
            foreach (UInt16 a in val)
            {
                this.WriteUInt16(a);
            }
        }

        public void WriteArrayInt16(Int16[] val)
        {
            foreach (Int16 a in val)
            {
                this.WriteInt16(a);
            }
        }

        public void WriteArrayUInt32(UInt32[] val)
        {
            foreach (UInt32 a in val)
            {
                this.WriteUInt32(a);
            }
        }

        public void WriteArrayInt32(Int32[] val)
        {
            foreach (Int32 a in val)
            {
                this.WriteInt32(a);
            }
        }

        public void WriteArrayUInt64(UInt64[] val)
        {
            foreach (UInt64 a in val)
            {
                this.WriteUInt64(a);
            }
        }

        public void WriteArrayInt64(Int64[] val)
        {
            foreach (Int64 a in val)
            {
                this.WriteInt64(a);
            }
        }

        public void WriteArraySingle(Single[] val)
        {
            foreach (Single a in val)
            {
                this.WriteSingle(a);
            }
        }

        public void WriteArrayDouble(Double[] val)
        {
            foreach (Double a in val)
            {
                this.WriteDouble(a);
            }
        }

        /// <summary>
        /// Each char is cast to a single byte, so only chars below 256 keep their value; a zero
        /// byte then ends the string.
        /// </summary>
        private void _WriteStringAscii(string val)
        {
            foreach (Char a in val)
            {
                *(this._Ptr++) = (byte)a;
            }
            *(this._Ptr++) = 0x00;
        }

        public void WriteStringAscii(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                // An empty or null string writes only the single zero terminator.
                WriteByte(0x00);
            }
            else
            {
                _WriteStringAscii(str);
            }
        }


        /// <summary>
        /// The prefix counts the terminator: "abc" writes 4, then the bytes for a, b, c and 0, five
        /// bytes in all. A null or empty string writes only a zero prefix, with no terminator.
        /// </summary>
        public void WriteStringAsciiSize08(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteByte(0x00);
            }
            else
            {
                // The prefix equals str.Length + 1 only when that fits in a byte, that is for
                // strings of at most 254 chars.
                WriteByte((byte)(str.Length + 1));
                _WriteStringAscii(str);
            }
        }


        public void WriteStringAsciiSize16(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteUInt16(0x00);
            }
            else
            {
                // The prefix equals str.Length + 1 only when that fits in 16 bits, that is for
                // strings of at most 65534 chars.
                WriteUInt16((ushort)(str.Length + 1));
                _WriteStringAscii(str);
            }
        }


        public void WriteStringAsciiSize32(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteUInt32(0x00);
            }
            else
            {
                WriteUInt32((uint)(str.Length + 1));
                _WriteStringAscii(str);
            }
        }

        /// <summary>
        /// Writes each UTF-16 code unit as a native-order UInt16 and then a zero UInt16 terminator,
        /// so each char takes two bytes.
        /// </summary>
        private void _WriteStringUnicode(string p)
        {
            foreach (char a in p)
            {
                WriteUInt16(a);
            }
            WriteUInt16(0x00);
        }

        public void WriteStringUnicode(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteUInt16(0x00);
            }
            else
            {
                _WriteStringUnicode(str);
            }
        }

        /// <summary>
        /// The prefix counts chars plus the terminator, not bytes: "abc" gives prefix 4 followed by
        /// eight bytes.
        /// </summary>
        public void WriteStringUnicodeSize08(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteByte(0x00);
            }
            else
            {
                WriteByte((byte)(str.Length + 1));
                _WriteStringUnicode(str);
            }
        }

        public void WriteStringUnicodeSize16(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteUInt16(0x00);
            }
            else
            {
                WriteUInt16((ushort)(str.Length + 1));
                _WriteStringUnicode(str);
            }
        }

        public void WriteStringUnicodeSize32(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                WriteUInt32(0x00);
            }
            else
            {
                WriteUInt32((uint)(str.Length + 1));
                _WriteStringUnicode(str);
            }
        }

        /// <summary>
        /// A null array counts as length 0, so the sized writers below emit a zero count and no
        /// elements.
        /// </summary>
        private static Int32 _AryLen(UInt16[] ary)
        {
            return (ary == null) ? 0 : ary.Length;
        }

        /// <summary>
        /// Writes the elements with no count; a null array writes nothing.
        /// </summary>
        private void _AryWr(UInt16[] ary)
        {
            if (ary != null)
            {
                foreach (UInt16 a in ary)
                {
                    this.WriteUInt16(a);
                }
            }
        }

        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt16Size08(UInt16[] val)
        {
            this.WriteByte((byte)_AryLen(val));
            _AryWr(val);
        }
        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt16Size16(UInt16[] val)
        {
            this.WriteUInt16((ushort)_AryLen(val));
            _AryWr(val);
        }
        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt16Size32(UInt16[] val)
        {
            // The 32-bit count is written as a signed Int32 through WriteInt32.
            this.WriteInt32(_AryLen(val));
            _AryWr(val);
        }

        private static Int32 _AryLen(UInt32[] ary)
        {
            return (ary == null) ? 0 : ary.Length;
        }

        private void _AryWr(UInt32[] ary)
        {
            if (ary != null)
            {
                foreach (UInt32 a in ary)
                {
                    this.WriteUInt32(a);
                }
            }
        }

        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt32Size08(UInt32[] val)
        {
            this.WriteByte((byte)_AryLen(val));
            _AryWr(val);
        }
        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt32Size16(UInt32[] val)
        {
            this.WriteUInt16((ushort)_AryLen(val));
            _AryWr(val);
        }
        [Obsolete("Umoznuje uzivateli preklepy")]
        public void WriteArrayUInt32Size32(UInt32[] val)
        {
            this.WriteInt32(_AryLen(val));
            _AryWr(val);
        }

        /// <summary>
        /// Zapise jednu hodnotu podle jejiho typu.
        /// </summary>
        [Obsolete("Pomala funkce")]
        public void Write<T>(T value)
        {
            // The dispatch goes by the declared type T. Types not listed, such as Boolean or
            // String, fall through and write nothing. Each call boxes the value once.
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.UInt32: WriteUInt32((UInt32)(Object)value); break;
                case TypeCode.Int32: WriteInt32((Int32)(Object)value); break;
                case TypeCode.UInt16: WriteUInt16((UInt16)(Object)value); break;
                case TypeCode.Int16: WriteInt16((Int16)(Object)value); break;
                case TypeCode.Byte: WriteByte((Byte)(Object)value); break;
                case TypeCode.SByte: WriteSByte((SByte)(Object)value); break;
                case TypeCode.Single: WriteSingle((Single)(Object)value); break;
                case TypeCode.UInt64: WriteUInt64((UInt64)(Object)value); break;
                case TypeCode.Int64: WriteInt64((Int64)(Object)value); break;
                case TypeCode.Double: WriteDouble((Double)(Object)value); break;
            }
        }
    }
}

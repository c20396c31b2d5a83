/*
 * Records pipe traffic into a newly created file as a sequence of records, which PipeFileReader
 * reads back. Each record is a 16-byte header of magic, stream id, payload length and a zero word,
 * followed by the payload. PipeAttach hands out SaverPipe objects whose writes come back through
 * WriteStream, while attach, detach and device records go straight to _WriteStream. Locking on the
 * writer serializes every record and the dispose step. Device attach and detach calls count
 * references, and the detach that brings the count to zero disposes the writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading;
using Ixvalin.Utils.Streaming;

namespace Ixvalin.Comm.PipeFile {
	public sealed class PipeFileWriter : IDisposable {
		//***********************************
		public static String AutoFileName { get { return DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".dat"; } }
		//***********************************
		public Boolean Enabled { get; private set; }
		public string FileName { get; private set; }
		//***********************************
		List<IPipe> _Pipes = new List<IPipe>();
		FileStream  _Stream;
        //***********************************
		Boolean     _Disposed = false;
		/// <summary>
		/// Holds DeviceAttach calls minus DeviceDetach calls, and only a detach that lands on
		/// exactly zero disposes.
		/// </summary>
		Int32       _ReferenceCounter = 0;
		//***********************************
		public PipeFileWriter(string filename) {
			Enabled = false;
			FileName = filename;
			// FileMode.CreateNew throws if the file exists, so an existing recording is never
			// overwritten, and two writers made with AutoFileName in the same second collide.
			_Stream = new FileStream(FileName, FileMode.CreateNew);

			Ixvalin.Utils.Log.Logger.Log("SAVER: Creating stream '" + FileName + "'");
		} public PipeFileWriter() : this(AutoFileName) { }
		~PipeFileWriter() { _Dispose(); }
		/// <summary>
		/// The finalizer is suppressed only when this call did the closing, not on a repeat call or
		/// when there was no writable stream.
		/// </summary>
		public void Dispose() { if (this._Dispose()) GC.SuppressFinalize(this); }
		//*************************************************************************************************
		Boolean _Dispose() {
			lock (this) {
				// A constructor that threw leaves no stream, and a writer that was never disposed may
				// find its stream already finalized when its own finalizer runs.
				if (_Disposed || _Stream == null || !_Stream.CanWrite) return false;
				Ixvalin.Utils.Log.Logger.Log("SAVER: Shutting down '" + FileName + "'");
				_Stream.Flush();
				_Stream.Close();
				_Stream.Dispose();
				// Set inside the lock, so a racing write or second dispose never sees the closed stream.
				_Disposed = true;
			}
			return true;
		}

		//*************************************************************************************************
		void _WriteStream(UInt32 StreamId, Byte[] Stream) {
			// Only the two writes and the flush are under the lock, which is enough to keep one
			// record's header and payload from being split by another thread's record.
			using (FastByteWriter FBW = new FastByteWriter(32)) {
				FBW.WriteUInt32(PipeFileShared.Magic);
				FBW.WriteUInt32(StreamId);
				FBW.WriteUInt32((UInt32)Stream.Length);
				FBW.WriteUInt32((UInt32)0);

				//***********************
				lock (this) {
					// Callers check _Disposed first, but a dispose landing between that check and
					// this lock is caught here and the record is dropped.
					if (!_Disposed) {
                        // Store header
						_Stream.Write(FBW.AsArray(), 0, 16);
                        // Store real data
						_Stream.Write(Stream, 0, (Int32)Stream.Length);
						// Flush
						_Stream.Flush();
					}
				}
				//***********************
			}
		}
		//*************************************************************************************************
		internal void WriteStream(UInt32 PipeId, Byte[] Stream) {
			// Pipe data is written only while Enabled, whereas attach, detach and device records
			// bypass this gate.
			if (_Disposed) {
				Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to write to disposed stream! '" + FileName + "'");
			} else if (Enabled) {
				_WriteStream(PipeId, Stream);
			}
		}
		//*************************************************************************************************
		public IPipe PipeAttach(string pipeName) {
			if (_Disposed) {
				Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to attach pipe to disposed stream! '" + FileName + "'");
				return null;
			}

			SaverPipe SP;
			// The index is the list count, and detach nulls a slot rather than removing it, so
			// indexes are not reused: after pipes 0 and 1 and a detach of 0, the next pipe gets 2.
			lock (this) _Pipes.Add(SP = new SaverPipe(this, (UInt32)_Pipes.Count));
			Ixvalin.Utils.Log.Logger.Log("SAVER: Attaching pipe #" + SP.pipeIndex.ToString(CultureInfo.InvariantCulture) + " to '" + pipeName + "'");
			using (FastByteWriter FBW = new FastByteWriter(1024)) {
				FBW.WriteUInt32(SP.pipeIndex);
				FBW.WriteStringAsciiSize08(pipeName);
				_WriteStream(PipeFileShared.PipeAttach, FBW.AsArray());
			}
			return SP;
		}

		//*************************************************************************************************
		internal void PipeDetach(UInt32 pipeId) {
			if (_Disposed) {
				Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to detach pipe from disposed stream! '" + FileName + "'");
				return;
			}
			// Check for unconnected pipe
			if (((pipeId < 0) || (pipeId >= _Pipes.Count)) || (_Pipes[(int)pipeId] == null)) {
				Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to detach unconnected pipe! pipeId=" + pipeId.ToString(CultureInfo.CurrentCulture) + " '" + FileName + "'");
				return;
			}
			SaverPipe SP;
			lock (this) {
				SP = _Pipes[(int)pipeId] as SaverPipe;
				_Pipes[(int)pipeId] = null;
			};
			// A concurrent Close of the same pipe that nulled the slot first has written the detach.
			if (SP == null) return;

			using (FastByteWriter FBW = new FastByteWriter(1024)) {
				FBW.WriteUInt32(SP.pipeIndex);
				_WriteStream(PipeFileShared.PipeDetach, FBW.AsArray());
			}
			// PipeClosed is raised only after the detach record has been written.
			SP.OnClosed();
		}

		//*************************************************************************************************
		public void DeviceAttach(string dev) {
			if (_Disposed) { Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to attach to disposed device: '" + FileName + "'"); return; }
			Ixvalin.Utils.Log.Logger.Log("SAVER: Attaching device: '" + dev + "'");

			using (FastByteWriter FBW = new FastByteWriter(1024)) {
				// Device records use pipe id 0 and the same id-then-name layout as a pipe attach.
				FBW.WriteUInt32(0);
				FBW.WriteStringAsciiSize08(dev);
				_WriteStream(PipeFileShared.DevAttach, FBW.AsArray());
			}
			Interlocked.Increment(ref _ReferenceCounter);
		}
		//*************************************************************************************************
		public void DeviceDetach(string dev) {
			if (_Disposed) { Ixvalin.Utils.Log.Logger.Log("SAVER: Attempt to deattach from disposed device: '" + FileName + "'"); return; }
			Ixvalin.Utils.Log.Logger.Log("SAVER: Detaching device: '" + dev + "'");

			using (FastByteWriter FBW = new FastByteWriter(1024)) {
				FBW.WriteUInt32(0);
				FBW.WriteStringAsciiSize08(dev);
				_WriteStream(PipeFileShared.DevDetach, FBW.AsArray());
			}
			// After this dispose, further device or pipe calls only log, and a detach without a
			// matching attach drops the count below zero and does not dispose.
			if (Interlocked.Decrement(ref _ReferenceCounter) == 0) Dispose();
		}
		//*************************************************************************************************
		public void Enable() {
			Ixvalin.Utils.Log.Logger.Log("SAVER: ENABLE");
			this.Enabled = true;
		}
		public void Disable() {
			Ixvalin.Utils.Log.Logger.Log("SAVER: DISABLE");
			this.Enabled = false;
		}
		//*************************************************************************************************
	}
}

/*
 * Replays a file of framed records on a background thread. Each payload goes to the callback
 * registered for its stream id, and device and pipe attach or detach records raise the matching
 * event with the pipe id and name instead. Open starts the thread, which calls ReadSingleLine
 * until the position reaches the stream length and then stops, so the file is not followed as it
 * grows. Close only sets the shared flag the loop checks, while Dispose sets it, waits for the
 * thread and then closes the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Ixvalin.Utils.Streaming;

namespace Ixvalin.Comm.PipeFile {
	public class PipeFileReader: IDisposable {
		//***********************************
		private String     _FileName;
		private FileStream _Stream;
		//***********************************
		private Thread _RecvThread;
		//***********************************
		private volatile Boolean _Closed;
		//***********************************
		public Dictionary<UInt32, Action<object, Byte[]>> ReadedCallBacks = new Dictionary<UInt32, Action<object, Byte[]>>();
		//***********************************
		public PipeFileReader(string filename) {
			_FileName = filename;
			// FileShare.ReadWrite lets the file be opened while a writer still holds it open.
			_Stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
		//***********************************
		public void Dispose() { Close(); if (_RecvThread != null && _RecvThread != Thread.CurrentThread) _RecvThread.Join(); _Stream.Close(); _Stream.Dispose(); }
		//***********************************
		public void Close() { _Closed = true;  }
		public void Open() {
			_RecvThread = new Thread(_ReceiveThread) {
				Name = "File:Load:" + _FileName,
				Priority = ThreadPriority.AboveNormal
			};
			_RecvThread.Start();
		}

		//*************************************************************************************************
		public event Action<uint, string> DeviceAttached;
		public event Action<uint, string> DeviceDetached;
		public event Action<uint, string> PipeAttached;
		public event Action<uint, string> PipeDetached;
		//*************************************************************************************************
		public void _ReceiveThread() {
			while (!_Closed) {
				// Reaching the end sets _Closed, so this thread exits, and a later Open starts a
				// thread that exits at once.
				if (_Stream.Length <= _Stream.Position) {
					_Closed = true;
					break;
				}

				ReadSingleLine();
			}
		}
		//*************************************************************************************************
		public void ReadSingleLine() {
			UInt32   StreamId = 0;
			// Without a valid header the data takes id 0 and at most 1206 bytes: with 500 bytes
			// left and no magic, all 500 are read as one id-0 payload.
			UInt32 BytesToRead = Math.Min(0 + 16 + 1190, (uint)(_Stream.Length - _Stream.Position));

			{
				// A trailing header with an empty payload leaves exactly 16 bytes.
				if (BytesToRead >= 16) {
					using (var Reader = new FastByteReader(_Stream, 16)) {
						var Magic = Reader.ReadUInt32();
						// The header is magic, stream id and payload length, and the fourth word,
						// written as zero, is skipped with the rest of the 16 bytes.
						if (Magic == PipeFileShared.Magic) {
							StreamId = Reader.ReadUInt32();
							BytesToRead = Reader.ReadUInt32();
						} else {
							// Rewinds so the bytes that did not form a header are read as payload
							// instead.
							_Stream.Seek(_Stream.Position - 16, SeekOrigin.Begin);
						}
					}
				}
			}
			//*********************
			Int64 BytesRemaining = _Stream.Length - _Stream.Position;
			if (BytesRemaining < 0) BytesRemaining = 0;
			// A length past the end is clipped, so a truncated last record yields a shorter
			// payload rather than a failure.
			if (BytesToRead > BytesRemaining) BytesToRead = (UInt32)BytesRemaining;
			byte[] ReadedBytes = new byte[BytesToRead];
			_Stream.Read(ReadedBytes, 0, (int)BytesToRead);
			switch (StreamId) {
				// Ids without a registered callback are read and dropped.
				default:
					if (ReadedCallBacks.ContainsKey(StreamId))
						ReadedCallBacks[StreamId].Invoke(this, ReadedBytes);
					break;
				case PipeFileShared.DevAttach: case PipeFileShared.DevDetach: case PipeFileShared.PipeAttach: case PipeFileShared.PipeDetach: {
						using (var Reader = new FastByteReader(ReadedBytes)) { 
							UInt32 pipeid = Reader.ReadUInt32();
							// The name is one length byte then that many ASCII characters,
							// matching WriteStringAsciiSize08; a pipe detach carries none.
							string name = Reader.Remaining > 0 ? Reader.ReadStringAscii(Reader.ReadByte()) : null;
							var ev = StreamId == PipeFileShared.DevAttach ? DeviceAttached : StreamId == PipeFileShared.DevDetach ? DeviceDetached : StreamId == PipeFileShared.PipeAttach ? PipeAttached : PipeDetached;
							if (ev != null) ev(pipeid, name);
							break;
						}
					}
			}
		}
		//*************************************************************************************************
	}
}

/*
 * Per-pipe handle returned by PipeFileWriter.PipeAttach that tags data with its pipe index,
 * forwarding writes to the writer and raising PipeWritten after each write whether or not the
 * writer recorded it.
 */
using System;

namespace Ixvalin.Comm.PipeFile {
	public class SaverPipe : IPipe {
		//***********************************
		internal uint pipeIndex;
		//***********************************
		PipeFileWriter saver;
		//***********************************
		internal SaverPipe(PipeFileWriter sav, uint idx) {
			this.saver = sav;
			this.pipeIndex = idx;
		}
		//***********************************
		public void Write(byte[] data) {
			saver.WriteStream(this.pipeIndex, data); if (PipeWritten != null) PipeWritten(this, data);
		}
		//***********************************
		public void Close() {
			// The writer clears this pipe's slot, writes the detach record, then raises PipeClosed
			// through OnClosed.
			saver.PipeDetach(this.pipeIndex);
		}
		//***********************************
		public event Action<object, byte[]> PipeWritten;
		internal void OnClosed() { if (PipeClosed != null) PipeClosed(this); }
		public event Action<object> PipeClosed;
	}
}

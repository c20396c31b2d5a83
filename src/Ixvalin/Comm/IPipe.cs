/*
 * Contract for a byte channel that is written to, closed, and observed through events.
 */
using System;

namespace Ixvalin.Comm
{
    public interface IPipe
    {
        void Write(byte[] data);

        void Close();

        event Action<object, byte[]> PipeWritten;

        event Action<object> PipeClosed;
    }
}

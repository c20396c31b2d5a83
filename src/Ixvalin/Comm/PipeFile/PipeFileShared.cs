/*
 * Shared 32-bit constants for the pipe-file code: a magic value and four reserved markers counting
 * down from 0xFFFFFFFF.
 */
namespace Ixvalin.Comm.PipeFile
{
    internal static class PipeFileShared
    {
        internal const uint Magic = 0x4D525453;

        internal const uint DevAttach = 0xFFFFFFFF;

        internal const uint DevDetach = 0xFFFFFFFE;

        internal const uint PipeAttach = 0xFFFFFFFD;

        internal const uint PipeDetach = 0xFFFFFFFC;
    }
}

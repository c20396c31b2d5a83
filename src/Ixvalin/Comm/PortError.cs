/*
 * Bit flags for port error and line-change conditions. Values combine with |, and None (0) means
 * no flag is set.
 */
using System;

namespace Ixvalin.Comm
{
    [Flags]
    public enum PortError
    {
        None = 0,

        ErrRxOverrun = 1 << 0,

        ErrOverrun = 1 << 1,

        ErrParity = 1 << 2,

        ErrFrame = 1 << 3,

        ErrTxOverrun = 1 << 4,

        ChgCts = 1 << 5,

        ChgDsr = 1 << 6,

        ChgDcd = 1 << 7,

        ChgBreak = 1 << 8,

        ChgRI = 1 << 9,
    }
}

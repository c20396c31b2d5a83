/*
 * Holds network settings with defaults: TTL 32, read and write timeouts 0, and 8192-byte read and
 * write buffers, each a settable property.
 */
using System;

namespace Ixvalin.Comm
{
    public class NetParams
    {
        public Int16 Ttl { get; set; }
        public Int32 ReadTimeout { get; set; }
        public Int32 WriteTimeout { get; set; }
        public Int32 ReadBufferSize { get; set; }
        public Int32 WriteBufferSize { get; set; }
        public NetParams()
        {
            this.Ttl = 32;
            this.ReadTimeout = 0;
            this.WriteTimeout = 0;
            this.ReadBufferSize = 8192;
            this.WriteBufferSize = 8192;
        }
    }
}

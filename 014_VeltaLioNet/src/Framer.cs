/*
 * Stream deframer base: Copy takes byte slices of any size, joins them to bytes left from earlier
 * calls and lets the subclass's OnDeframe cut out packets, raising Deframed for each non-empty
 * one.
 */
namespace VeltaLio.Net
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using VeltaLio.Diagnostics;

    public abstract class Framer : IDisposable
    {
        public abstract byte[] FrameIt(byte[] data);
        public abstract bool DeframeIt(byte[] data, out byte[] deframedData);
        /// <summary>
        /// Bytes after the last complete frame; OnDeframe writes it directly through the out
        /// argument in Copy.
        /// </summary>
        private ArraySegment<byte>? unprocessed;
        private EventHandlerList handlers;
        private static readonly object DEFRAMED_EVENT = new object();

        protected Framer()
        {
            this.handlers = new EventHandlerList();
        }

        public void Copy(byte[] data, int offset, int length)
        {
            try
            {
                byte[] buf;
                if (this.unprocessed?.Count > 0)
                {
                    buf = new byte[(this.unprocessed?.Count ?? 0) + length];
                    Buffer.BlockCopy(this.unprocessed?.Array, this.unprocessed?.Offset ?? 0, buf, 0, this.unprocessed?.Count ?? 0);
                    Buffer.BlockCopy(data, offset, buf, this.unprocessed?.Count ?? 0, length);
                }
                else
                {
                    buf = new byte[length];
                    Buffer.BlockCopy(data, offset, buf, 0, length);
                }

                ArraySegment<byte> segment = new ArraySegment<byte>(buf);
                ArraySegment<byte>? packet;
                // OnDeframe returns true only while bytes remain after a packet. Example: an
                // 11-byte FrameA frame followed by 4 bytes raises the packet, then the 4-byte rest
                // returns false and stays buffered.
                while (this.OnDeframe(segment, out packet, out this.unprocessed))
                {
                    if (packet?.Count > 0)
                    {
                        this.NotifyDeframed(packet?.ToArray());
                    }

                    segment = this.unprocessed.Value;
                }

                // Handles the last call's packet: a frame ending exactly at the buffer end returns
                // false yet still sets it.
                if (packet?.Count > 0)
                {
                    this.NotifyDeframed(packet?.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Framing errors are logged as critical and rethrown to the caller.
                Logger.LogCritical(nameof(Framer), nameof(Copy), ex);
                throw;
            }
        }

        protected abstract bool OnDeframe(ArraySegment<byte> data, out ArraySegment<byte>? packet, out ArraySegment<byte>? unprocessed);

        /// <summary>
        /// Drops buffered partial bytes so the next Copy starts fresh.
        /// </summary>
        public void Clear()
        {
            this.unprocessed = null;
        }

        public event DeframedEventHandler Deframed
        {
            add { this.handlers.AddHandler(DEFRAMED_EVENT, value); }
            remove { this.handlers.RemoveHandler(DEFRAMED_EVENT, value); }
        }

        private void NotifyDeframed(byte[] data)
        {
            // Subscriber exceptions are dropped so a failing handler cannot stop later packets in
            // the same buffer.
            try
            {
                (this.handlers[DEFRAMED_EVENT] as DeframedEventHandler)?.Invoke(this, data);
            }
            catch (Exception)
            { }
        }

        public virtual void Dispose()
        {
            this.handlers?.Dispose();
        }
    }
}

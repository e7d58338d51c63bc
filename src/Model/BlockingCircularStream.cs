namespace SolteZo.Model
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// A ring of bytes between the adapter's receive thread, which writes, and the parsing thread,
    /// which reads. ReadByte and Read wait until the bytes are there; Write waits while the ring is
    /// full.
    /// </summary>
    internal class BlockingCircularStream : Stream
    {
        private readonly byte[] ring;
        /// <summary>
        /// Index of the next byte to read.
        /// </summary>
        private int head;
        /// <summary>
        /// Number of bytes written and not read yet.
        /// </summary>
        private int count;

        public BlockingCircularStream(int capacity)
        {
            ring = new byte[capacity];
        }

        public override int ReadByte()
        {
            lock (ring)
            {
                while (count == 0)
                {
                    Monitor.Wait(ring);
                }
                int b = ring[head];
                head = (head + 1) % ring.Length;
                count--;
                Monitor.PulseAll(ring);
                return b;
            }
        }

        /// <summary>
        /// Returns only when all size bytes have been read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buffer[offset + i] = (byte)ReadByte();
            }
            return size;
        }

        public override void Write(byte[] buffer, int offset, int size)
        {
            lock (ring)
            {
                for (int i = 0; i < size; i++)
                {
                    while (count == ring.Length)
                    {
                        Monitor.PulseAll(ring);
                        Monitor.Wait(ring);
                    }
                    ring[(head + count) % ring.Length] = buffer[offset + i];
                    count++;
                }
                Monitor.PulseAll(ring);
            }
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override void Flush()
        {
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}

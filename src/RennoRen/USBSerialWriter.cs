/*
 * Forwards ISerialWriter calls to one LibUsbDotNet bulk-out endpoint writer opened in the
 * constructor.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace RennoRen
{
    /// <summary>
    /// Wraps one LibUsbDotNet bulk-out endpoint behind ISerialWriter; the write twin of
    /// USBSerialReader.
    /// </summary>
    class USBSerialWriter : ISerialWriter
    {
        private UsbEndpointWriter m_writer;

        public USBSerialWriter(UsbDevice device, WriteEndpointID id)
        {
            this.m_writer = device.OpenEndpointWriter(id);
        }

        public int write(byte[] buffer, int timeout, out int transferLength)
        {
            // The library ErrorCode is cast to int, so 0 means success.
            return (int)this.m_writer.Write(buffer, timeout, out transferLength);
        }

        public int write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            return (int)this.m_writer.Write(buffer, offset, count, timeout, out transferLength);
        }

        public void close()
        {
            // Drops only the reference; the device itself is closed by its owner, after its
            // endpoints.
            this.m_writer = null;
        }
    }
}

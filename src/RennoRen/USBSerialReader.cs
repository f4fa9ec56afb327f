/*
 * Adapts a LibUsbDotNet endpoint reader to ISeralReader. The constructor opens the endpoint, and
 * each read returns the library error code as an int and resets the endpoint after a failure.
 * close flushes the reader and drops it.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace RennoRen
{
    class USBSerialReader : ISeralReader
    {
        private UsbEndpointReader m_reader;
        private UsbDevice m_device;

        public USBSerialReader(UsbDevice device, ReadEndpointID id)
        {
            this.m_device = device;
            this.m_reader = device.OpenEndpointReader(id);

        }

        public int read(byte[] buffer, int timeout, out int transferLength)
        {
            ErrorCode ec = this.m_reader.Read(buffer, timeout, out transferLength);
            if (ec != ErrorCode.Success)
            {
                // The reset runs before the code is returned, so the next read starts on a reset
                // endpoint. transferLength still reports what arrived.
                this.m_reader.Reset();
            }
            return (int)ec;
        }

        public int read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            ErrorCode ec = this.m_reader.Read(buffer, offset, count, timeout, out transferLength);
            if (ec != ErrorCode.Success)
            {
                this.m_reader.Reset();
            }
            return (int)ec;
        }

        public void close()
        {
            this.m_reader.ReadFlush();
            // Clearing the reference means a read after close hits a null reader, so close must be
            // the last call.
            this.m_reader = null;
        }
    }
}

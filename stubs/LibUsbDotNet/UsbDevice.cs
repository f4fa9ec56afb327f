// Stand-in for the LibUsbDotNet library (not served by any registry). The "device" is the logger
// stand-in (stubs/logger), reached over TCP at the address in the environment variable
// USB_DEVICE_ADDRESS (host:port). Host to device, each transfer goes as its 4-byte little-endian
// length, then its bytes; device to host, the bytes come as they are (stubs/logger/logger.py).
using System;
using System.Net.Sockets;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public enum ErrorCode
    {
        Success = 0,
        IoTimedOut = -1,
        IoEndpointClosed = -2,
        IoSyncFailed = -3
    }

    public class UsbDevice
    {
        private TcpClient m_client;
        private NetworkStream m_stream;

        private UsbDevice(TcpClient client)
        {
            m_client = client;
            m_stream = client.GetStream();
        }

        /// <summary>
        /// Null when no device answers: the variable is unset, malformed or the connection is
        /// refused.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            string strAddress = Environment.GetEnvironmentVariable("USB_DEVICE_ADDRESS");
            if (string.IsNullOrEmpty(strAddress) || strAddress.LastIndexOf(':') < 0)
            {
                return null;
            }
            int iColon = strAddress.LastIndexOf(':');
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(strAddress.Substring(0, iColon), int.Parse(strAddress.Substring(iColon + 1)));
                client.NoDelay = true;
                return new UsbDevice(client);
            }
            catch (Exception)
            {
                client.Close();
                return null;
            }
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID id)
        {
            return new UsbEndpointReader(m_client, m_stream);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID id)
        {
            return new UsbEndpointWriter(m_stream);
        }

        public bool Close()
        {
            m_client.Close();
            return true;
        }
    }

    public class UsbEndpointReader
    {
        private TcpClient m_client;
        private NetworkStream m_stream;

        internal UsbEndpointReader(TcpClient client, NetworkStream stream)
        {
            m_client = client;
            m_stream = stream;
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return Read(buffer, 0, buffer.Length, timeout, out transferLength);
        }

        /// <summary>
        /// Waits until count bytes came or the timeout passed; Success only when all came.
        /// </summary>
        public ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            try
            {
                while (transferLength < count)
                {
                    int iLeft = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (iLeft <= 0)
                    {
                        return ErrorCode.IoTimedOut;
                    }
                    m_client.ReceiveTimeout = iLeft;
                    int n = m_stream.Read(buffer, offset + transferLength, count - transferLength);
                    if (n == 0)
                    {
                        return ErrorCode.IoEndpointClosed;
                    }
                    transferLength += n;
                }
            }
            catch (Exception)
            {
                return (DateTime.Now >= end) ? ErrorCode.IoTimedOut : ErrorCode.IoSyncFailed;
            }
            return ErrorCode.Success;
        }

        /// <summary>
        /// Drops what came and was not read, so the next read starts on a new reply.
        /// </summary>
        public ErrorCode ReadFlush()
        {
            byte[] buffer = new byte[4096];
            try
            {
                while (m_client.Connected && m_stream.DataAvailable)
                {
                    m_stream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception)
            {
                return ErrorCode.IoSyncFailed;
            }
            return ErrorCode.Success;
        }

        public ErrorCode Reset()
        {
            return ReadFlush();
        }
    }

    public class UsbEndpointWriter
    {
        private NetworkStream m_stream;

        internal UsbEndpointWriter(NetworkStream stream)
        {
            m_stream = stream;
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return Write(buffer, 0, buffer.Length, timeout, out transferLength);
        }

        public ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            byte[] frame = new byte[4 + count];
            BitConverter.GetBytes(count).CopyTo(frame, 0);
            Array.Copy(buffer, offset, frame, 4, count);
            try
            {
                m_stream.WriteTimeout = timeout;
                m_stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                return ErrorCode.IoSyncFailed;
            }
            transferLength = count;
            return ErrorCode.Success;
        }
    }
}

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// The stand-in has one device, the one at USB_DEVICE_ADDRESS, whatever the ids.
    /// </summary>
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vendorId, int productId)
        {
        }
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01
    }
}

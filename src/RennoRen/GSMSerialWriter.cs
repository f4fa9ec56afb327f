/*
 * Writes bytes to a serial port it does not own and returns 0 when Write returns or 1 when it
 * throws, with the exception logged.
 */
using System;
using System.IO.Ports;

namespace RennoRen
{
    /// <summary>
    /// Запись в последовательный порт GSM модема: 0 - записано, 1 - таймаут или ошибка
    /// </summary>
    class GSMSerialWriter : ISerialWriter
    {
        private SerialPort m_serialPort;

        public GSMSerialWriter(SerialPort serialPort)
        {
            m_serialPort = serialPort;
        }

        public int write(byte[] buffer, int timeout, out int transferLength)
        {
            return write(buffer, 0, buffer.Length, timeout, out transferLength);
        }

        public int write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                // The timeout is set again on every call, so each write runs under the value its
                // caller passes.
                m_serialPort.WriteTimeout = timeout;
                m_serialPort.Write(buffer, offset, count);
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                return 1;
            }
            // On failure transferLength stays 0; on success the whole block is reported as sent,
            // e.g. count 64 gives 64.
            transferLength = count;
            return 0;
        }

        // Порт принадлежит GSMModem, он его и закрывает
        public void close()
        {
        }
    }
}

using System;
using System.IO.Ports;

namespace RennoRen
{
    /// <summary>
    /// Чтение из последовательного порта GSM модема: 0 - все байты приняты, 1 - таймаут или ошибка
    /// </summary>
    class GSMSerialReader : ISeralReader
    {
        private SerialPort m_serialPort;

        public GSMSerialReader(SerialPort serialPort)
        {
            m_serialPort = serialPort;
        }

        public int read(byte[] buffer, int timeout, out int transferLength)
        {
            return read(buffer, 0, buffer.Length, timeout, out transferLength);
        }

        /// <summary>
        /// Данные приходят частями: читаем, пока не придут все count байт или не выйдет время
        /// </summary>
        public int read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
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
                        return 1;
                    }
                    m_serialPort.ReadTimeout = iLeft;
                    transferLength += m_serialPort.Read(buffer, offset + transferLength, count - transferLength);
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                return 1;
            }
            return 0;
        }

        // Порт принадлежит GSMModem, он его и закрывает
        public void close()
        {
        }
    }
}

/*
 * Provides the shared base for a device handler that talks over a serial link. It builds short
 * command packets, sends them through the ISerialWriter and reads replies through the
 * ISeralReader. Any nonzero driver code is logged and then raised as a SerialDriverException, so
 * the transfer helpers return true or throw. The device operations (open, readParams, readVersion
 * and the like) throw NotImplementedException here and must be overridden, while initialize and
 * idle do nothing. This class never assigns m_serialWriter or m_serialReader, so they must be set
 * before any transfer. Observers added through addObserver receive events from notifyObservers in
 * the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;
using log4net;

namespace RennoRen
{
    public abstract class AbstractSerialHandler : ISerialHandler, IObservable
    {
        /// <summary>
        /// Receive buffer. In serialTransaction its first 4 bytes hold the length prefix, which
        /// leaves at most 16380 bytes for the payload.
        /// </summary>
        protected byte[] m_dataBufRx = new byte[16384];
        /// <summary>
        /// Transmit buffer. The form methods write at most 6 bytes into it.
        /// </summary>
        protected byte[] m_dataBufTx = new byte[512];
        protected ISerialWriter m_serialWriter;
        protected ISeralReader m_serialReader;
        protected int m_iErrorCode; // код последней ошибки
        protected int m_iBytesRead; // колличество данных, прочитанных в turnserialTransaction
        protected CultureInfo m_cultureInfo; // данные о локации пк
        private List<IObserver> m_vObservers = new List<IObserver>();

        protected IsBreakEventHandler m_isBreakEventHandler;

        /// <summary>
        /// Supplies the localized "usb_write_error" and "usb_read_error" prefixes that start the
        /// error messages and exceptions.
        /// </summary>
        protected ResourceManager m_resourceManager = new ResourceManager("BrineVel.MainFormLocale", Assembly.GetExecutingAssembly());

        virtual public void initialize(object bodyArgument) { }

        // Установка данных о культуре системы
        public void setCultureInfo(CultureInfo cultureInfo)
        {
            m_cultureInfo = cultureInfo;
        }

        public void setBreakEventHandler(IsBreakEventHandler handler)
        {
            m_isBreakEventHandler = handler;
        }

        virtual protected int formCommandRequest(byte[] buffer, SerialHandlerStatus command)
        {
            // Each packet starts with the command byte followed by its bitwise complement, both
            // truncated to 8 bits; a command value of 0x05 gives the bytes 05 FA.
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~((int)command));
            return 2;
        }


        /// <summary>
        /// Writes count bytes (timeout argument 2000) and reads a 4-byte length header (4000).
        /// After checking that length, it reads the payload into readBuffer from offset 4 (6000).
        /// On return, bytesRead holds the count from the payload read only, and readBuffer[0..3]
        /// still holds the header.
        /// </summary>
        virtual protected bool serialTransaction(byte[] writeBuffer, int count, byte[] readBuffer, out int bytesRead)
        {
            int bytesWritten;

            m_iErrorCode = m_serialWriter.write(writeBuffer, 0, count, 2000, out bytesWritten);
            if (m_iErrorCode != 0)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_write_error") + m_iErrorCode + " , записанно " + bytesWritten + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_write_error") + m_iErrorCode + " , записанно " + bytesWritten + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_write_error") + m_iErrorCode);
            }

            
            // Waits 50 ms between the write and the first read.
            Thread.Sleep(50);

            m_iErrorCode = m_serialReader.read(readBuffer, 0, 4, 4000, out bytesRead);
            if (m_iErrorCode != 0)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_read_error") + m_iErrorCode);
            }

            DebugLogger.log("Приняли длину посылки: " + bytesRead + " байт");
            Logger.log.Debug("Приняли длину посылки: " + bytesRead + " байт");

            DebugLogger.log("Длина приемной посылки: " + NumericUtils.arrayToInt(readBuffer));
            Logger.log.Debug("Длина приемной посылки: " + NumericUtils.arrayToInt(readBuffer));

            // The header length must fit the space after the prefix. With a 16384-byte buffer the
            // accepted range is 0 to 16380, so a header of 20000 throws before any payload read.
            long dataLength = (long)NumericUtils.arrayToInt(readBuffer);
            if (dataLength < 0 || dataLength > readBuffer.Length - 4)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_read_error") + " длина посылки " + dataLength + " байт превышает размер буфера " + (readBuffer.Length - 4) + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_read_error") + " длина посылки " + dataLength + " байт превышает размер буфера " + (readBuffer.Length - 4) + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_read_error") + " длина посылки " + dataLength);
            }

            // Reading from offset 4 keeps the header in place, so the payload starts at
            // readBuffer[4].
            m_iErrorCode = m_serialReader.read(readBuffer, 4, (int)dataLength, 6000, out bytesRead);
            if (m_iErrorCode != 0)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_read_error") + m_iErrorCode);
            }

            DebugLogger.log("Приняли посылку в " + bytesRead + " байт");

            return true; // всё ОК
        }

        /// <summary>
        /// Runs only the write half of serialTransaction, with the same 2000 timeout and the same
        /// log-then-throw handling.
        /// </summary>
        protected bool serialWrite(byte[] buffer, int count, out int bytesWritten)
        {
            m_iErrorCode = m_serialWriter.write(buffer, 0, count, 2000, out bytesWritten);
            if (m_iErrorCode != 0)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_write_error") + m_iErrorCode + " , записанно " + bytesWritten + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_write_error") + m_iErrorCode + " , записанно " + bytesWritten + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_write_error") + m_iErrorCode);
            }
            return true;
        }

        /// <summary>
        /// Performs a single read with no length header. The caller chooses the offset and count,
        /// and the timeout argument is 4000.
        /// </summary>
        virtual protected bool serialRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
			m_iErrorCode = m_serialReader.read(buffer, offset, count, 4000, out bytesRead);
			if (m_iErrorCode != 0)
            {
                DebugLogger.log(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                Logger.log.Debug(m_resourceManager.GetString("usb_read_error") + m_iErrorCode + " , прочитано " + bytesRead + " байт");
                throw new SerialDriverException(m_resourceManager.GetString("usb_read_error") + m_iErrorCode);
            }
			return true;
        }


        /// <summary>
        /// Appends ptr as a 16-bit little-endian value and discards the higher bits; a ptr of
        /// 0x1234 gives the bytes 34 12, for a 4-byte packet.
        /// </summary>
        virtual protected int formRegistrTransBuffer(byte[] buffer, SerialHandlerStatus command, int ptr)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~((int)command));
            buffer[2] = (byte)(ptr);
            buffer[3] = (byte)(ptr >> 8);
            return 4;
        }

        /// <summary>
        /// Appends ptr as a 32-bit little-endian value for a 6-byte packet; 0x01020304 gives the
        /// bytes 04 03 02 01.
        /// </summary>
        virtual protected int formCommandReadTransBuffer(byte[] buffer, SerialHandlerStatus command, int ptr)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~((int)command));
            buffer[2] = (byte)(ptr);
            buffer[3] = (byte)(ptr >> 8);
            buffer[4] = (byte)(ptr >> 16);
            buffer[5] = (byte)(ptr >> 24);
            return 6;
        }

        /// <summary>
        /// Builds the same 2-byte packet as formCommandRequest.
        /// </summary>
        virtual protected int formSimpleCommand(byte[] buffer, SerialHandlerStatus command)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~((int)command));
            return 2;
        }

        
        virtual public int getErrorCode() { return m_iErrorCode; }

        /// <summary>
        /// Each device operation must be overridden by a subclass before it is called.
        /// </summary>
        virtual public SerialHandlerStatus readParams() { throw new NotImplementedException(); }
		virtual public SerialHandlerStatus readParams(int idx) { throw new NotImplementedException(); }
        virtual public SerialHandlerStatus open() { throw new NotImplementedException(); }
       
        virtual public SerialHandlerStatus readVersion() { throw new NotImplementedException(); }
        
        virtual public SerialHandlerStatus close() { throw new NotImplementedException(); }

        virtual public SerialHandlerStatus readScreenshot() { throw new NotImplementedException(); }
        virtual public SerialHandlerStatus sendKey(char key) { throw new NotImplementedException(); }

        virtual public void idle() { }

        // Observer interface members
        virtual public void addObserver(IObserver o)
        {
            // Duplicates are allowed, so an observer added twice is notified twice; removeObserver
            // takes out only one occurrence.
            m_vObservers.Add(o);
        }

        virtual public void removeObserver(IObserver o)
        {
            m_vObservers.Remove(o);
        }

        virtual public void notifyObservers(NotifyEvent oevent)
        {
            // The list is enumerated directly, so an observer must not add or remove observers
            // from inside update, because List throws when it is changed during a foreach.
            foreach (IObserver o in m_vObservers)
            {
                o.update(this, oevent);
            };
        }


        //Дополняющие методы
        public int getReadedDataLength() { return m_iBytesRead; }
        /// <summary>
        /// Returns the receive array itself, not a copy, so later reads overwrite what the caller
        /// holds.
        /// </summary>
        public byte[] getReadedDataBuffer() { return m_dataBufRx; }

        public virtual SerialHandlerStatus readDataLength(int iProcIdx) { throw new NotImplementedException(); }

        public virtual SerialHandlerStatus readProcHeader(int iProcIdx) { throw new NotImplementedException(); }

        public virtual SerialHandlerStatus readProcPart(int length) { throw new NotImplementedException(); }

        public virtual SerialHandlerStatus readPageFlash(int iPageNum) { throw new NotImplementedException(); }

        /// <summary>
        /// Reports the buffer's capacity, not the number of bytes actually received.
        /// </summary>
        public virtual int getReadDataSize() { return m_dataBufRx.Length; }

        public virtual SerialHandlerStatus readBatteryLevel() { throw new NotImplementedException(); }
    }
}

/*
 * Exchanges commands and replies with a remote device over a GSM modem's serial port, for version,
 * parameter, process and flash-page reads. Each request is built in m_dataBufTx as a command byte,
 * its bitwise complement, an optional little-endian argument and a CRC from GSMModem.addCRC.
 * Replies land in m_dataBufRx and are accepted only when GSMModem.checkCRC matches them against
 * the request bytes. Most read methods retry up to MAX_ATTEMPT times with a one-second pause, stop
 * early when the break handler reports an interrupt, and return the next SerialHandlerStatus for
 * the caller's state machine. initialize must run before open and the reads, and readProcHeader
 * must run before readProcPart, because it seeds the page address that readProcPart advances.
 */
using log4net;
using System;
using System.Threading;

namespace RennoRen {
    /// <summary>
    /// Buffers, byte counts, error code, reader, writer and break handler used here come from
    /// AbstractSerialHandler; this class supplies the GSM-specific framing and retry logic on top
    /// of them.
    /// </summary>
    public class GSMSerialHandler : AbstractSerialHandler {
        /// <summary>
        /// Public and writable, so changing it alters the retry count of every read method for all
        /// later calls.
        /// </summary>
        public static int MAX_ATTEMPT = 10;

        /// <summary>
        /// The one shared instance, created with the type; all callers share its buffers and page
        /// address, so calls must not overlap.
        /// </summary>
        private static GSMSerialHandler m_instance = new GSMSerialHandler();

        /// <summary>
        /// Timeout passed to every read from the port; writes in serialTransaction use their own
        /// value of 2000.
        /// </summary>
        private const int READ_TIMEOUT = 6000;

        /// <summary>
        /// Modem set by initialize; it supplies the serial port and the connect and disconnect
        /// calls.
        /// </summary>
        private GSMModem m_gsmModem;

        /// <summary>
        /// Next flash page for sequential reads: readProcHeader sets it from the reply, and
        /// readProcPart sends it and then increments it after each accepted page.
        /// </summary>
        private int m_iPageAddr;

        public static GSMSerialHandler getInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// An argument that is not a GSMModem leaves the previously stored modem in place; the
        /// reader and writer are rebuilt on its port every time.
        /// </summary>
        public override void initialize(object bodyArgument)
        {
            if (bodyArgument is GSMModem)
            {
                m_gsmModem = (GSMModem)bodyArgument;
            }
            m_serialReader = new GSMSerialReader(m_gsmModem.getSerialPort());
            m_serialWriter = new GSMSerialWriter(m_gsmModem.getSerialPort());
        }

        /// <summary>
        /// Builds a 4-byte frame: command, its complement, then the CRC appended from offset 2. For
        /// a command value of 5, bytes 0 and 1 are 0x05 and 0xFA.
        /// </summary>
        protected override int formCommandRequest(byte[] buffer, SerialHandlerStatus command)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~command);
            GSMModem.addCRC(buffer, 2);
            return 4;
        }

        /// <summary>
        /// Sends the short RdParam request through serialTransaction, which reads a 4-byte length
        /// prefix and then the body. Unlike the indexed overload, a good reply does not trim
        /// m_iBytesRead, and the next state is RdProcLength.
        /// </summary>
        public override SerialHandlerStatus readParams()
        {
            DebugLogger.log("readParams");
            Logger.log.Debug("readParams");
            // The request is built once and resent unchanged on every attempt; checkCRC reads its
            // first bytes again, so m_dataBufTx must stay untouched until the check.
            int iWrittenBytes = formCommandRequest(m_dataBufTx, SerialHandlerStatus.RdParam);
            Exception exception = null;
            int i = 0;
            while (i < MAX_ATTEMPT) {
                try {
                    if (serialTransaction(m_dataBufTx, iWrittenBytes, m_dataBufRx, out m_iBytesRead))
                    {
                        // serialTransaction reports only the body count, so 4 is added to cover
                        // the length prefix in front of it: an 18-byte body is checked as 22
                        // bytes.
                        if (checkCRC(m_dataBufTx, 2, m_dataBufRx, m_iBytesRead + 4))
                        {
                            return SerialHandlerStatus.RdProcLength;
                        }
                        else
                        {
                            DebugLogger.log("CRC Error");
                            throw new SerialDriverException("CRC Error");
                        }
                    }
                    else
                    {
                        // serialTransaction returns false only after it sees the break flag. The
                        // flag is asked again here and turned into an exception, so the catch
                        // below ends the loop.
                        if (m_isBreakEventHandler())
                        {
                            DebugLogger.log("Прерванно пользователем!");
                            throw new SerialDriverException("Прерванно пользователем!");
                        }
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
                ++i;
            }
            // After the last attempt, or an interrupt, the most recent failure reaches the caller.
            // Its stack trace was logged above, because throwing the caught object again resets
            // it.
            throw exception;
        }

        /// <summary>
        /// Sends RdParam with a 32-bit index in an 8-byte frame and checks the CRC against its
        /// first 6 bytes. On success, the 2 CRC bytes are dropped from the count, so a 130-byte
        /// body reports 128.
        /// </summary>
        public override SerialHandlerStatus readParams(int idx)
        {
			DebugLogger.log("readParams: " + idx);
            Logger.log.Debug("readParams: " + idx);
			int iWrittenBytes = formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdParam, idx);
			Exception exception = null;
            int i = 0;
            while (i < MAX_ATTEMPT) {
                try {
                    if (serialTransaction(m_dataBufTx, iWrittenBytes, m_dataBufRx, out m_iBytesRead))
                    {
                        if (checkCRC(m_dataBufTx, 6, m_dataBufRx, m_iBytesRead + 4))
                        {
                            m_iBytesRead -= 2;
                            return SerialHandlerStatus.RdParam;
                        }
                        else
                        {
							DebugLogger.log("CRC Error");
                            throw new SerialDriverException("CRC Error");
                        }
                    }
                    else
                    {
                        if (m_isBreakEventHandler())
                        {
                            throw new SerialDriverException("Прерванно пользователем!");
                        }
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
                ++i;
            }
            throw exception;
        }

        /// <summary>
        /// Opens the modem link. The next state is RdVersion on success, Close on a silent failure,
        /// and an exception when the modem reports a cause.
        /// </summary>
        public override SerialHandlerStatus open()
        {
            SerialDriverException[] exception = new SerialDriverException[1];
            // connectToZaldarex reports a failure through the one-element array; with no exception in
            // it the link is treated as simply closed rather than as an error.
            if (!m_gsmModem.connectToZaldarex(exception))
            {
                if(exception[0] != null)
                    throw new SerialDriverException(exception[0].Message, true);
                return SerialHandlerStatus.Close;
            }
            return SerialHandlerStatus.RdVersion;
        }

        /// <summary>
        /// Performs one request/reply exchange. It writes count bytes, waits 50 ms, then reads the
        /// 4-byte length prefix into readBuffer[0..3] and the body it announces from offset 4.
        /// bytesRead ends up holding the body count alone. The method returns false, with bytesRead
        /// 0, only when the break flag is set between stages; every I/O error becomes an exception.
        /// </summary>
        protected override bool serialTransaction(byte[] writeBuffer, int count, byte[] readBuffer, out int bytesRead)
        {
			int num;
			m_iErrorCode = m_serialWriter.write(writeBuffer, 0, count, 2000, out num);
            if (m_iErrorCode != 0)
            {
				DebugLogger.log("Ошибка при записи: " + m_iErrorCode + " , записанно " + num + " байт");
				Logger.log.Debug("Ошибка при записи: " + m_iErrorCode + " , записанно " + num + " байт");
				throw new SerialDriverException("Ошибка при записи: " + m_iErrorCode);
            }
            if (m_isBreakEventHandler())
            {
                bytesRead = 0;
                return false;
            }
            Thread.Sleep(50);
            // The prefix is read into the start of readBuffer, and its decoded value decides how
            // many body bytes the second read asks for.
            m_iErrorCode = m_serialReader.read(readBuffer, 0, 4, READ_TIMEOUT, out bytesRead);
            if (m_iErrorCode != 0)
            {
				DebugLogger.log("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				Logger.log.Debug("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				throw new SerialDriverException("Ошибка при чтении: " + m_iErrorCode);
            }

			DebugLogger.log("Приняли длину посылки: " + bytesRead + " байт");
			Logger.log.Debug("Приняли длину посылки: " + bytesRead + " байт");

			DebugLogger.log("Длина приемной посылки: " + NumericUtils.arrayToInt(readBuffer));
			Logger.log.Debug("Длина приемной посылки: " + NumericUtils.arrayToInt(readBuffer));

            if (m_isBreakEventHandler())
            {
                bytesRead = 0;
                return false;
            }
            // Caps the body at 1024 bytes, so an accepted reply fills readBuffer up to index 1027
            // at most; a larger announced length fails the attempt before anything more is read.
            if (NumericUtils.arrayToInt(readBuffer) > 1024)
            {
				DebugLogger.log("Недопустимая длина приемной посылки");
				Logger.log.Debug("Недопустимая длина приемной посылки");
				throw new SerialDriverException("Недопустимая длина приемной посылки");
            }

            // This read overwrites bytesRead, so the prefix's 4 bytes are not counted: a prefix
            // announcing 20 leaves 20 here, with data in readBuffer[4..23].
            m_iErrorCode = m_serialReader.read(readBuffer, 4, (int)NumericUtils.arrayToInt(readBuffer), READ_TIMEOUT, out bytesRead);
            if (m_iErrorCode != 0)
            {
				DebugLogger.log("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				Logger.log.Debug("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				throw new SerialDriverException("Ошибка при чтении: " + m_iErrorCode);
            }

			DebugLogger.log("Приняли посылку в " + bytesRead + " байт");
			Logger.log.Debug("Приняли посылку в " + bytesRead + " байт");
            return true;
        }

        /// <summary>
        /// Same exchange as readParams without an index, but the 2 CRC bytes are trimmed from
        /// m_iBytesRead and the next state is RdParam.
        /// </summary>
        public override SerialHandlerStatus readVersion()
        {
			DebugLogger.log("readVersion");
            Logger.log.Debug("readVersion");
            int iWrittenBytes = formCommandRequest(m_dataBufTx, SerialHandlerStatus.RdVersion);
            Exception exception = null;
            int i = 0;
            while (i < MAX_ATTEMPT) {
                try {
                    if (serialTransaction(m_dataBufTx, iWrittenBytes, m_dataBufRx, out m_iBytesRead))
                    {
                        if (checkCRC(m_dataBufTx, 2, m_dataBufRx, m_iBytesRead + 4))
                        {
                            m_iBytesRead -= 2;
                            return SerialHandlerStatus.RdParam;
                        }
                        else
                        {
							DebugLogger.log("CRC Error");
                            Logger.log.Debug("CRC Error");
                            throw new SerialDriverException("CRC Error");
                        }
                    }
                    else
                    {
                        if (m_isBreakEventHandler())
                        {
                            throw new SerialDriverException("Прерванно пользователем!");
                        }
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
                ++i;
            }
            throw exception;
        }

        /// <summary>
        /// Forwards to the modem's CRC check. The request bytes named by dataOutSize and the first
        /// size reply bytes take part in it.
        /// </summary>
        private static bool checkCRC(byte[] bufferOut, int dataOutSize, byte[] bufferIn, int size)
        {
            return GSMModem.checkCRC(bufferOut, dataOutSize, bufferIn, size);
        }

        /// <summary>
        /// Disconnect errors are logged and swallowed, so closing always yields Idle.
        /// </summary>
        public override SerialHandlerStatus close()
        {
            try
            {
                m_gsmModem.disconnectZaldarex();
            }
            catch (Exception exception)
            {
                Logger.log.Error(exception.Message, exception);
                Logger.log.Error(exception.StackTrace);
            }
            return SerialHandlerStatus.Idle;
        }

        /// <summary>
        /// Screenshots are not available over this link.
        /// </summary>
        public override SerialHandlerStatus readScreenshot()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Key presses are not available over this link.
        /// </summary>
        public override SerialHandlerStatus sendKey(char key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a 6-byte frame with a 16-bit little-endian argument before the CRC. ptr 0x1234
        /// gives bytes 0x34 and 0x12; any bits above 16 are dropped.
        /// </summary>
        protected override int formRegistrTransBuffer(byte[] buffer, SerialHandlerStatus command, int ptr)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~command);
            buffer[2] = (byte)(ptr);
            buffer[3] = (byte)(ptr >> 8);
            GSMModem.addCRC(buffer, 4);
            return 6;
        }

        /// <summary>
        /// Requests a process result by 16-bit index and reads its prefix, its first 512-byte page
        /// and its CRC in separate reads. A good reply seeds m_iPageAddr, sets m_iBytesRead to 512
        /// and leads to RdProcPart.
        /// </summary>
        public override SerialHandlerStatus readProcHeader(int iProcIdx)
        {
			DebugLogger.log("readProcHeader");
            Logger.log.Debug("readProcHeader");
			int iBytesWritten;
            int iFormCommandReadTransBufferLen = formRegistrTransBuffer(m_dataBufTx, SerialHandlerStatus.Send_GetResult, iProcIdx);
            Exception exception = null;
            for (int i = 0; i < MAX_ATTEMPT; ++i) {
                try {
                   // A failed write retries at once, without the one-second pause, unless an
                   // interrupt is flagged.
                   if(!serialWrite(m_dataBufTx, iFormCommandReadTransBufferLen, out iBytesWritten))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
					DebugLogger.log("Отправили посылку в " + iBytesWritten + " байт где заголовок: " + iProcIdx);
                    Logger.log.Debug("Отправили посылку в " + iBytesWritten + " байт где заголовок: " + iProcIdx);
                    
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");

					// Only the 4-byte size prefix is read here; the page follows in a second read
					// at offset 4.
					if (!serialRead(m_dataBufRx, 0, 4, out m_iBytesRead))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
					DebugLogger.log("Приняли посылку в " + m_iBytesRead + " байт");
					Logger.log.Debug("Приняли посылку в " + m_iBytesRead + " байт");
					int size = (int)NumericUtils.arrayToInt(m_dataBufRx, 0);
					// Replies announcing fewer than 512 bytes fail this attempt and the command is
					// resent; the page and CRC that follow are read off first, so the next attempt
					// starts at a fresh reply.
					if (size < 512)
					{
						DebugLogger.log("размер данных меньше 512 байт, а именно: " + size);
                        Logger.log.Debug("размер данных меньше 512 байт, а именно: " + size);
						serialRead(m_dataBufRx, 4, 512 + 2, out m_iBytesRead);
						throw new SerialDriverException("размер данных меньше 512 байт, а именно: " + size);
					}
					else
                    {
						DebugLogger.log("размер данных: " + size);
                        Logger.log.Debug("размер данных: " + size);
                    }

					// читаем первые 512 байт данных и контрольную сумму
                    if (serialRead(m_dataBufRx, 4, 512 + 2, out m_iBytesRead))
                    {
						DebugLogger.log("приняли первые " + m_iBytesRead + " байт данных");
                        Logger.log.Debug("приняли первые " + m_iBytesRead + " байт данных");
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
					}
					// проверяем контрольную сумму
					if (checkCRC(m_dataBufTx, 4, m_dataBufRx, m_iBytesRead + 4))
					{
						// The value is decoded from offset 8, the fifth byte after the prefix. If
						// it decodes to 99, the next readProcPart asks for page 100. m_iBytesRead
						// then reports only the 512 data bytes.
						m_iPageAddr = (int)NumericUtils.arrayToInt(m_dataBufRx, 8) + 1;// пропустить очередной блок данных
						m_iBytesRead = 512;
                        return SerialHandlerStatus.RdProcPart;
                    }
					else
					{
					    DebugLogger.log("CRC Error");
					    Logger.log.Debug("CRC Error");
					    throw new SerialDriverException("CRC Error");
					}
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
            }
            throw exception;
        }

        /// <summary>
        /// Makes one read at the given offset and returns true, or throws when the reader reports a
        /// non-zero error code, which stays in m_iErrorCode.
        /// </summary>
        protected override bool serialRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
			m_iErrorCode = m_serialReader.read(buffer, offset, count, READ_TIMEOUT, out bytesRead);
			if (m_iErrorCode != 0)
			{
				DebugLogger.log("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				Logger.log.Debug("Ошибка при чтении: " + m_iErrorCode + " , прочитано " + bytesRead + " байт");
				throw new SerialDriverException("Ошибка при чтении: "  + m_iErrorCode);
			}
			return true;
        }

        /// <summary>
        /// Sends GetPointNum with a 16-bit index and reads a fixed 10-byte reply in one call. The
        /// decoded size is only logged; the reply stays in m_dataBufRx with m_iBytesRead as read,
        /// and the next state is RdDataFlash.
        /// </summary>
        public override SerialHandlerStatus readDataLength(int iProcIdx)
        {
			DebugLogger.log("readDataLength");
            Logger.log.Debug("readDataLength");
			int iBytesWritten;
            int iFormCommandReadTransBufferLen = formRegistrTransBuffer(m_dataBufTx, SerialHandlerStatus.GetPointNum, iProcIdx);
            Exception exception = null;
            for (int i = 0; i < MAX_ATTEMPT; ++i) {
                try {
                   if(!serialWrite(m_dataBufTx, iFormCommandReadTransBufferLen, out iBytesWritten))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
                    
                    DebugLogger.log("Отправили посылку в " + iBytesWritten + " байт где заголовок: " + iProcIdx);
                    Logger.log.Debug("Отправили посылку в " + iBytesWritten + " байт где заголовок: " + iProcIdx);
                    
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");
                    
					if (!serialRead(m_dataBufRx, 0, 10, out m_iBytesRead))
					{
						if (m_isBreakEventHandler())
							throw new SerialDriverException("Прерванно пользователем!");
						continue;
					}
					DebugLogger.log("Приняли посылку в " + m_iBytesRead + " байт");
					Logger.log.Debug("Приняли посылку в " + m_iBytesRead + " байт");
					if (m_isBreakEventHandler())
						throw new SerialDriverException("Прерванно пользователем!");
					
                    int size = (int)NumericUtils.arrayToInt(m_dataBufRx, 0);
					DebugLogger.log("размер данных процесса: " + size);
					Logger.log.Debug("размер данных процесса: " + size);

					// The prefix arrived in the same read as the rest, so no 4 is added to the CRC
					// length here.
					if(checkCRC(m_dataBufTx, 4, m_dataBufRx, m_iBytesRead))
					{
						return SerialHandlerStatus.RdDataFlash;
					}
					else
					{
						DebugLogger.log("CRC Error");
                        Logger.log.Debug("CRC Error");
						throw new SerialDriverException("CRC Error");
					}
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
            }
            throw exception;
        }

        /// <summary>
        /// Requests one flash page by 32-bit number and reads 512 data bytes plus 2 CRC bytes, with
        /// no length prefix. On success it reports 512 bytes and leaves m_iPageAddr unchanged.
        /// </summary>
        public override SerialHandlerStatus readPageFlash(int iPageNum)
        {
			DebugLogger.log("readPageFlash");
            Logger.log.Debug("readPageFlash");
			int iBytesWritten;
            int iFormCommandReadTransBufferLen = formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdDataFlash, iPageNum);
            Exception exception = null;
            for (int i = 0; i < MAX_ATTEMPT; ++i) {
                try {
                    if (!serialWrite(m_dataBufTx, iFormCommandReadTransBufferLen, out iBytesWritten))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
					DebugLogger.log("Отправили посылку в " + iBytesWritten + " байт где номер страницы данных: " + iPageNum);
                    Logger.log.Debug("Отправили посылку в " + iBytesWritten + " байт где номер страницы данных: " + iPageNum);
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");
                    if (serialRead(m_dataBufRx, 0, 512 + 2, out m_iBytesRead))
                    {
						DebugLogger.log("прочитано " + m_iBytesRead + " байт данных");
                        Logger.log.Debug("прочитано " + m_iBytesRead + " байт данных");
                    }
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");

                    if (checkCRC(m_dataBufTx, 6, m_dataBufRx, m_iBytesRead))
                    {
                        m_iBytesRead = 512;
                        return SerialHandlerStatus.RdDataFlash;
                    }
                    else
                    {
                        DebugLogger.log("CRC Error");
                        Logger.log.Debug("CRC Error");
                        throw new SerialDriverException("CRC Error");
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
            }
            throw exception;
        }

        /// <summary>
        /// Reads a 32-byte level block plus CRC and trims the count to 32 on a full reply. Close is
        /// returned on success and also after the last failed attempt or an interrupt, so the
        /// status alone does not show success.
        /// </summary>
        public override SerialHandlerStatus readBatteryLevel()
        {
			DebugLogger.log("readBatteryLevel");
            Logger.log.Debug("readBatteryLevel");
			int iBytesWritten;
            int iFormSimpleCommandLen = formSimpleCommand(m_dataBufTx, SerialHandlerStatus.RdBatteryLevel);
            Exception exception = null;
            for (int i = 0; i < MAX_ATTEMPT; ++i) {
                try {
                    if (!serialWrite(m_dataBufTx, iFormSimpleCommandLen, out iBytesWritten))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
					DebugLogger.log("Отправили посылку в " + iBytesWritten + " байт");
                    Logger.log.Debug("Отправили посылку в " + iBytesWritten + " байт");
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");
                    if (serialRead(m_dataBufRx, 0, 32+2, out m_iBytesRead))
                    {
						DebugLogger.log("Приняли посылку в " + m_iBytesRead + " байт");
                        Logger.log.Debug("Приняли посылку в " + m_iBytesRead + " байт");
                    }
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");

                    if (checkCRC(m_dataBufTx, 2, m_dataBufRx, m_iBytesRead))
                    {
                        m_iBytesRead -= 2;
                        return SerialHandlerStatus.Close;
                    }
                    else
                    {
						DebugLogger.log("CRC Error");
                        Logger.log.Debug("CRC Error");
                        throw new SerialDriverException("CRC Error");
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
            }
            return SerialHandlerStatus.Close;
        }

        /// <summary>
        /// Builds an 8-byte frame with a 32-bit little-endian argument: ptr 0x00010203 gives bytes
        /// 03 02 01 00, followed by the CRC from offset 6.
        /// </summary>
        protected override int formCommandReadTransBuffer(byte[] buffer, SerialHandlerStatus command, int ptr)
        {
            buffer[0] = (byte)command;
            // ~ on a byte yields an int, and the cast keeps its low byte, giving the same
            // complement as the enum form used elsewhere.
            buffer[1] = (byte)(~(byte)command);
            buffer[2] = (byte)ptr;// page address
            buffer[3] = (byte)(ptr >> 8);
            buffer[4] = (byte)(ptr >> 16);
            buffer[5] = (byte)(ptr >> 24);
            GSMModem.addCRC(buffer, 6);
            return 8;
        }

        /// <summary>
        /// Same 4-byte layout as formCommandRequest: command, complement and CRC.
        /// </summary>
        protected override int formSimpleCommand(byte[] buffer, SerialHandlerStatus command)
        {
            buffer[0] = (byte)command;
            buffer[1] = (byte)(~(byte)command);
            GSMModem.addCRC(buffer, 2);
            return 4;
        }

        /// <summary>
        /// Reads the page at m_iPageAddr, checks its CRC and advances the address only after a good
        /// reply, so a retry asks for the same page again. The count handed back is capped at 512
        /// by length: 300 gives 300, 2000 gives 512, and 0 gives 0.
        /// </summary>
        public override SerialHandlerStatus readProcPart(int length)
        {
			DebugLogger.log("readProcPart");
            Logger.log.Debug("readProcPart");
			int iBytesWritten;
            int iFormCommandReadTransBufferLen = formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdDataFlash, m_iPageAddr);
            Exception exception = null;
            for (int i = 0; i < MAX_ATTEMPT; ++i) {
                try {
                    if (!serialWrite(m_dataBufTx, iFormCommandReadTransBufferLen, out iBytesWritten))
                    {
                        if (m_isBreakEventHandler())
                            throw new SerialDriverException("Прерванно пользователем!");
                        continue;
                    }
                    DebugLogger.log("запрос на чтение " + m_iPageAddr + "-ой страницы ММС");
                    Logger.log.Debug("запрос на чтение " + m_iPageAddr + "-ой страницы ММС");
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");
                    if (serialRead(m_dataBufRx, 0, 512 + 2, out m_iBytesRead))
                    {
						DebugLogger.log("прочитано " + m_iBytesRead + " байт данных");
                        Logger.log.Debug("прочитано " + m_iBytesRead + " байт данных");
                    }
                    if (m_isBreakEventHandler())
                        throw new SerialDriverException("Прерванно пользователем!");

                    if (checkCRC(m_dataBufTx, 6, m_dataBufRx, m_iBytesRead))
                    {
						m_iPageAddr++;
                        // сколько осталось прочитать из приняемых данных
                        if (length < 512)
                            m_iBytesRead = length;
                        else
                            m_iBytesRead = 512;
                        return SerialHandlerStatus.RdProcPart;
                    }
                    else
                    {
                        DebugLogger.log("CRC Error");
                        Logger.log.Debug("CRC Error");
                        throw new SerialDriverException("CRC Error");
                    }
                } catch (Exception ex) {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    exception = ex;
                    if (m_isBreakEventHandler())
                        break;
                    Thread.Sleep(1000);
                }
            }
            throw exception;
        }

		/// <summary>
		/// Matches the 512 data bytes that each page read above delivers.
		/// </summary>
		public override int getReadDataSize(){
			return 512;
		}
    }
}

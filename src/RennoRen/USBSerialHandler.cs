/*
 * Drives the recorder over USB as a series of steps, each returning the SerialHandlerStatus of the
 * step to run next. The chain runs from open through RdVersion and RdParam to RdProcLength,
 * process data repeats RdProcPart, and the battery and screenshot reads end in Close. open finds
 * the device by vendor and product id and wraps its endpoint 1 in a reader and a writer that every
 * later request uses. One shared instance keeps the device and the FLASH page cursor, so
 * readProcHeader must run before the readProcPart calls that continue from it.
 */
using System;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace RennoRen
{
    /// <summary>
    /// Обработчик обмена с регистратором по USB (без контрольной суммы)
    /// </summary>
    public class USBSerialHandler : AbstractSerialHandler
    {
        // Идентификаторы USB регистратора
        private const int VENDOR_ID = 0x1CBE;
        private const int PRODUCT_ID = 0x0003;

        /// <summary>
        /// FLASH page size in bytes: the length of every page reply and of the page that follows
        /// the size in the header reply.
        /// </summary>
        private const int PAGE_SIZE = 512;

        /// <summary>
        /// Created when the type loads and handed out by getInstance, so every caller shares one
        /// device handle and one page cursor.
        /// </summary>
        private static USBSerialHandler m_instance = new USBSerialHandler();

        private UsbDevice m_usbDevice;

        // Следующая страница FLASH для readProcPart
        private int m_iPageAddr;

        public static USBSerialHandler getInstance()
        {
            return m_instance;
        }

        public override SerialHandlerStatus open()
        {
            // When no device answers the result is null, which becomes a SerialDriverException
            // carrying the localized "usb_no_device" text.
            m_usbDevice = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(VENDOR_ID, PRODUCT_ID));
            if (m_usbDevice == null)
            {
                throw new SerialDriverException(m_resourceManager.GetString("usb_no_device"), true);
            }
            // Reader and writer share endpoint 1 of the same device; returning RdVersion makes the
            // version read the next step.
            m_serialReader = new USBSerialReader(m_usbDevice, ReadEndpointID.Ep01);
            m_serialWriter = new USBSerialWriter(m_usbDevice, WriteEndpointID.Ep01);
            return SerialHandlerStatus.RdVersion;
        }

        public override SerialHandlerStatus close()
        {
            // The endpoint wrappers are released before the device, and each reference is nulled
            // so that a repeated close skips what is already gone.
            if (m_serialReader != null)
            {
                m_serialReader.close();
                m_serialReader = null;
            }
            if (m_serialWriter != null)
            {
                m_serialWriter.close();
                m_serialWriter = null;
            }
            if (m_usbDevice != null)
            {
                m_usbDevice.Close();
                m_usbDevice = null;
            }
            return SerialHandlerStatus.Idle;
        }

        public override SerialHandlerStatus readVersion()
        {
            serialTransaction(m_dataBufTx, formCommandRequest(m_dataBufTx, SerialHandlerStatus.RdVersion), m_dataBufRx, out m_iBytesRead);
            return SerialHandlerStatus.RdParam;
        }

        public override SerialHandlerStatus readParams()
        {
            serialTransaction(m_dataBufTx, formCommandRequest(m_dataBufTx, SerialHandlerStatus.RdParam), m_dataBufRx, out m_iBytesRead);
            return SerialHandlerStatus.RdProcLength;
        }

        public override SerialHandlerStatus readParams(int idx)
        {
            // Returns RdParam again so the caller can repeat the step with the next index.
            serialTransaction(m_dataBufTx, formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdParam, idx), m_dataBufRx, out m_iBytesRead);
            return SerialHandlerStatus.RdParam;
        }

        /// <summary>
        /// Посылает запрос из m_dataBufTx и читает ответ заданной длины в начало m_dataBufRx
        /// </summary>
        private void request(int iRequestLength, int iReplyLength)
        {
            int iBytesWritten;
            // The count of bytes written is not checked; only the reply read sets m_iBytesRead.
            serialWrite(m_dataBufTx, iRequestLength, out iBytesWritten);
            serialRead(m_dataBufRx, 0, iReplyLength, out m_iBytesRead);
        }

        public override SerialHandlerStatus readDataLength(int iProcIdx)
        {
            // The point-count reply is 8 bytes long.
            request(formRegistrTransBuffer(m_dataBufTx, SerialHandlerStatus.GetPointNum, iProcIdx), 8);
            return SerialHandlerStatus.RdDataFlash;
        }

        public override SerialHandlerStatus readProcHeader(int iProcIdx)
        {
            // размер процесса (4 байта), затем его первая страница
            request(formRegistrTransBuffer(m_dataBufTx, SerialHandlerStatus.Send_GetResult, iProcIdx), 4 + PAGE_SIZE);
            // следующая страница - за страницей заголовка (PageAddr)
            m_iPageAddr = (int)NumericUtils.arrayToInt(m_dataBufRx, 8) + 1;
            // Whatever the read counted, callers are told one page of data is ready.
            m_iBytesRead = PAGE_SIZE;
            return SerialHandlerStatus.RdProcPart;
        }

        public override SerialHandlerStatus readProcPart(int length)
        {
            // Always asks for a whole page at the cursor, then moves the cursor on, so calls walk
            // consecutive pages; for length 1300 m_iBytesRead is 512, and for a last part of 276
            // it is 276.
            request(formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdDataFlash, m_iPageAddr), PAGE_SIZE);
            m_iPageAddr++;
            m_iBytesRead = Math.Min(length, PAGE_SIZE);
            return SerialHandlerStatus.RdProcPart;
        }

        public override SerialHandlerStatus readPageFlash(int iPageNum)
        {
            // Reads any page by number and leaves the readProcPart cursor untouched.
            request(formCommandReadTransBuffer(m_dataBufTx, SerialHandlerStatus.RdDataFlash, iPageNum), PAGE_SIZE);
            return SerialHandlerStatus.RdDataFlash;
        }

        public override int getReadDataSize()
        {
            return PAGE_SIZE;
        }

        public override SerialHandlerStatus readBatteryLevel()
        {
            request(formSimpleCommand(m_dataBufTx, SerialHandlerStatus.RdBatteryLevel), DeviceDataHolder.MAX_ADAPTER_NUM);
            return SerialHandlerStatus.Close;
        }

        public override SerialHandlerStatus readScreenshot()
        {
            serialTransaction(m_dataBufTx, formCommandRequest(m_dataBufTx, SerialHandlerStatus.RdScreenshot), m_dataBufRx, out m_iBytesRead);
            return SerialHandlerStatus.Close;
        }

        /// <summary>
        /// Нажатие кнопки прибора; после него читается экран
        /// </summary>
        public override SerialHandlerStatus sendKey(char key)
        {
            int iBytesWritten;
            int iLength = formSimpleCommand(m_dataBufTx, SerialHandlerStatus.SendKey);
            // The key goes as one byte straight after the command; nothing is read back here, and
            // the returned RdScreenshot step fetches the screen.
            m_dataBufTx[iLength] = (byte)key;
            serialWrite(m_dataBufTx, iLength + 1, out iBytesWritten);
            return SerialHandlerStatus.RdScreenshot;
        }
    }
}

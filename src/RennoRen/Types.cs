/*
 * Shared types for talking to a data logger over a USB or GSM channel: callback delegates, command
 * and event enums, reader, writer and channel-handler interfaces, and plain structures for process
 * headers, timestamps and settings. Each ISerialHandler command method returns a
 * SerialHandlerStatus, and that value also serves as the command code. Results come back as a raw
 * byte buffer and a length. IObservable and IObserver carry a NotifyEvent from the communicating
 * side to its listeners.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace RennoRen
{
    public delegate void voidMethod();

    /// <summary>
    /// Публичные делегаты
    /// </summary>
#region Public delegates
    /// <summary>
    /// Делегат, указатель на который передаётся библиотеке TGSMTasks.dll
    /// для получения данных, если будут запрошены перефирийные данные GSM
    /// </summary>
    /// <returns>Строка с данными</returns>
    public delegate String CallbackEventHandler();

    /// <summary>
    /// Делегат, вызывается если в настройках GSM произошли изменения
    /// </summary>
    public delegate void GSMOptionsChangedHandler();
#endregion

    /// <summary>
    /// The explicit values 0 through 4 keep int casts stable.
    /// </summary>
    public enum ReadRegDataStatus
    {
        Length = 0,
        FistBlock = 1,
        ContinuesRead = 2,
        DataEnd = 3,
        FullDataEnd = 4
    }

    /// <summary>
    /// Both write overloads return an integer status code and report the bytes transferred through
    /// transferLength. The offset and count pair selects a slice of the buffer.
    /// </summary>
    public interface ISerialWriter
    {
        int write(byte[] buffer, int timeout, out int transferLength);
        int write(byte[] buffer, int offset, int count, int timeout, out int transferLength);
        void close();
    }

    /// <summary>
    /// Input counterpart of ISerialWriter. In USBSerialReader the returned int is the library error
    /// code cast to int.
    /// </summary>
    public interface ISeralReader
    {
        int read(byte[] buffer, int timeout, out int transferLength);
        int read(byte[] buffer, int offset, int count, int timeout, out int transferLength);
        void close();
    }
    /// <summary>
    /// Codes 0 to 127 are contiguous, and 255 is the only named value above them. Casting any other
    /// byte value gives an unnamed enum value rather than an error.
    /// </summary>
    internal enum GaugeType
    {
        GT_DS1820_0 = 0,
        GT_DS1820_1 = 1,
        GT_DS1820_2 = 2,
        GT_DS1820_3 = 3,
        GT_HEL700 = 4,
        GT_R1 = 5,
        GT_R2 = 6,
        GT_R3 = 7,
        GT_R4 = 8,
        GT_TermoHK = 9,
        GT_TermoHKcom = 10,
        GT_TermoHA = 11,
        GT_TermoHAcom = 12,
        GT_Termo48 = 13,
        GT_R5 = 14,
        GT_R6 = 15,
        GT_HeatFlowPeltje = 16,
        GT_HeatFlowPeltje48 = 17,
        GT_R7 = 18,
        GT_HIH3610 = 19,
        GT_R8 = 20,
        GT_R9 = 21,
        GT_R10 = 22,
        GT_R11 = 23,
        GT_R12 = 24,
        GT_R13 = 25,
        GT_R14 = 26,
        GT_R15 = 27,
        GT_R16 = 28,
        GT_MPX5700 = 29,
        GT_R17 = 30,
        GT_R18 = 31,
        GT_R19 = 32,
        GT_R20 = 33,
        GT_R21 = 34,
        GT_R22 = 35,
        GT_R23 = 36,
        GT_R24 = 37,
        GT_R25 = 38,
        GT_MM10 = 39,
        GT_MM20 = 40,
        GT_MM50 = 41,
        GT_Relocate = 42,
        GT_Rel_Ind = 43,
        GT_R26 = 44,
        GT_R27 = 45,
        GT_R28 = 46,
        GT_R29 = 47,
        GT_R30 = 48,
        GT_TensoKg = 49,
        GT_TensoT = 50,
        GT_TensoN = 51,
        GT_TensoKN = 52,
        GT_TensoKPa = 53,
        GT_TensoMPa = 54,
        GT_Tenso_uE = 55,
        GT_R32 = 56,
        GT_InclinIN_D3 = 57,
        GT_InclinMK_X = 58,
        GT_InclinMK_Y = 59,
        GT_R35 = 60,
        GT_R36 = 61,
        GT_R37 = 62,
        GT_R38 = 63,
        GT_SHT1_H_0 = 64,
        GT_SHT1_H_1 = 65,
        GT_SHT1_H_2 = 66,
        GT_SHT1_H_3 = 67,
        GT_SHT1_H_4 = 68,
        GT_SHT1_H_5 = 69,
        GT_SHT1_H_6 = 70,
        GT_SHT1_H_7 = 71,
        GT_SHT1_T = 72,
        GT_SHT1_DP = 73,
        GT_R4A = 74,
        GT_R4B = 75,
        GT_R4C = 76,
        GT_R4D = 77,
        GT_R4E = 78,
        GT_R4F = 79,
        GT_DS1820_4 = 80,
        GT_DS1820_5 = 81,
        GT_DS1820_6 = 82,
        GT_DS1820_7 = 83,
        GT_U = 84,
        GT_U2V = 85,
        GT_R = 86,
        GT_R41 = 87,
        GT_R42 = 88,
        GT_R43 = 89,
        GT_R44 = 90,
        GT_R45 = 91,
        GT_R46 = 92,
        GT_R47 = 93,
        GT_R48 = 94,
        GT_VIMST = 95,
        GT_F0 = 96,
        GT_F1 = 97,
        GT_F2 = 98,
        GT_F3 = 99,
        GT_F4 = 100,
        GT_F5 = 101,
        GT_F6 = 102,
        GT_F7 = 103,
        GT_VIMS0 = 104,
        GT_VIMS1 = 105,
        GT_VIMS2 = 106,
        GT_VIMS3 = 107,
        GT_VIMS4 = 108,
        GT_VIMS5 = 109,
        GT_VIMS6 = 110,
        GT_VIMS7 = 111,
        GT_1820MK_0 = 112,
        GT_1820MK_1 = 113,
        GT_1820MK_2 = 114,
        GT_1820MK_3 = 115,
        GT_1820MK_4 = 116,
        GT_1820MK_5 = 117,
        GT_1820MK_6 = 118,
        GT_1820MK_7 = 119,
        GT_TensoKg2 = 120,
        GT_TensoT2 = 121,
        GT_TensoN2 = 122,
        GT_TensoKN2 = 123,
        GT_TensoKPa2 = 124,
        GT_TensoMPa2 = 125,
        GT_Tenso_uE2 = 126,
        GT_Absent = 127,
        GT_AbsentMax = 255
    }

    /// <summary>
    /// Состояние обработчика и одновременно код команды регистратору (протокол описан в stubs/logger/logger.py)
    /// </summary>
    public enum SerialHandlerStatus
    {
        /// <summary>
        /// Values 0 to 2 are handler states. From 0x10 upward each value is also the command code
        /// sent to the logger, so renumbering them would break the exchange with the device.
        /// </summary>
        Idle = 0,
        Open = 1,
        Close = 2,
        RdVersion = 0x10,
        RdParam = 0x11,
        RdProcLength = 0x12,
        RdProcPart = 0x13,
        GetPointNum = 0x14,
        Send_GetResult = 0x15,
        RdDataFlash = 0x16,
        RdBatteryLevel = 0x17,
        RdScreenshot = 0x18,
        SendKey = 0x19
    }

    // События обмена с регистратором
    public enum NotifyEvent
    {
        /// <summary>
        /// These members have no explicit values, so they number from 0 in declaration order.
        /// Inserting a member shifts every later value.
        /// </summary>
        VERSION_READED,
        PARAMS_READED,
        SCREENSHOT_READED,
        DATA_LENGTH_READED,
        GET_POINT_NUM,
        RD_DATA_FLASH,
        FIRST_DATA_READED,
        CONTINUES_DATA_READ,
        DATA_READED,
        BATTERY_LEVEL_READED,
        RD_PARAMS,
        SEND_MEAS_NOW,
        ADAPTERS_OFF,
        SEND_READY_CHECK,
        SEND_GET_RESULT,
        FULL_DATA_READED,
        RD_SCREENSHOT,
        SEND_KEY
    }

    /// <summary>
    /// Обработчик канала связи с регистратором (USB или GSM)
    /// </summary>
    public interface ISerialHandler
    {
        /// <summary>
        /// initialize takes an untyped argument, and its expected type depends on the implementing
        /// handler.
        /// </summary>
        void initialize(object bodyArgument);
        void setCultureInfo(CultureInfo cultureInfo);
        /// <summary>
        /// IsBreakEventHandler takes no arguments and returns a bool, so the handler can only poll
        /// it for a stop request.
        /// </summary>
        void setBreakEventHandler(IsBreakEventHandler handler);
        int getErrorCode();
        SerialHandlerStatus readParams();
        SerialHandlerStatus readParams(int idx);
        SerialHandlerStatus open();
        SerialHandlerStatus readVersion();
        SerialHandlerStatus close();
        SerialHandlerStatus readScreenshot();
        SerialHandlerStatus sendKey(char key);
        void idle();
        /// <summary>
        /// Read results are exposed as a length and a raw byte buffer rather than as typed values.
        /// </summary>
        int getReadedDataLength();
        byte[] getReadedDataBuffer();
        SerialHandlerStatus readDataLength(int iProcIdx);
        SerialHandlerStatus readProcHeader(int iProcIdx);
        SerialHandlerStatus readProcPart(int length);
        SerialHandlerStatus readPageFlash(int iPageNum);
        int getReadDataSize();
        SerialHandlerStatus readBatteryLevel();
    }

    // Вывод отладочных сообщений
    public static class DebugLogger
    {
        public static void log(String strMessage)
        {
            // Debug.WriteLine is removed when this assembly is built without the DEBUG symbol,
            // which leaves this method doing nothing.
            Debug.WriteLine(strMessage);
        }
    }

    // Заголовок процесса регистрации (первые 256 байт его страницы)
    public class THeaderProc
    {
        public uint ProcNumber;
        public uint PageAddr;
        public uint PointNum;
        public TDT StartDT;
        public TDT StopDT;
        public ushort RecordSize;
        public ushort Period;
        public byte AdapterCnt;
        public byte[] AdNum;
        public byte[] AdGaugeDis;

        /// <summary>
        /// Only the two per-adapter arrays are allocated here, sized by adapterCount. AdapterCnt
        /// stays 0 and both TDT values stay all-zero until the caller fills them. Keep AdapterCnt
        /// consistent with the array length.
        /// </summary>
        public THeaderProc(int adapterCount)
        {
            AdNum = new byte[adapterCount];
            AdGaugeDis = new byte[adapterCount];
        }
    }

    // Описатель процесса в приборе
    public struct TProcess
    {
        public int headerPage;
    }

    // Сохранённый процесс: файл, его метка и число точек
    public class StringProcessDescriptor
    {
        private String m_strFileName;
        private String m_strLabel;
        /// <summary>
        /// Stays 0 until setProcPointCount is called, because the constructor sets only the file
        /// name and the label.
        /// </summary>
        private int m_iPointCount;

        public StringProcessDescriptor(String fileName, String label)
        {
            m_strFileName = fileName;
            m_strLabel = label;
        }

        public String getFileName()
        {
            return m_strFileName;
        }

        public String getProcLabel()
        {
            return m_strLabel;
        }

        public int getProcPointCount()
        {
            return m_iPointCount;
        }

        public void setProcPointCount(int iCount)
        {
            m_iPointCount = iCount;
        }
    }

    // Настройки GSM модема
    public struct GSMSettings
    {
        public String strComNum;
        /// <summary>
        /// The port speed is kept as text like every other field here, so it needs parsing before
        /// it can be used as a number.
        /// </summary>
        public String strComSpeed;
        public String strModemName;
        public String strTelephoneNum;
        public String strBalanceCode;
    }

    // Структура пакета данных измерительной информации
    public struct ProcessDescriptor
    {
        public TDT startDT;
        public int size;
        /// <summary>
        /// Defaults to false in a new or default-initialised struct.
        /// </summary>
        public bool bReaded;
    }

    // Структура метки времени
    public struct TDT
    {
        /// <summary>
        /// Each component takes one byte, so the year field holds only 0 to 255 and cannot store a
        /// four-digit year directly.
        /// </summary>
        public byte sec;
        public byte min;
        public byte hour;
        public byte day;
        public byte month;
        public byte year;
    }

    // Шаблон проектирования "Observer"
    public interface IObservable
    {
        /// <summary>
        /// notifyObservers takes a single NotifyEvent. Observers receive that event together with
        /// the sender through IObserver.update.
        /// </summary>
        void addObserver(IObserver o);

        void removeObserver(IObserver o);

        void notifyObservers(NotifyEvent nEvent);

    }

    // Шаблон проектирования "Observer"    
    public interface IObserver
    {
        void update(IObservable o, NotifyEvent oevent);
    }

    // Делегат - указательна метод обратного вызова
    public delegate void removeGraphForm(GraphForm form);

    // Делегат - указатель на метода обратного вызова
    public delegate bool IsBreakEventHandler();

    // Делегат - указатель на метода обратного вызова
    public delegate void PrintMessageHandler(String strValue);
    /// <summary>
    /// Receives only a file name, so the handler has to load from that file whatever it needs.
    /// </summary>
    public delegate void updateGraphMethod(String strFileName);
}

using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using SourceGrid.Cells;
using SourceGrid.Cells.Views;
using System.Collections.Generic;
using System.Resources;
using System.Drawing;

namespace RennoRen
{
	/// <summary>
	/// Класс работает с данными, считанными с регистратора
	/// </summary>
	public class DeviceDataHolder
    {
        #region Public/static

        /// <summary>
        /// Thirty-two adapters of eight channels each give the 256 gauge-type bytes that follow
        /// every file header, and the same count sizes AdNum, AdGaugeDis, the battery array and the
        /// adapter loops in this class.
        /// </summary>
        public const int MAX_ADAPTER_NUM = 32;    // Максимальное число адаптеров, подключаемых к прибору

        /// <summary>
        /// Возвращает одиночку <c>DeviceDataHolder</c>
        /// </summary>
        public static DeviceDataHolder getInstance()
        {
            // The object is built by the static initializer of m_instance, so the first call
            // already sees the Data path and the resource manager set up by the private
            // constructor.
            return m_instance;
        }
        #endregion

        #region Private
        /// <summary>
        /// Версия прошивки регистратора после которой стали читаться заряды батареек
        /// </summary>
        private const int VERSION_WITH_BATTERY = 150414;

        //пороги, для подсвечивания ошибок зарядников батарей
        private const float    BATTARY_THRESHOLD1 = 3400F;  //слишком низкий заряд батарейки 
        /// <summary>
        /// fillDataTable compares these limits with the raw float read from the last column of an
        /// adapter numbered 0x33, not with the 0–5 value that getAdBattaryLevel shows.
        /// </summary>
        private const float    BATTARY_THRESHOLD2 = 3600F;  //низкий заряд батарейки 

        /// <summary>
        /// Used for every grid header, month name and unit string; GetString returns null for a key
        /// it does not find, and that null then shows up as an empty part of the joined text.
        /// </summary>
        private ResourceManager m_resourceManager;

        //формат, как показывает грид
        private SourceGrid.Cells.Views.Cell ALARM_CELL_VIEW = new SourceGrid.Cells.Views.Cell();
        /// <summary>
        /// Red view for a reading at or below the lower threshold; the orange view above is used
        /// between the two limits. Each view is one object assigned to many cells, so changing its
        /// properties recolours every cell that uses it.
        /// </summary>
        private SourceGrid.Cells.Views.Cell ALARM_CELL_VIEW2 = new SourceGrid.Cells.Views.Cell();
        /// <summary>
        /// Control-coloured view given to date, time and ordinary value cells; the constructor sets
        /// the background of all three views.
        /// </summary>
        private SourceGrid.Cells.Views.Cell STANDART_CELL_VIEW = new SourceGrid.Cells.Views.Cell();

        /// <summary>
        /// Set through initUpdateData and called with the data file name after each block saved in
        /// RD_DATA_FLASH and when DATA_READED finishes a process; it is null until set, and only
        /// the RD_DATA_FLASH call sits inside a catch.
        /// </summary>
        private updateGraphMethod m_updateData;

        /// <summary>
        /// Keyed by the running index 0, 1, 2 in the order entries arrive in PARAMS_READED packets;
        /// getNextProcIdx and getCurProcHeader walk it with m_iCurrProc to get each process's
        /// header page.
        /// </summary>
        private Dictionary<int, TProcess> m_mapProcesses = new System.Collections.Generic.Dictionary<int, TProcess>(); // Описатели параметров всех процессов
        /// <summary>
        /// Keyed by header page and holding each process's start time and byte size; the page taken
        /// from m_mapProcesses is the link between the two maps. Dictionary.Add throws if the
        /// device reports the same page twice.
        /// </summary>
        private Dictionary<int, ProcessDescriptor> m_mapProc = new System.Collections.Generic.Dictionary<int, ProcessDescriptor>();
        //(ключ - номер странице в котором лежит описатель)
        private ArrayList m_vProcDescriptors = new ArrayList();

        /// <summary>
        /// Filled by VERSION_READED; isVersionWithBattery reads its last eight characters.
        /// </summary>
        private string m_strDeviceVersion;  // Версия прошивки
        /// <summary>
        /// Read from offset 4 of the first PARAMS_READED packet and only logged.
        /// </summary>
        private uint m_iMMCSize;            // Размер карты памяти
        /// <summary>
        /// Also marks which PARAMS_READED packet is the first: while it is 0 the next packet is
        /// parsed with the 12-byte summary before the entries, and reset sets it back to 0.
        /// </summary>
        private uint m_iProcessCnt;         // Количество процессов(резистраций)
        /// <summary>
        /// Read from offset 12 of the first parameters packet.
        /// </summary>
        private uint m_iPointCnt;           // Суммарное количество выполненных измерений(данных)

        /// <summary>
        /// Set by GET_POINT_NUM from offset 4 of the reply; checkStopUnfinishedProc acts only when
        /// it is above 0 and not uint.MaxValue.
        /// </summary>
        private uint m_uiPointNum;          // Количество точек резистрации(данных), считанное для последнего процесса 
                                            // Если равно uint.MaxValue, то последний процесс не закончен

        private int m_iCurrProc;            // Текущий процесс(резистрация)

        // Размер не считанных данных для текущего процесса в байтах
        private int m_iCurrProcLength;

        // Размер текущего процесса, считанных ранее (в незаконченном)
        private int m_iUnfinishedProcDataLength;

        // Каталог, в котором находится наше приложение
        private string m_strFullAppPath;

        // Файл, в котором сохраняются считанные данные текущего процесса
        private FileStream m_fileStream;

        // Каталог, в котором сохраняем считанные 
        // с регистратора данные
        private string m_strDataAppPath;

        // Имя файла, в который сохранялся процесс (текущий)
        private string m_strCurrentDataPath;

		//размер всех считанных данных с регистратора, байт
		private int m_iTotalDataSize = 0;

		/// <summary>
		/// Progress counter: set to 0 at the end of each PARAMS_READED packet and raised by the
		/// byte count of every chunk written by the data events.
		/// </summary>
		private int m_iCurrentDataSize = 0;         //текущий размер обработанных данных

        /// <summary>
        /// SCREENSHOT_READED copies length bytes into it from offset 4 of the reply; a reply longer
        /// than 9600 bytes runs past the end and throws.
        /// </summary>
        private byte[] m_screenShotBuf = new byte[9600];   //буфер, в котором хранится скриншот

        //массив, в котором хранится заряд батарейки 
        private byte[] m_arrBattaryLevel = new byte[MAX_ADAPTER_NUM];   

        //массивы, в которых хранятся значения точек для построения процесса
        private float[,] m_floatDataArray = null;

        //массивы, в которых хранятся даты и время точек для построения процесса
        private string[] m_strTimeArray = null;
        /// <summary>
        /// Both label arrays have one entry per row of m_floatDataArray and are replaced on every
        /// fillDataTable call.
        /// </summary>
        private string[] m_strDateArray = null;

        //последняя дата, сфоримированная после считывания происходила
        private DateTime m_lastFilledDT;

        //номер страницы заголовка считанного процесса
        private THeaderProc m_fillHeader=null;

        //количество данных, которое надо считать для заполнения грида
        private int m_iFilledGridSensNum = 0;

        //заголовок заполненного процесса
        private THeaderProc m_filledGridHeader = null;

        //массив, в котором хранятся сенсоры, которые резистрируются в заполненном процессе
        private byte[] m_arrbFilledGridRdGauge = null;

        // Месяцы в году
        private string[] MesMonth= {"january","february","march","april","may","june","july","august","september","october","november","december"};

        // Количество дней в месяце
        private int[]  MON_TABL= {0,31,59,90,120,151,181,212,243,273,304,334};

        /// <summary>
        /// Only isResultError reads this value, comparing it with a float's bits after one byte has
        /// been cleared.
        /// </summary>
        private static uint FL_ERROR_CODE = 0x7E967600;
        /// <summary>
        /// Month lengths indexed 1 to 12 with a 0 placeholder at index 0; calcDayInMonth uses it
        /// for every month except February, which it sets to 28 or 29 from the year.
        /// </summary>
        private static uint[] MON_TABL2 = {0, 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};

        /// <summary>
        /// Created once when the type is initialised; getInstance hands out this same object, so
        /// all callers share its maps, open file stream and grid state.
        /// </summary>
        private static DeviceDataHolder m_instance = new DeviceDataHolder();

		/// <summary>
		/// Закрытый конструктор
		/// </summary>
		private DeviceDataHolder()
		{
            // Data files live in a Data folder beside the executable; the path is built with a
            // backslash literal and keeps its trailing separator so file names can be appended
            // directly.
            m_strFullAppPath = Application.StartupPath;
            m_strDataAppPath = m_strFullAppPath + @"\Data\";

            //язык интерфейса
            m_resourceManager = new ResourceManager("BrineVel.DeviceDataLocale",
                System.Reflection.Assembly.GetExecutingAssembly());
      
            ALARM_CELL_VIEW.BackColor = Color.Orange;
            ALARM_CELL_VIEW2.BackColor = Color.Red;
            STANDART_CELL_VIEW.BackColor = SystemColors.Control;
		}
        /// <summary>
        /// Задает делегата, вызываемого для обновления графика после считывания данных
        /// </summary>
        public void initUpdateData(updateGraphMethod method)
        {
            // Replaces any earlier delegate; only one listener is kept.
            m_updateData=method;
        }

        public ResourceManager getResourceMAnager()
        {
            // All localised text in this class comes from this one manager.
            return m_resourceManager;
        }

        /// <summary>
        /// возвращает массив строк - увеличение шага по датам у процесса
        /// </summary>
        /// <returns></returns>
        public String[] getStringDateArray()
        {
            // Returns the live field, replaced by the next fillDataTable call; it is null before
            // the first fill.
            return m_strDateArray;
        }

        /// <summary>
        /// возвращает массив строк - увеличение шага по времени у процесса
        /// </summary>
        /// <returns></returns>
        public String[] getStringTimeArray()
        {
            return m_strTimeArray;
        }

        /// <summary>
        /// возвращает количество считанных с регистратора, но еще не записанных в файл данных
        /// </summary>
        /// <returns></returns>
        public int getCurrProcDataReaded()
        {
            // The value is the device-reported data length minus the bytes saved so far by the
            // data events; RD_DATA_FLASH sets it to 0 when it writes the last partial block.
            return m_iCurrProcLength;
        }

        /// <summary>
        /// возвращает массив данных, считанных с регистратора, нужен
        /// для построения графика на основе считанных данных без 
        /// сохранения в файл
        /// </summary>
        /// <returns></returns>
        public float[,] getFloatDataArray()
        {
            // Rows are time steps and columns are enabled gauges in the order fillDataTable walks
            // them; error readings are stored as float.MaxValue.
            return m_floatDataArray;
        }

        /// <summary>
        /// возвращает путь к папке, в которой будут сохранятся считанные 
        /// с регистратора данные
        /// </summary>
        /// <returns></returns>
        public String getDataAppPath()
        {
            return m_strDataAppPath;
        }

        /// <summary>
		/// Сброс состояния DeviceDataHolder в начальное
		/// </summary>
		public void reset()
		{
            // Clears the device-side tables and counters and closes any open data file, so the
            // next PARAMS_READED packet is again parsed as the first one. The descriptor list
            // built from disk, the byte totals and the grid state are left as they are.
            m_mapProc.Clear();
            m_mapProcesses.Clear();
			m_iCurrProc = 0;
            m_strDeviceVersion = null;
			m_iMMCSize = 0;
			m_iProcessCnt = 0;
			m_iPointCnt = 0;
			
            m_uiPointNum = 0;

            // Closing here ends a download that was still writing; the partial file stays on disk.
            if(m_fileStream != null)
            {
                m_fileStream.Close();
                m_fileStream = null;
            }
		}

       

        /// <summary>
        /// Эта функция закрывает открытый файл для текущего процесса, если его
        /// что обнаружили - процесс на регистраторе закончился
        /// </summary>
        public void finalizedCurrFile()
        {
            // The outer try also catches the KeyNotFoundException raised by the lookup when no
            // process is current, and finally clears the field in every case, so later calls start
            // without a file.
            try
            {
                if(m_fileStream != null)
                {
                    int iHeader = getCurProcHeader();
                    ProcessDescriptor procDescr = m_mapProc[iHeader];

                    string name = m_fileStream.Name;

                    try
                    {
                        // A failure while closing is logged on its own, and the finally block
                        // below still clears the field.
                        m_fileStream.Close();
                    }
                        catch(Exception e1)
                    {
                        Logger.log.Error(e1.Message, e1);
                        Logger.log.Error(e1.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
               Logger.log.Error(e.Message, e);
               Logger.log.Error(e.StackTrace);
            }
            finally
            {
                m_fileStream = null;
            }
        }

        /// <summary>
        /// Возвращает массив байт - скриншот экрана регистратора
        /// </summary>
        /// <returns></returns>
        public byte[] getScreenshotBuf()
        {
            // Returns the buffer itself, so its contents change with each later screenshot reply.
            return m_screenShotBuf;
        }

        /// <summary>
        /// Возвращает имя файла, в который будет сохранен процесс
        /// </summary>
        /// <param name="dt">дата начала проведения процесса</param>
        /// <returns></returns>
        private String createDataFileName(TDT dt)
        {
           // The name is the start time as yyMMdd_HHmmss: 2004-04-21 12:00:00 gives
           // Data\040421_120000.trm41, and two processes started in the same second map to one
           // file. A start time whose second is 255 formats as xxx instead.
           return m_strDataAppPath + formatTDTtoString(dt, 2) + ".trm41";
        }

        /// <summary>
        /// вычисляет количество секунд с полуночи указанного дня
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private double encodeTDT(TDT dt)
        {
            int year = dt.year;     //int64
            // Counts days from the base of year 0: the day of the month from 0, the days of
            // earlier months from MON_TABL, 365 per year plus one per started four-year block. For
            // 2004-03-01 this is 0 + 59 + 1460 + 1 = 1520, and the leap test below adds one more
            // for March in a year divisible by 4, giving 1521.
            int day  = dt.day - 1 + MON_TABL[dt.month- 1] + 365 *year + ( (year + 3) >> 2);

            if ((year % 4 <= 0) && (dt.month > 2)) day++;

            // Dividing by 86400 makes the result a day count with a fraction; getStringProcId
            // subtracts two of these, so a process lasting 36 hours shows 1.5.
            return (dt.sec + 60 * (dt.min + 60 * (dt.hour + 24 * (day))))/ (double)(86400);
        } 

        /// <summary>
        /// Является ли процесс <c>iProcIdx</c> незаконченным
        /// </summary>
        public bool isUnfinishedProc(int iProcIdx)
        {
            // Returns true for every index; fillDataTable uses it to decide whether to colour
            // battery cells, so that check runs on every fill.
            return true;
        }

        /// <summary>
        /// Rebuilds the descriptor list from the Data folder, so the indexes taken by
        /// getProcFileName, fillDataTable and the other index-based methods refer to this sorted
        /// order until the next rebuild.
        /// </summary>
        private void fillProcDescriptorsList()
        {
            m_vProcDescriptors.Clear();

            System.IO.DirectoryInfo appDir = new System.IO.DirectoryInfo(m_strDataAppPath);
            if (appDir.Exists == true)
            {
                // The pattern matches six characters, an underscore and six more, the shape that
                // createDataFileName produces; a file named xxx.trm41 is not listed.
                FileInfo[] dataFiles = appDir.GetFiles("??????_??????.trm41");
                List<string> lstfilenames = new List<string>();
                foreach (FileInfo curFile in dataFiles)
                {
                    lstfilenames.Add(curFile.Name);
                }
                // All names share the same fixed-width digit layout, so sorting them puts
                // processes in order of start time.
                lstfilenames.Sort();

                string curFileName ;
                FileStream fileStream;
                byte[] readBuf = new byte[256];
                int readed;
                
                foreach (string curFile in lstfilenames)
                {
                    curFileName = m_strDataAppPath + curFile;
                    fileStream = File.OpenRead(curFileName);
                    readed = fileStream.Read(readBuf, 0, 256);
                    fileStream.Close();

                    // Only the 256-byte header is read; a shorter file is treated as broken.
                    if (readed != 256)
                    {
                        // The deletion is permanent, so a download that stopped before a full
                        // header was written disappears the next time the list is built.
                        File.Delete(curFileName);
                        continue;
                    }

                    // The label is built from the header just read, so the list shows each file's
                    // own start and stop times.
                    m_vProcDescriptors.Add(new StringProcessDescriptor(curFile, getStringProcId(readBuf)));
                }
            }
        }

        /// <summary>
        /// Заполняет список меток процессов
        /// </summary>
        /// <param name="list">список меток процессов</param>
        public void fillProcIdList(List<string> list)
        {
            // Rereads the folder first, so positions in the returned list match positions in
            // m_vProcDescriptors after the call.
            fillProcDescriptorsList();

            list.Clear();
            foreach (StringProcessDescriptor desc in m_vProcDescriptors)
            {
                list.Add(desc.getProcLabel());
            }
        }

        /// <summary>
        /// Формирует  метки процессов по заголовку
        /// </summary>
        private string getStringProcId(byte[] buffer)
        {
            // Start and stop times sit at offsets 12 and 18 of the header, as
            // fillHeaderProcStructure lays them out. A stop second of 0xFF means the process was
            // still running when saved, so the label ends in ??? and shows no duration.
            TDT stopDT = getStopDTfromBuff(buffer);
            TDT startDT = getStartDTfromBuff(buffer);
            string procId;
            if(stopDT.sec == 0xFF)
            {
                procId = formatTDTtoString(startDT, 0) + " - ???";
            }
            else
            {
                // A finished process shows start, stop and its length in days to one decimal,
                // followed by the localised grid_time2 text.
                procId = formatTDTtoString(startDT, 0) + " - " + 
                    formatTDTtoString(stopDT, 0) + " - " +
                    (encodeTDT(stopDT) - encodeTDT(startDT)).ToString("F1") + m_resourceManager.GetString("grid_time2");
            }

            return procId;
        }

        /// <summary>
        /// Формирует  строку по заданному TDT
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="format">
        ///             0 -   21 апреля 2004, 12:00:00
        //              1 -   21.04.04
        //              2 -   040421_120000                                                         
        /// </param>
        private string formatTDTtoString(TDT dt, int format)
        {
            int year = dt.year;
            int month = dt.month;
            int day = dt.day ;
            int hour = dt.hour;
            int min = dt.min;
            int sec = dt.sec;

            //на этой же дате не считаны данные от УСБ, и значения дат - 255
            string result = "";

            // A second of 255 marks a date the device never filled in; it returns before the
            // DateTime check.
            if (dt.sec== 255)
            {
                return "xxx";
            }

            DateTime dtdt;
            try
            {
                // The DateTime is built only to validate the fields; it throws for values such as
                // month 13 or 30 February.
                dtdt = new DateTime(year + 2000, month, day, hour, min, sec);
            }
            catch (ArgumentOutOfRangeException argEx)
            {
                DebugLogger.log(argEx.StackTrace);
                Logger.log.Error(argEx.Message, argEx);

                // An invalid date falls back to 2001-01-01 00:00:00, and the string below is built
                // from these replaced fields, so format 0 gives 1, the localised name for january,
                // 2001, 00:00:00.
                day = month = year = 1;
                hour = min = sec = 0;

                dtdt = new DateTime(year + 2000, month, day, hour, min, sec);
            }

            if (format == 1)
            {
            }
            else if (format == 0)
            {
                // The day is not padded, the year is the two-digit offset after a literal 20 and
                // the time parts are padded to two digits: 5 March of year 4 at 7:03:09 gives 5,
                // the localised name for march, 2004, 07:03:09. MesMonth holds resource keys, not
                // display names.
                result = day.ToString("D1") + " " +
                    m_resourceManager.GetString(MesMonth[month - 1]) + " 20" + year.ToString("D2") + ", " +
                    hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2");
            }
            else
            {
                // Fixed-width digits make these names sort by time; the same string becomes the
                // data file name.
                result =  year.ToString("D2")
                          + month.ToString("D2")
                          + day.ToString("D2")
                          +'_'
                          + hour.ToString("D2")
                          + min.ToString("D2")
                          + sec.ToString("D2");
            }

            return result;
        }

		/// <summary>
		/// Возвращает страницу заголовка первого процесса
		/// </summary>
		public int getFirstProcHeader()
		{
			// Throws KeyNotFoundException if no parameters packet has been parsed yet, since index
			// 0 is then absent.
			return m_mapProcesses[0].headerPage;
		}

		/// <summary>
		/// Возвращает индекс первого непрочитанного процесса и делает его текущим
		/// </summary>
		public int getNextProcIdx()
		{
			// Returns the header page of the process at the cursor, the key into m_mapProc, and
			// then moves the cursor on, so getCurProcHeader afterwards gives this same page.
			int result = (int) m_mapProcesses[m_iCurrProc].headerPage;

			// К следующему
			m_iCurrProc++;

			return result;
		}

        /// <summary>
        /// Возвращает текущий процесс резистрации
        /// </summary>
        /// <returns></returns>
        public int getCurProcHeader()
        {
            // Reads one entry behind the cursor, so it works only after at least one
            // getNextProcIdx call since the last PARAMS_READED packet set the cursor to 0.
            return m_mapProcesses[m_iCurrProc - 1].headerPage;
        }

        /// <summary>
        /// возвращает время запуска процесса для страницы с <c>header</c>
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private TDT getProcStartDT(int header)
        {
            // Throws KeyNotFoundException for a page the device did not list.
            return m_mapProc[header].startDT;
        }

		/// <summary>
		/// Есть ли данные о следующем процессе (считанном с регистратора)
		/// </summary>
		public bool hasNextProcHeader()
		{
			// The subtraction mixes uint and int and is done in long, so it does not wrap; it is
			// true while fewer than m_iProcessCnt entries have been taken. It counts against the
			// device total, not against the entries received so far.
			return m_iProcessCnt - m_iCurrProc > 0;
		}

        /// <summary>
        /// Возвращает версию пршивки регистратора
        /// </summary>
        public String getDeviceVersion()
        {
            return m_strDeviceVersion;
        }
        
        /// <summary>
        /// Полный размер считанных с регистратора данных
        /// </summary>
        /// <returns></returns>
        public int getTotalDataSize()
        {
            return m_iTotalDataSize;
        }

        /// <summary>
        /// Обработанный размер данных, считанных с регистратора
        /// </summary>
        /// <returns></returns>
        public int getCurrentDataSize()
        {
            return m_iCurrentDataSize;
        }

        /// <summary>
        /// Проверяем, ранее сохраненные  данные на текущем пк с данными, полученными 
        /// со страницы с хедером header с регистратора
        /// </summary>
        /// <param name="iHeader"></param>
        /// <returns></returns>
        public bool isExistProcData(int iHeader)
        {
           //получаем имя файла
            String fileName = createDataFileName(getProcStartDT(iHeader));
            // A local file counts as complete only when its stored stop second is not 255; an
            // interrupted download returns false, so PARAMS_READED still adds that process to the
            // bytes to read.
            if (File.Exists(fileName) == true)
            {
                FileStream file = File.OpenRead(fileName);

                byte[] buffer = new byte[256];
                file.Read(buffer, 0, 256);
                file.Close();
                THeaderProc tempHeader = new THeaderProc(MAX_ADAPTER_NUM);

                fillHeaderProcStructure(buffer, 0, tempHeader);
                if (tempHeader.StopDT.sec != 255)
                {
                    return true;
                }
            }

            return false;
        }

        //функция аналогична предыдущей, эта функция находит заголовок, если данные
        //в файле есть
        public bool isOpenProc(int iHeader, THeaderProc header)
        {
            //получаем имя файла
            String fileName = createDataFileName(getProcStartDT(iHeader));
            // The opposite test to isExistProcData: true only when the file exists and its stop
            // second is 255. The caller's header is filled from the file whenever the file exists,
            // also when false is returned.
            if (File.Exists(fileName) == true)
            {
                FileStream file = File.OpenRead(fileName);

                byte[] buffer = new byte[256];
                file.Read(buffer, 0, 256);
                file.Close();

                fillHeaderProcStructure(buffer, 0, header);
                if (header.StopDT.sec == 255)
                {
                    return true;
                }
            }

            return false;
        }

        //возвращает TDT dat time startPoint
        //в переданном в метод массиве, начиная с 12 элемента
        private TDT getStartDTfromBuff(byte[] buffer)
        {
            return buffToTDT(buffer, 12);
        }

        //возвращает TDT dat time stopPoint
        //в переданном в метод массиве, начиная с 18 элемента
        private TDT getStopDTfromBuff(byte[] buffer)
        {
            return buffToTDT(buffer, 18);
        }

        /// <summary>
        /// Six bytes in the order second, minute, hour, day, month, year, with the year as an
        /// offset from 2000; tdtToBuff writes the same order back.
        /// </summary>
        private TDT buffToTDT(byte[] buffer, int ptr)
        {
            TDT dt = new TDT();

            dt.sec = buffer[ptr++];
            dt.min = buffer[ptr++];
            dt.hour = buffer[ptr++];
            dt.day = buffer[ptr++];
            dt.month = buffer[ptr++];
            dt.year = buffer[ptr];

            return dt;
        }

        private void tdtToBuff(TDT value, byte[] buffer, int ptr)
        {
            buffer[ptr++] = value.sec;
            buffer[ptr++] = value.min;
            buffer[ptr++] = value.hour;
            buffer[ptr++] = value.day;
            buffer[ptr++] = value.month;
            buffer[ptr] = value.year;
        }

        //функция сообщает, является ли это тип корректным адаптером
        public bool isGaugeValid(byte type)
        {
            // Casts the raw byte to GaugeType; a value not listed here, including 0xFF or any
            // number outside the enum, counts as no sensor, and getGaugeNum and the column walks
            // skip that channel.
            switch ((GaugeType)type)
            {
                case GaugeType.GT_DS1820_0:
                case GaugeType.GT_DS1820_1:
                case GaugeType.GT_DS1820_2:
                case GaugeType.GT_DS1820_3:
                case GaugeType.GT_HEL700:
                case GaugeType.GT_TermoHK:
                case GaugeType.GT_TermoHKcom:
                case GaugeType.GT_TermoHA:
                case GaugeType.GT_TermoHAcom:
                case GaugeType.GT_Termo48:
                case GaugeType.GT_HeatFlowPeltje:
                case GaugeType.GT_HeatFlowPeltje48:
                case GaugeType.GT_HIH3610:
                case GaugeType.GT_MPX5700:
                case GaugeType.GT_MM10:
                case GaugeType.GT_MM20:
                case GaugeType.GT_MM50:
                case GaugeType.GT_Relocate:
                case GaugeType.GT_Rel_Ind:
                case GaugeType.GT_TensoKg:
                case GaugeType.GT_TensoT:
                case GaugeType.GT_TensoN:
                case GaugeType.GT_TensoKN:
                case GaugeType.GT_TensoKPa:
                case GaugeType.GT_TensoMPa:
                case GaugeType.GT_Tenso_uE:
                case GaugeType.GT_InclinIN_D3:
                case GaugeType.GT_InclinMK_X:
                case GaugeType.GT_InclinMK_Y:
                case GaugeType.GT_R35:
                case GaugeType.GT_R36:
                case GaugeType.GT_R37:
                case GaugeType.GT_R38:
                case GaugeType.GT_SHT1_H_0:
                case GaugeType.GT_SHT1_H_1:
                case GaugeType.GT_SHT1_H_2:
                case GaugeType.GT_SHT1_H_3:
                case GaugeType.GT_SHT1_H_4:
                case GaugeType.GT_SHT1_H_5:
                case GaugeType.GT_SHT1_H_6:
                case GaugeType.GT_SHT1_H_7:
                case GaugeType.GT_SHT1_T:
                case GaugeType.GT_SHT1_DP:
                case GaugeType.GT_DS1820_4:
                case GaugeType.GT_DS1820_5:
                case GaugeType.GT_DS1820_6:
                case GaugeType.GT_DS1820_7:
                case GaugeType.GT_U:
                case GaugeType.GT_U2V:
                case GaugeType.GT_R:
                case GaugeType.GT_F0:
                case GaugeType.GT_F1:
                case GaugeType.GT_F2:
                case GaugeType.GT_F3:
                case GaugeType.GT_F4:
                case GaugeType.GT_F5:
                case GaugeType.GT_F6:
                case GaugeType.GT_F7:
                case GaugeType.GT_VIMS0:
                case GaugeType.GT_VIMS1:
                case GaugeType.GT_VIMS2:
                case GaugeType.GT_VIMS3:
                case GaugeType.GT_VIMS4:
                case GaugeType.GT_VIMS5:
                case GaugeType.GT_VIMS6:
                case GaugeType.GT_VIMS7:
                case GaugeType.GT_1820MK_0:
                case GaugeType.GT_1820MK_1:
                case GaugeType.GT_1820MK_2:
                case GaugeType.GT_1820MK_3:
                case GaugeType.GT_1820MK_4:
                case GaugeType.GT_1820MK_5:
                case GaugeType.GT_1820MK_6:
                case GaugeType.GT_1820MK_7:
                case GaugeType.GT_TensoKg2:
                case GaugeType.GT_TensoT2:
                case GaugeType.GT_TensoN2:
                case GaugeType.GT_TensoKN2:
                case GaugeType.GT_TensoKPa2:
                case GaugeType.GT_TensoMPa2:
                case GaugeType.GT_Tenso_uE2:
                    return true;
                default:
                    return false;
            }
        }

        //заполняет структура адаптера для передачи данных в грид
        //по заданному заголовку 
        private int getGaugeNum(THeaderProc header, byte[] rdGauge)
        {
            // Counts the channels that will have a value in each record: a channel counts when its
            // gauge type is valid and its bit in AdGaugeDis is clear. Counting stops at the first
            // adapter whose AdNum is 0xFF. If adapter 0 has valid types on channels 0 to 3 and
            // AdGaugeDis[0] is 0x02, channels 0, 2 and 3 count, giving 3.
            int iGaugeNum = 0;
            // Число адатеров
            byte[] bAdNum = header.AdNum;
            // Разрешение адаптера
            byte[] bAdGaugeDis = header.AdGaugeDis;

            for( int i = 0; i < MAX_ADAPTER_NUM; ++i )
            {
                //Обрыв - нет адаптера
                if (bAdNum[i] == 0xFF) break;				

                //Проходим по всем позициям адаптера
                for( int j = 0; j < 8; ++j )
                {
                    // rdGauge holds eight bytes per adapter, so i*8+j is the type of channel j on
                    // adapter i.
                    if (! isGaugeValid (rdGauge[i*8+j]) ) continue;
		   
                    // Проверяем конфигурацию адаптера
                    if( (bAdGaugeDis[i] & (1 << j)) == 0 )
                    {
                        iGaugeNum++;                               
                    }
                }
            }

            return  iGaugeNum;
        }

        private int getSecIncrement(ushort p)
        {
            int res = 0;

            // The low byte is the count and the high byte the unit: 0 seconds, 1 minutes, 2 hours,
            // 3 days. For 0x0205 the result is 5 * 3600 = 18000; any other unit gives 0, which
            // gives every row the same timestamp.
            int val = p & 0xFF;
            switch((int)p >> 8)
            {
                case 0:
                    res = val;
                    break;
                case 1:
                    res = val * 60;
                    break;
                case 2:
                    res = val * 60 * 60;
                    break;
                case 3:
                    res = val * 60 * 60 * 24;
                    break;
            }

            return res;
        }

        //----------------------------------------------------------------
        //	Проверка результата на ошибку АЦП (переполнениен при измерении)
        //	Возвращает 0, если результат корректен
        //				1, если превышен диапазон АЦП
        //				2, если нет адаптера
        //----------------------------------------------------------------
        private int isResultError( float f )
        {
            // Works on the raw bits rather than the float value. 0xFFFFFFFF means no adapter;
            // patterns from 0xFF800000 upward are negative infinity and NaNs with the sign bit set
            // in IEEE 754 single precision. Callers also test the negated value, whose sign bit is
            // flipped, so positive infinity and the other NaNs are caught as well.
            byte[] tmpBuf = BitConverter.GetBytes(f);
            uint unValue = BitConverter.ToUInt32(tmpBuf, 0);

            if (unValue == 0xFFFFFFFF)
            {
                return 2;						// нет адаптера
            }
            // превышение дианазона АЦП - показываем как переполнение
            else if (unValue >= 0xFF800000)
            {
                return 1;
            }
            else
            {
                // Clearing byte 0 of the BitConverter bytes, the lowest byte on a little-endian
                // machine, lets any pattern that differs from FL_ERROR_CODE only in those eight
                // bits count as an overflow.
                tmpBuf[0] = 0;
                unValue = BitConverter.ToUInt32(tmpBuf, 0);
                if (unValue == FL_ERROR_CODE)
                    return 1;							// переполнение
                else return 0;
            }
        }

        /// <summary>
        /// Возвращает имя файла(метка даты), по порядковому номеру iProcIdx
        /// </summary>
        public string getProcFileName(int iProcIdx)
        {
            // The index is a position in the sorted list from the last fillProcDescriptorsList;
            // the cast relies on that method adding only StringProcessDescriptor objects.
            return ((StringProcessDescriptor)(m_vProcDescriptors[iProcIdx])).getFileName();
        }

        /// <summary>
        /// Возвращает количество считанных точек для процесса, по его номеру в списке
        /// </summary>
        public int getProcPointCount(int iProcIdx)
        {
            // Returns what fillDataTable last stored with setProcPointCount for this entry.
            return ((StringProcessDescriptor)(m_vProcDescriptors[iProcIdx])).getProcPointCount();
        }

        /// <summary>
        /// Удаляет метку процесса стаким номером
        /// </summary>
        public void removeProcDesc(int iProcIdx)
        {
            // Removing shifts every later index down by one; the file on disk is not deleted here.
            m_vProcDescriptors.RemoveAt(iProcIdx);
        }

        /// <summary>
        /// возвращает пустой массив точек для заполнения
        /// </summary>
        /// <returns></returns>
        private float[][] getFloatTable()
        {
            // Ten row slots, each null until assigned.
            float[][] res = new Single[0x0A][];

            return res;
        }

        /// <summary>
        /// возвращает признак того, читаются ли с ипульсного адаптера
        /// </summary>
        /// <returns></returns>
        public bool hasRadioAdapters(THeaderProc header)
        {
            // An adapter entry with the top bit 0x80 set gives true; the scan stops at the first
            // 0xFF, which ends the adapter list, and a null header gives false.
            if (header == null) return false;

            bool result = false;
            byte tempByte;
            
            for (int i = 0; i < header.AdNum.Length; i++)
            {
                tempByte = header.AdNum[i];
                if (tempByte == 0xFF) break;

                if ((tempByte & 0x80) != 0)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// формирует массив считанных с регистратора данных, в соответствии с файлом
        /// </summary>
        /// <param name="strFileName">имя файла</param>
        /// <param name="iCurPointNum">номер последней считанной точки данных в файле</param>
        /// <param name="lastDateTime">дата последних считанных данных</param>
        /// <param name="arrstrTimes">массив строк-меток времени</param>
        /// <param name="arrstrDates">массив строк-меток даты</param>
        /// <returns>массив считанных точек данных</returns>
        public float[,] formMultiGraphData(String strFileName, int iCurPointNum,
            DateTime lastDateTime, out String[] arrstrTimes, out String[] arrstrDates, out DateTime newLastDT)
        {
            // Reads only the points after iCurPointNum, so a chart can be extended without
            // rereading the whole file. The out arrays and newLastDT are set before the try, so
            // every null return leaves callers with empty arrays and the unchanged timestamp.
            THeaderProc header = new THeaderProc(MAX_ADAPTER_NUM);
            FileStream fileStream = null;

            arrstrTimes = new String[0];
            arrstrDates = new String[0];
            newLastDT = lastDateTime;
            try
            {
                byte[] buffer = new byte[256];
                fileStream = File.OpenRead(strFileName);
                int readed = fileStream.Read(buffer, 0, 256);
                // Header and gauge table take 256 bytes each; a file shorter than 512 bytes
                // returns null here.
                if (readed != 256)
                {
                    Console.WriteLine(@"length != 256");
                    return null;
                }

                byte[] rdGauge = new byte[256];

                readed = fileStream.Read(rdGauge, 0, rdGauge.Length);
                if (readed != rdGauge.Length)
                {
                    Console.WriteLine(@"length != rdGauge.Length");
                    return null;
                }

                fillHeaderProcStructure(buffer, 0, header);

                TDT startDT = header.StartDT;
                int iSecIncrement = getSecIncrement(header.Period);
                int iGaugeNum = getGaugeNum(header, rdGauge);
                // A finished process takes its count from the header. For a running one, with stop
                // second 0xFF, the count comes from the file size: 512 bytes plus 10 records of 3
                // gauges is 632 bytes, and (632 - 512) / 12 = 10. With no enabled gauge the
                // division by zero throws and the catch returns null.
                long iStepCount = (header.StopDT.sec != 0xFF) ?
                    header.PointNum :
                    ((fileStream.Length - 512) / (iGaugeNum * 4));
                //узнаем, сколько надо считать

                if (iStepCount <= iCurPointNum) return null;

                // With nothing new the method has already returned null; otherwise there is one
                // row per new point. With 10 points on disk and iCurPointNum 7, points 7, 8 and 9
                // go into array rows 0 to 2.
                float[,] floatArray = new float[iStepCount - iCurPointNum, iGaugeNum];
                arrstrTimes = new String[iStepCount - iCurPointNum];
                arrstrDates = new String[iStepCount - iCurPointNum];

                byte[] tmpArray = new byte[4];
                float tmpFloat;
                DateTime procDTTemp;
                long counterTemp;
                //считываем столбцы до конца

                bool flag = false;
                // The first new timestamp is lastDateTime plus one step, so lastDateTime must be
                // the time of point iCurPointNum - 1, such as the last row time fillDataTable
                // records.
                for (counterTemp = iCurPointNum, procDTTemp = lastDateTime.AddSeconds(iSecIncrement);
                    counterTemp < iStepCount;
                    counterTemp++, procDTTemp = procDTTemp.AddSeconds(iSecIncrement))
                {
                    arrstrDates[counterTemp - iCurPointNum] = procDTTemp.ToString("d.M.yyyy");
                    // Steps longer than 60 seconds drop the seconds from the time label.
                    arrstrTimes[counterTemp - iCurPointNum] = (iSecIncrement > 60) ?
                          procDTTemp.ToString("HH:mm") : procDTTemp.ToString("HH:mm:ss");

                    // Each record starts at 512 + RecordSize * 4 * row, so RecordSize counts
                    // 4-byte values per record; the gauges are then read one after another from
                    // that point.
                    fileStream.Seek(header.RecordSize * 4 * counterTemp + 512, SeekOrigin.Begin);

                    int iAdCounter = 0;
                    // The channel walk starts at -1 so the first increment lands on channel 0 of
                    // adapter 0; it skips invalid and disabled channels by the same rule
                    // getGaugeNum uses to count them.
                    int iChanCounter = -1;

                    for (int i = 0; i < iGaugeNum && flag == false; ++i)
                    {
                        do
                        {
                            if (++iChanCounter >= 8)
                            {
                                iChanCounter = 0;
                                if (++iAdCounter >= MAX_ADAPTER_NUM)
                                {
                                    // Running past the last adapter sets flag, which stops the
                                    // gauge loop for this row and every later row; later rows
                                    // still get date and time labels but their values stay 0.
                                    flag = true;
                                    break;
                                }
                            }
                        } while (!isGaugeValid(rdGauge[iAdCounter * 8 + iChanCounter]) ||
                            ((header.AdGaugeDis[iAdCounter] & (1 << iChanCounter)) > 0));

                        readed = fileStream.Read(tmpArray, 0, 4);
                        tmpFloat = BitConverter.ToSingle(tmpArray, 0);

                        // Error readings become float.MaxValue so chart code can tell them from
                        // measured values.
                        if (isResultError(tmpFloat) > 0 || isResultError( -tmpFloat) > 0)
                        {
                            floatArray[counterTemp - iCurPointNum, i] = float.MaxValue;
                        }
                        else
                        {
                            floatArray[counterTemp - iCurPointNum, i] = tmpFloat;
                        }
                        // Set for every stored value, so it ends as the time of the last row read.
                        newLastDT = procDTTemp;
                    }
                }
                return floatArray;
            } 
		catch(Exception e1)
		{
			Logger.log.Error(e1.Message, e1);
			Logger.log.Error(e1.StackTrace) ;
			// Any I/O or format error is logged and reported as null; the finally block still
			// closes the file.
			return null;
		}
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// формирует массив данных для одного датчика, на основе считанных ранее данных
        /// </summary>
        /// <param name="strFileName">имя файла, с которого читаем</param>
        /// <param name="iCurGauge">номер обрабатываемого датчика</param>
        /// <param name="iCurPointNum">номер последней считанной точки в файле</param>
        /// <param name="lastDateTime">дата последних считанных данных</param>
        /// <param name="arrstrTimes">массив строко-меток времени</param>
        /// <param name="arrstrDates">массив строк-меток даты</param>
        /// <returns></returns>
        public float[] formGraphData(String strFileName, int iCurGauge, int iCurPointNum,
            DateTime lastDateTime, out String[] arrstrTimes, out String[] arrstrDates, out DateTime newLastDT)
        {
            // Same header handling and point count as formMultiGraphData, but only one gauge is
            // read from each record.
            THeaderProc header = new THeaderProc(MAX_ADAPTER_NUM);
            FileStream fileStream = null;
            // инициализируем - реально они получат значение в методе ниже
            arrstrTimes = new String[0];
            arrstrDates = new String[0];
            newLastDT = lastDateTime;

            try
            {
                byte[] buffer = new byte[256];
                fileStream = File.OpenRead(strFileName);
                int readed = fileStream.Read(buffer, 0, 256);
                if (readed != 256)
                {
                    Console.WriteLine(@"length != 256");
                    return null;
                }

                byte[] rdGauge = new byte[256];

                readed = fileStream.Read(rdGauge, 0, rdGauge.Length);
                if (readed != rdGauge.Length)
                {
                    Console.WriteLine(@"length != rdGauge.Length");
                    return null;
                }

                fillHeaderProcStructure(buffer, 0, header);

                TDT startDT = header.StartDT;
                int iSecIncrement = getSecIncrement(header.Period);
                int iGaugeNum = getGaugeNum(header, rdGauge);
                long iStepCount = (header.StopDT.sec != 0xFF) ?
                    header.PointNum :
                    ((fileStream.Length - 512) / (iGaugeNum * 4));
                //узнаем, сколько надо считать
                
                if (iStepCount <= iCurPointNum) return null;

                float[] floatArray = new float[iStepCount - iCurPointNum];
                arrstrTimes = new String[iStepCount - iCurPointNum];
                arrstrDates = new String[iStepCount - iCurPointNum];

                byte[] tmpArray = new byte[4];
                float tmpFloat;
                DateTime procDTTemp;                
                long counterTemp;

                //считываем столбцы до конца
                for (counterTemp = iCurPointNum, procDTTemp = lastDateTime.AddSeconds(iSecIncrement);
                    counterTemp < iStepCount;
                    counterTemp++, procDTTemp = procDTTemp.AddSeconds(iSecIncrement))
                {
                    arrstrDates[counterTemp - iCurPointNum] = procDTTemp.ToString("d.M.yyyy");
                    arrstrTimes[counterTemp - iCurPointNum] =  (iSecIncrement > 60) ?
                          procDTTemp.ToString("HH:mm") : procDTTemp.ToString("HH:mm:ss");

                    // iCurGauge is the 4-byte slot inside the record, counted from 0: with
                    // RecordSize 3, row 4 and gauge 2 the offset is 512 + 48 + 8 = 568.
                    fileStream.Seek(header.RecordSize * 4 * counterTemp + iCurGauge * 4 + 512, SeekOrigin.Begin);
                    readed = fileStream.Read(tmpArray, 0, 4);
                    tmpFloat = BitConverter.ToSingle(tmpArray, 0);

                    // Out-of-range and missing-adapter readings are replaced by float.MaxValue, as
                    // in the multi-gauge read.
                    if (isResultError(tmpFloat) > 0 || isResultError(-tmpFloat) > 0)
                    {
                        tmpFloat = float.MaxValue;
                    }

                    floatArray[counterTemp - iCurPointNum] = tmpFloat;
                    newLastDT = procDTTemp;
                }
                return floatArray;
            }
		catch(Exception e1)
		{
			Logger.log.Error(e1.Message, e1);
			Logger.log.Error(e1.StackTrace) ;
			return null;
		}
		 finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// заполняет грид считанными с регистратора данными
        /// </summary>
        /// <param name="iProcIdx"></param>
        /// <param name="grid"></param>
        /// <param name="arrstrAliases">массив алиасов </param>
        /// <returns></returns>
        public long fillDataTable(int iProcIdx, SourceGrid.Grid grid, string[,] arrstrAliases)
        {
            // Clears the grid first, so a failure later leaves it empty or partly filled. The file
            // path, header and gauge table are kept in fields for getCurDataFileName,
            // getFilledGridHeader and getFilledGridRdGauge.
            grid.Rows.Clear();
            grid.Refresh();
            // The index must fit the list from the last fillProcDescriptorsList; a bad one throws
            // here, outside the try, after the grid has been cleared.
            StringProcessDescriptor desc = ((StringProcessDescriptor)(m_vProcDescriptors[iProcIdx]));
            string fileName = m_strDataAppPath + desc.getFileName();
            m_strCurrentDataPath = fileName;
            THeaderProc header = new THeaderProc(MAX_ADAPTER_NUM);
            m_fillHeader = header;

            FileStream fileStream = null;
            try
            {
                byte[] buffer = new byte[256];
                fileStream = File.OpenRead(fileName);
                int readed = fileStream.Read(buffer, 0, 256);
                // Unlike the graph methods, a short header or gauge table is only reported on the
                // console, and parsing carries on with whatever was read.
                if (readed != 256)
                {
                    Console.WriteLine(@"length != 256");
                }

                byte[] rdGauge = new byte[256];

                readed = fileStream.Read(rdGauge, 0, rdGauge.Length);
                if (readed != rdGauge.Length)
                {
                    Console.WriteLine(@"length != rdGauge.Length");
                }

                fillHeaderProcStructure(buffer, 0, header);

                TDT startDT = header.StartDT;
                // An impossible start date makes this constructor throw, and the catch then
                // returns 0 with the grid already cleared.
                DateTime stringDT = new DateTime(startDT.year + 2000, startDT.month, startDT.day,
                                startDT.hour, startDT.min, startDT.sec);

                int iSecIncrement = getSecIncrement(header.Period);
                int iGaugeNum = getGaugeNum(header, rdGauge);
                m_iFilledGridSensNum = iGaugeNum;

                m_filledGridHeader = header;
                m_arrbFilledGridRdGauge = rdGauge;
                // Same rule as the graph methods: the header count for a finished process, the
                // size-derived count for a running one.
                long iStepCount = (header.StopDT.sec != 0xFF) ?
                    header.PointNum :
                    ((fileStream.Length - 512) / (iGaugeNum * 4));

                // These arrays replace the previous ones, so arrays handed out earlier by the
                // getters keep the old data.
                m_floatDataArray = new float[iStepCount, iGaugeNum];
                m_strTimeArray = new String[iStepCount];
                m_strDateArray = new String[iStepCount];

                // Two leading columns hold date and time, so gauge columns start at index 2; rows
                // 0 and 1 are fixed headers, so data row n sits at grid row n + 2.
                grid.ColumnsCount = iGaugeNum + 2;
                grid.FixedRows = 2;
                grid.Rows.Insert(0);
                SourceGrid.Cells.ColumnHeader header1 = new SourceGrid.Cells.ColumnHeader(m_resourceManager.GetString("grid_date"));
                header1.AutomaticSortEnabled = false;
                grid[0, 0] = header1;
                header1 = new SourceGrid.Cells.ColumnHeader(m_resourceManager.GetString("grid_time"));
                header1.AutomaticSortEnabled = false;
                grid[0, 1] = header1;

                grid.Rows.Insert(1);
                header1 = new SourceGrid.Cells.ColumnHeader(m_resourceManager.GetString("grid_date1"));
                header1.AutomaticSortEnabled = false;
                grid[1, 0] = header1;
                header1 = new SourceGrid.Cells.ColumnHeader(m_resourceManager.GetString("grid_time1"));
                header1.AutomaticSortEnabled = false;
                grid[1, 1] = header1;

                bool flag = false;
                byte[] tmpArray = new byte[4];
                float tmpFloat;
                String tmpPartStr = null;

                // isUnfinishedProc returns true, so the battery colouring below is checked for
                // every row.
                bool lastStepError = isUnfinishedProc(iProcIdx);

                int counterTemp;
                DateTime procDTTemp;

                //считываем столбцы до конца
                for (counterTemp = 0,
                    procDTTemp = stringDT;
                    counterTemp < iStepCount && flag == false;
                    counterTemp++, procDTTemp = procDTTemp.AddSeconds(iSecIncrement))
                {
                    // Timestamps start at the header's start time itself, not one step after it,
                    // so row 0 is the first measurement.
                    grid.Rows.Insert(counterTemp + 2);
                    String dateString = procDTTemp.ToString("d.M.yyyy");

                    m_strDateArray[counterTemp] = dateString;
                    grid[counterTemp + 2, 0] = new SourceGrid.Cells.Cell(dateString);
                    ((ICellVirtual)grid[counterTemp + 2, 0]).View = STANDART_CELL_VIEW;

                    String timeString = (iSecIncrement > 60) ?
                          procDTTemp.ToString("HH:mm") : procDTTemp.ToString("HH:mm:ss");

                    m_strTimeArray[counterTemp] = timeString;
                    grid[counterTemp + 2, 1] = new SourceGrid.Cells.Cell(timeString);
                    ((ICellVirtual)grid[counterTemp + 2, 1]).View = STANDART_CELL_VIEW;

                    int iAdCounter = 0;
                    int iChanCounter = -1;

                    bool isPulseAd;

                    for (int counter = 0; counter < iGaugeNum && flag == false; ++counter)
                    {
                        do
                        {
                            if (++iChanCounter >= 8)
                            {
                                iChanCounter = 0;
                                if (++iAdCounter >= MAX_ADAPTER_NUM)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        } while (!isGaugeValid(rdGauge[iAdCounter * 8 + iChanCounter]) ||
                                 ((header.AdGaugeDis[iAdCounter] & (1 << iChanCounter)) > 0));

                        // An adapter whose number without the 0x80 bit is 0x33 gets its last
                        // column coloured by value below.
                        isPulseAd = (header.AdNum[iAdCounter] & 0x7F) == ((byte)0x33);

                        // Values are read one after another from offset 512 without a per-row
                        // seek, so the row boundaries here come from iGaugeNum alone.
                        readed = fileStream.Read(tmpArray, 0, 4);
                        // A short read ends the table at the current row; the remaining array rows
                        // stay 0 while the method still reports iStepCount.
                        if (readed != 4)
                        {
                            //нехватает байт - данных, выход
                            flag = true;
                            break;
                        }
                        tmpFloat = BitConverter.ToSingle(tmpArray, 0);

                        if (isResultError(tmpFloat) > 0 || isResultError(-tmpFloat) > 0)
                        {
                            // Error readings show as three dots in the grid and are stored as
                            // float.MaxValue in the array.
                            grid[counterTemp + 2, counter + 2] = new SourceGrid.Cells.Cell("...");
                            m_floatDataArray[counterTemp, counter] = float.MaxValue;
                        }
                        else
                        {
                            grid[counterTemp + 2, counter + 2] = new SourceGrid.Cells.Cell(tmpFloat.ToString("F03"));
                            m_floatDataArray[counterTemp, counter] = tmpFloat;
                        }
                        // Only the last column of a row from such an adapter is coloured by
                        // charge. Above 3600 it is normal, above 3400 up to 3600 it is orange, and
                        // 3400 or below it is red.
                        if (lastStepError && counter == iGaugeNum - 1 && isPulseAd)
                        {
                            if (tmpFloat <= BATTARY_THRESHOLD2 && tmpFloat > BATTARY_THRESHOLD1)
                            {
                                ((ICellVirtual)grid[counterTemp + 2, counter + 2]).View = ALARM_CELL_VIEW;
                            }
                            else if (tmpFloat <= BATTARY_THRESHOLD1)
                            {
                                 ((ICellVirtual)grid[counterTemp + 2, counter + 2]).View = ALARM_CELL_VIEW2;
                            }
                            else 
                            {
                                ((ICellVirtual)grid[counterTemp + 2, counter + 2]).View = STANDART_CELL_VIEW;
                            }
                        }
                        else
                        {
                            ((ICellVirtual)grid[counterTemp + 2, counter + 2]).View = STANDART_CELL_VIEW;
                        }
                       
                        // Column headers are written only while filling the first row, since the
                        // channel walk gives the same order on every row.
                        if (counterTemp == 0)
                        {

                            // Bit 0x80 is cleared to get the adapter number shown in hex.
                            byte tmpAd = (byte)((byte)(header.AdNum[iAdCounter]) & (byte)0x7F);
                            // Адаптер начинаестя с 1
                            byte tmpChanCounter = (byte)((byte)iChanCounter +1);

                            String iHex = m_resourceManager.GetString("grid_adapter") + tmpAd.ToString("X2") + ", "
                                        + m_resourceManager.GetString("grid_chan") + tmpChanCounter.ToString();
                            //пробуем дополнить псевдонимом
                            tmpPartStr = null;
                            try
                            {
                                //подсчет сколько упаковочек - размер массива,
                                int iNumPacks = tmpAd / 16;
                                //сколько каждая включает - встроенных в пакет 10 штук
                                int iPackSize = tmpAd % 16;
                                // The hex digits of the adapter number act as decimal digits, so
                                // adapter 0x24, shown as 24, picks alias row 23. The alias column
                                // is the zero-based channel. If arrstrAliases is null or the index
                                // falls outside it, the exception is printed and the header shows
                                // no alias.
                                int iIndexAlias = iNumPacks * 10 + iPackSize;
                                //например для 24 в массиве адаптеров он имеет индекс 
                                //2 * 10 + 4 - 1 (индекс начинается с 1)
                                tmpPartStr = arrstrAliases[iIndexAlias - 1 , tmpChanCounter - 1];
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                            }
                            if (tmpPartStr != null && tmpPartStr.Length > 0)
                            {
                                // With an alias the header reads alias(adapter, channel); without
                                // one it shows only the adapter and channel text.
                                iHex = tmpPartStr + "(" + iHex + ")";
                            }

                            header1 = new SourceGrid.Cells.ColumnHeader(iHex);
                            header1.AutomaticSortEnabled = false;
                            grid[0, counter + 2] = header1;
                            // The second header row shows the quantity name and unit for the
                            // channel's gauge type.
                            header1 = new SourceGrid.Cells.ColumnHeader(
                                getValueName(rdGauge[iAdCounter * 8 + iChanCounter]) 
                                + ", " + getDimension(rdGauge[iAdCounter * 8 + iChanCounter]));
                            header1.AutomaticSortEnabled = false;
                            grid[1, counter + 2] =header1;
                        }
                    }

                    // Holds the time of the last row filled; formMultiGraphData and formGraphData
                    // add one step to such a time for their first new point.
                    m_lastFilledDT = procDTTemp;
                }
                // Stores the count in the descriptor so getProcPointCount can return it later.
                desc.setProcPointCount((int)iStepCount);
                return iStepCount;
            }
		catch(Exception e1)
		{
			Logger.log.Error(e1.Message, e1);
			Logger.log.Error(e1.StackTrace) ;
			return 0;
		}
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Возвращает последнюю дату данных, считанных для грида
        /// </summary>
        /// <returns></returns>
        public DateTime getLastFilledDT()
        {
            return m_lastFilledDT;
        }

        /// <summary>
        /// Заполняет поля данных структуры <c>header</c> считаными с *.ALZ
        /// данными по номеру страницы с хэдером <c>header</c>
        /// </summary>		
        /// <param name="buffer">буфер с данными</param>
        /// <param name="ptr">положение указателя в буффере</param>
        /// <param name="header">заголовок, для заполнения</param>
        private void fillHeaderProcStructure(byte[] buffer, int ptr, THeaderProc header)
        {
            // Header layout from ptr: ProcNumber 0–3, PageAddr 4–7, PointNum 8–11, start time
            // 12–17, stop time 18–23, RecordSize 24–25, Period 26–27, AdapterCnt 28, AdNum 29–60,
            // AdGaugeDis 61–92; the rest of the 256 bytes is not read. closeUnfinishedProc and
            // concatTwoProcesses write back at offsets 8 and 18 of this layout.
            header.ProcNumber = NumericUtils.arrayToInt(buffer, ptr);
            ptr += 4;

            header.PageAddr =  NumericUtils.arrayToInt(buffer, ptr);
            ptr += 4;

            header.PointNum = NumericUtils.arrayToInt(buffer, ptr);
            ptr += 4;

            header.StartDT = buffToTDT(buffer, ptr);
            ptr += 6;

            header.StopDT = buffToTDT(buffer, ptr);
            ptr += 6;

            header.RecordSize = NumericUtils.arrayToShort(buffer, ptr);
            ptr += 2;

            header.Period = NumericUtils.arrayToShort(buffer, ptr);
            ptr += 2;

            header.AdapterCnt = buffer[ptr++];

            for (int i = 0; i < MAX_ADAPTER_NUM; i++)
            {
                // AdNum entries carry the adapter number in the low 7 bits and a flag in bit 0x80;
                // 0xFF ends the list for the loops that scan it.
                header.AdNum[i] = buffer[ptr++];
            }

            for (int i = 0; i < MAX_ADAPTER_NUM; i++)
            {	
                header.AdGaugeDis[i] = buffer[ptr++];
            } 
        }

	    /// <summary>
	    /// вычисляет номер страницы до, которой надо произвести считывание данных из FLASH
	    /// </summary>
        public int calculateReadDataFlashNum(THeaderProc header)
        {
            // The process's file must already exist: OpenRead throws otherwise and the exception
            // leaves this method. The file length is kept in m_iUnfinishedProcDataLength for the
            // RD_DATA_FLASH events that follow.
            int result = 0;
            m_iUnfinishedProcDataLength = 0;

            String fileName = createDataFileName(header.StartDT);
            
            FileStream file = null;

            try
            {
                file = File.OpenRead(fileName);

                m_iUnfinishedProcDataLength = (int)file.Length;
            }
            finally
            {
                if (file != null)
                {
                    try
                    {
                        file.Close();
                    }
                    catch (Exception e1)
                    {
                        Logger.log.Error(e1.Message, e1);
                        Logger.log.Error(e1.StackTrace);
                    }
                }
            }

            if (m_iCurrProcLength > m_iUnfinishedProcDataLength)
            {
                // Whole 512-byte blocks already in the file are skipped: with PageAddr 1000 and a
                // 1300-byte file the read resumes at page 1000 + 1300 / 512 = 1002. When the
                // device holds no more bytes than the file, 0 is returned.
                result = (int)(header.PageAddr + m_iUnfinishedProcDataLength / 0x200);
            }

            return result;
        }

        /// <summary>
        /// Закрытие текущего незаконченного процесса резистрации
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public void checkStopUnfinishedProc(THeaderProc header)
        {
            // Uses the point count from the last GET_POINT_NUM reply; 0 and uint.MaxValue leave
            // the file untouched.
            if (m_uiPointNum > 0 && m_uiPointNum != UInt32.MaxValue)
            {
                closeUnfinishedProc(header, m_uiPointNum);
            }
        }


        /// <summary>
        /// закрывает программно незаконченный процесс на регистраторе: вычисляет
        /// время окончания процесса и записывает его и количество точек в заголовок файла
        /// </summary>
		/// <param name="header"></param>
		/// <param name="uiPointNum"></param>
        private void closeUnfinishedProc(THeaderProc header, UInt32 uiPointNum)
        {
            // The header passed in is changed in place: its point count and stop time are set here
            // before being written to the file.
            header.PointNum = uiPointNum;
            

            int iSecIncrement = getSecIncrement(header.Period);

            TDT startDT = header.StartDT;
            DateTime procDateTime = new DateTime(startDT.year + 2000, startDT.month, startDT.day,
                    startDT.hour, startDT.min, startDT.sec);
            DateTime procDateTimeTemp = procDateTime;

            int i = 0;

            // The do-while adds the step uiPointNum - 1 times, and once when the count is 1, so
            // the stop time is the time of the last point: start 12:00:00, period 0x0105 (5
            // minutes) and 4 points give three steps and 12:15:00.
            do
            {
                //смотрим время конца
                procDateTimeTemp = procDateTimeTemp.AddSeconds(iSecIncrement);

            } 
            while(++i < uiPointNum - 1);
            
            // The year is stored as a one-byte offset from 2000, matching buffToTDT.
            header.StopDT.year   = (byte)(procDateTimeTemp.Year - 2000);
            header.StopDT.month  = (byte)(procDateTimeTemp.Month);
            header.StopDT.day    = (byte)procDateTimeTemp.Day;
            header.StopDT.hour   = (byte)procDateTimeTemp.Hour;
            header.StopDT.min    = (byte)procDateTimeTemp.Minute;
            header.StopDT.sec    = (byte)procDateTimeTemp.Second;

            byte[] bufForFile = new byte[256];

            String fileName = createDataFileName(header.StartDT);

            m_fileStream = null;
            try
            {
                // The file is opened read-write; the header is read, patched with the count at
                // offset 8 and the stop time at offset 18, and written back over the first 256
                // bytes, leaving the data behind it as it was.
                m_fileStream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite);
                //записываем количество точек в начале, и время окончания процесса резистрации
                 
                m_fileStream.Read(bufForFile, 0, 256);
                NumericUtils.uintToArray(uiPointNum, bufForFile, 8);
                tdtToBuff(header.StopDT, bufForFile, 18);
                m_fileStream.Seek(0, SeekOrigin.Begin);
                m_fileStream.Write(bufForFile, 0, 256);
            }
            catch (Exception e1)
            {
                Logger.log.Error(e1.Message, e1);
                Logger.log.Error(e1.StackTrace);

                // The error is logged here and raised again to the caller.
                throw e1;
            }
            finally
            {
                // The stream is closed in finally whether or not the write succeeded, and a close
                // failure is only logged.
                if (m_fileStream != null)
                {
                    try
                    {
                        m_fileStream.Close();
                       
                    }
                    catch (Exception e2)
                    {
                        Logger.log.Error(e2.Message, e2);
                        Logger.log.Error(e2.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// возвращает признак того, что все процессы с данными записаны в память
        /// </summary>
        /// <returns></returns>
        public bool isParamsReaded()
        {
            // Compares the entries received with the total from the first packet; before any
            // packet both are 0 and the result is true.
            return m_mapProc.Count >= m_iProcessCnt;
        }

        /// <summary>
        /// возвращает номер части процессов для считывания 
        /// </summary>
        /// <returns></returns>
        public int getReadParamsPart()
        {
            // With 100 processes the part number goes 0, 1, 2 as 0, 41 and 82 entries are held.
            return m_mapProc.Count / MAX_PROC_IN_PARAMS;
        }

        //количество процессов, приходящих за раз с регистратора
        private const int MAX_PROC_IN_PARAMS = 41;

        /// <summary>
        /// Обработчик команд протокола прибора ADuC814
        /// </summary>		
        public void update(NotifyEvent notifyEvent, byte[] readBuffer, int length)
        {
            //считываем данные
            switch (notifyEvent)
            {
                // Each protocol reply is handled by its event. The version, parameters, screenshot
                // and first data replies are read after a 4-byte prefix at offset 4; the length
                // replies, battery levels and later data chunks are read from offset 0.
                case NotifyEvent.VERSION_READED:
                    DebugLogger.log("NotifyEvent.VERSION_READED");
                    Logger.log.Debug("NotifyEvent.VERSION_READED");

                    DebugLogger.log("приняли " + length + " байт");
                    Logger.log.Debug("приняли " + length + " байт");

                    char[] chrVerAsArray = new char[length];
                    byte[] bytes = new byte[length];

                    // Copies length bytes after the 4-byte prefix. Zero bytes become spaces: the
                    // char array gets a space and the byte array gets MAX_ADAPTER_NUM, which is
                    // 32, the ASCII code for a space; only the byte array is decoded into the
                    // stored version.
                    for (int i = 4; i < length + 4; i++)
                    {
                        if (readBuffer[i] == 0x00)
                        {
                            chrVerAsArray[i - 4] = ' ';
                            bytes[i - 4] = MAX_ADAPTER_NUM;
                        } 
                        else
                        {
                            chrVerAsArray[i - 4] = (char)readBuffer[i];
                            bytes[i - 4] = readBuffer[i];
                        }
                             
                    }
                    char[] chrs = System.Text.Encoding.Default.GetString(bytes).ToCharArray();

                    m_strDeviceVersion = new String(chrs);
                    break;

                case NotifyEvent.PARAMS_READED:
                    DebugLogger.log("NotifyEvent.PARAMS_READED");
                    Logger.log.Debug("NotifyEvent.PARAMS_READED");

                    DebugLogger.log("приняли " + length + " байт");
                    Logger.log.Debug("приняли " + length + " байт");
                    
                    int iPtr;
                    int iProcessesPart;

                    // In the first packet the totals sit at offsets 4, 8 and 12 and the entries
                    // follow at 16; later packets hold entries from offset 4. Either way at most
                    // 41 entries are taken, and later packets take only as many as are still
                    // missing.
                    if (m_iProcessCnt == 0)
                    {
                        iPtr = 4;

                        m_iMMCSize = NumericUtils.arrayToInt(readBuffer, iPtr);
                        DebugLogger.log("размер MMC: " + m_iMMCSize + " байт");
                        Logger.log.Debug("размер MMC: " + m_iMMCSize + " байт");
						
                        iPtr += 4;

                        m_iProcessCnt = NumericUtils.arrayToInt(readBuffer, iPtr);
                        iProcessesPart = (int)m_iProcessCnt;

                        DebugLogger.log("Число сохраненных процессов в приборе: " + m_iProcessCnt);
                        Logger.log.Debug("Число сохраненных процессов в приборе: " + m_iProcessCnt);

                        iPtr += 4;

                        m_iPointCnt = NumericUtils.arrayToInt(readBuffer, iPtr);
                        iPtr += 4;

                        // The byte total restarts with the first packet and then accumulates
                        // across the later ones.
                        m_iTotalDataSize = 0;

                        if (iProcessesPart > MAX_PROC_IN_PARAMS)
                        {
                            iProcessesPart = MAX_PROC_IN_PARAMS;
                        }
                    }
                    else
                    {
                        iPtr = 4;
                        iProcessesPart = (int)m_iProcessCnt - m_mapProc.Count;
                        if (iProcessesPart > MAX_PROC_IN_PARAMS)
                        {
                            iProcessesPart = MAX_PROC_IN_PARAMS;
                        }
                    }

                    ProcessDescriptor saved = new ProcessDescriptor();
                    TProcess procSaved = new TProcess();

                    // Entry indexes continue from the number already held, so keys stay 0, 1, 2
                    // across packets.
                    int j = m_mapProc.Count;
                    //читаем данные о процессах, записанных в данный момент в прибор
                    for (int i = j; i < j + iProcessesPart; i++)
                    {
                            // Each entry is 12 bytes: header page (2), start time (6, in buffToTDT
                            // order) and size (4).
                            int page = NumericUtils.arrayToShort(readBuffer, iPtr);
                            procSaved.headerPage = page;
                            iPtr += 2;

                            saved.startDT.sec = readBuffer[iPtr++];
                            saved.startDT.min = readBuffer[iPtr++];
                            saved.startDT.hour = readBuffer[iPtr++];
                            saved.startDT.day = readBuffer[iPtr++];
                            saved.startDT.month = readBuffer[iPtr++];
                            saved.startDT.year = readBuffer[iPtr++];

                            saved.size = (int)NumericUtils.arrayToInt(readBuffer, iPtr);
                            iPtr += 4;

                            m_mapProcesses.Add(i, procSaved);
                            m_mapProc.Add(page, saved);

                            DebugLogger.log("Параметр headerPage процесса в приборе: " + 
                                m_mapProcesses[i].headerPage);
                            Logger.log.Debug("Параметр headerPage процесса в приборе: " +
                                m_mapProcesses[i].headerPage);

                            DebugLogger.log("Размер этого процесса: " + m_mapProc[page].size);
                            Logger.log.Debug("Размер этого процесса: " + m_mapProc[page].size);

                            DebugLogger.log("Дата начала этого процесса: " + 
                                formatTDTtoString(m_mapProc[page].startDT, 0));

                            Logger.log.Debug("Дата начала этого процесса: " +
                                formatTDTtoString(m_mapProc[page].startDT, 0));

                            // Only processes without a finished local file add to the bytes to
                            // download, so the progress total counts only what will be read.
                            if (!isExistProcData(page))
                            {
                                m_iTotalDataSize += saved.size; 
                            }
                    }
                    
                    // Every packet moves the cursor back to the first process.
                    m_iCurrProc = 0;

                    DebugLogger.log("полное число данных для считывания в приборе, байт: " +
                        m_iTotalDataSize);
                    Logger.log.Debug("полное число данных для считывания в приборе, байт: " +
                        m_iTotalDataSize);

                    // A sum that overflowed and turned negative is clamped to int.MaxValue.
                    if (m_iTotalDataSize < 0)
                    {
                        m_iTotalDataSize = int.MaxValue;
                    }

                    DebugLogger.log("прочитали параметры.");
                    Logger.log.Debug("прочитали параметры.");

                    m_iCurrentDataSize = 0;
                    break;

                case NotifyEvent.SCREENSHOT_READED:
                    DebugLogger.log("NotifyEvent.SCREENSHOT_READED");
                    Logger.log.Debug("NotifyEvent.SCREENSHOT_READED");

                    DebugLogger.log("приняли " + length + " байт");
                    Logger.log.Debug("приняли " + length + " байт");

                    // Bytes are taken after the 4-byte prefix into the fixed 9600-byte buffer.
                    for (int i = 0; i < length; i++)
                    {
                        m_screenShotBuf[i] = readBuffer[i + 4];
                    }

                    break;

                case NotifyEvent.DATA_LENGTH_READED:
                    DebugLogger.log("NotifyEvent.DATA_LENGTH_READED");
                    Logger.log.Debug("NotifyEvent.DATA_LENGTH_READED");

                    DebugLogger.log("приняли " + length + " байт");
                    Logger.log.Debug("приняли " + length + " байт");

                    // The data length comes at offset 0 of this reply, with no prefix.
                    m_iCurrProcLength = (int)NumericUtils.arrayToInt(readBuffer, 0);

                    DebugLogger.log("размер данных скачиваемого процесса: " + m_iCurrProcLength + " байт");
                    Logger.log.Debug("размер данных скачиваемого процесса: " + m_iCurrProcLength + " байт");

                    //открытие файла на запись для поступающих данных
                    int procNum = getCurProcHeader();
                    // getCurProcHeader needs getNextProcIdx to have been called for this process.
                    ProcessDescriptor desc = m_mapProc[procNum];
                    string fileName = createDataFileName(desc.startDT);

                    if (!Directory.Exists(m_strDataAppPath))
                    {
                        //Создаем папку, если надо
                        Directory.CreateDirectory(m_strDataAppPath);
                    }
                    
                    // File.Create truncates any file of that name, so a full download starts from
                    // an empty file; the stream stays open for the data events that follow.
                    m_fileStream = File.Create(fileName);
                    break;

                case NotifyEvent.GET_POINT_NUM:
                    DebugLogger.log("NotifyEvent.GET_POINT_NUM");
                    Logger.log.Debug("NotifyEvent.GET_POINT_NUM");

                    DebugLogger.log("приняли " + length + " байт");
                    Logger.log.Debug("приняли " + length + " байт");

                    // Same length field as DATA_LENGTH_READED, plus the point count at offset 4;
                    // no file is opened here, and RD_DATA_FLASH opens the existing file itself.
                    m_iCurrProcLength = (int)NumericUtils.arrayToInt(readBuffer, 0);

                    DebugLogger.log("размер данных скачиваемого процесса: " + m_iCurrProcLength + " байт");
                    Logger.log.Debug("размер данных скачиваемого процесса: " + m_iCurrProcLength + " байт");

                    m_uiPointNum = NumericUtils.arrayToInt(readBuffer, 4); 

                    DebugLogger.log("количество точек (для законченных процессов): " +
                        m_uiPointNum + " байт");
                    Logger.log.Debug("количество точек (для законченных процессов): " +
                        m_uiPointNum + " байт");

                    // uint.MaxValue marks a process still being recorded.
                    if (m_uiPointNum == UInt32.MaxValue)
                    {
                        DebugLogger.log("текущий процесс не закончен!");
                        Logger.log.Debug("текущий процесс не закончен!");
                    }

                    break;

                case NotifyEvent.RD_DATA_FLASH:
                    DebugLogger.log("NotifyEvent.RD_DATA_FLASH");
                    Logger.log.Debug("NotifyEvent.RD_DATA_FLASH");

                    procNum = getCurProcHeader();
                    desc = m_mapProc[procNum];
                    fileName = createDataFileName(desc.startDT);
                    m_fileStream = null;
                    try
                    {
                        // Each reply opens the file again and appends to it; the stream is closed
                        // in finally, so no file stays open between these replies.
                        m_fileStream = File.OpenWrite(fileName);
                        m_fileStream.Seek(0, SeekOrigin.End);

                        // iLength is how many bytes of the current 512-byte block are already in
                        // the file; the reply holds the whole block, so writing starts at that
                        // offset. A 1300-byte file gives iLength 276, writes buffer bytes 276 to
                        // 511 (236 bytes) and brings the file to 1536; later replies then start at
                        // 0 and add 512 each.
                        int iLength = m_iUnfinishedProcDataLength % 512;
                        // When less than the rest of a block remains, the else branch writes only
                        // the remaining m_iCurrProcLength - m_iUnfinishedProcDataLength bytes and
                        // sets m_iCurrProcLength to 0.
                        if (m_iCurrProcLength - m_iUnfinishedProcDataLength + iLength >= 512)
                        {
                            DebugLogger.log("Сохранение в файл <" + m_fileStream.Name +
                                "> порции данных длиною " + (512 - iLength) + " байт.");

                            Logger.log.Debug("Сохранение в файл <" + m_fileStream.Name +
                                "> порции данных длиною " + (512 - iLength) + " байт.");

                            m_fileStream.Write(readBuffer, iLength, 512 - iLength);
                            m_iUnfinishedProcDataLength += (512 - iLength);
                            m_iCurrentDataSize += (512 - iLength);
                        }
                        else
                        {
                            DebugLogger.log("Сохранение в файл <" + m_fileStream.Name +
                                "> порции данных длиною " +
                                (m_iCurrProcLength - m_iUnfinishedProcDataLength) + " байт.");

                            Logger.log.Debug("Сохранение в файл <" + m_fileStream.Name +
                                "> порции данных длиною " +
                                (m_iCurrProcLength - m_iUnfinishedProcDataLength) + " байт.");

                            m_fileStream.Write(readBuffer, iLength, 
                                m_iCurrProcLength - m_iUnfinishedProcDataLength);

                            m_iCurrentDataSize += (m_iCurrProcLength - m_iUnfinishedProcDataLength);
                            m_iCurrProcLength = 0;
                        }                                            
                    }
                    finally
                    {
                        if (m_fileStream != null)
                        {
                            try
		{
                            m_fileStream.Close();
                            // The update delegate gets the file name after the close; an exception
                            // from closing or from the delegate, including one that was never set,
                            // is logged and not passed on.
                            m_updateData(m_fileStream.Name);
		}
                            catch (Exception e1)
                            {

                        Logger.log.Error(e1.Message, e1);
                            }
                        }
                    }
                    break;

                case NotifyEvent.FIRST_DATA_READED:
                    DebugLogger.log("NotifyEvent.FIRST_DATA_READED");
                    Logger.log.Debug("NotifyEvent.FIRST_DATA_READED");
                    
                    // These log lines read m_fileStream.Name, so this event needs the file opened
                    // by DATA_LENGTH_READED.
                    DebugLogger.log("Сохранение в файл <" + m_fileStream.Name +
                        "> порции данных длиною " + length + " байт.");

                    Logger.log.Debug("Сохранение в файл <" + m_fileStream.Name +
                        "> порции данных длиною " + length + " байт.");
                    
                    try
                    {
                        // The first data packet carries a 4-byte prefix that is not saved.
                        m_fileStream.Write(readBuffer, 4, length);
                    }
                    catch (Exception e1)
                    {
                        DebugLogger.log(e1.StackTrace);
                        Logger.log.Error(e1.Message, e1);
                        Logger.log.Error(e1.StackTrace);
                        // данные не сохранены - загрузка прерывается с ошибкой
                        throw;
                    }
                    // The remaining byte count falls by each chunk written; it is not checked
                    // against zero here.
                    m_iCurrentDataSize += length;
                    m_iCurrProcLength -= length;
                    break;

                case NotifyEvent.CONTINUES_DATA_READ:
                    DebugLogger.log("NotifyEvent.CONTINUES_DATA_READ");
                    Logger.log.Debug("NotifyEvent.CONTINUES_DATA_READ");

                    DebugLogger.log("Сохранение в файл <" + m_fileStream.Name +
                            "> порции данных длиною " + length + " байт.");

                    Logger.log.Debug("Сохранение в файл <" + m_fileStream.Name +
                            "> порции данных длиною " + length + " байт.");

                    try
                    {
                        // Later chunks carry no prefix and are written from offset 0.
                        m_fileStream.Write(readBuffer, 0, length);
                    }
                    catch (Exception e1)
                    {
                        DebugLogger.log(e1.StackTrace);
                        // Write failures are logged and rethrown so the download stops.
                        Logger.log.Error(e1.StackTrace);
                        throw;
                    }
                    m_iCurrentDataSize += length;
                    m_iCurrProcLength -= length;
                    break;

                case NotifyEvent.DATA_READED:
                    DebugLogger.log("NotifyEvent.DATA_READED");
                    Logger.log.Debug("NotifyEvent.DATA_READED");

                    // A final reply with no bytes still marks the process as read and finishes the
                    // file.
                    if (length > 0)
                    {
                        DebugLogger.log("Сохранение в файл <" + m_fileStream.Name +
                            "> порции данных длиною " + length + " байт.");

                        Logger.log.Debug("Сохранение в файл <" + m_fileStream.Name +
                            "> порции данных длиною " + length + " байт.");

                        try
                        {
                            m_fileStream.Write(readBuffer, 0, length);
                        }
                        catch (Exception e1)
                        {
                            DebugLogger.log(e1.StackTrace);
                            Logger.log.Error(e1.Message, e1);
                            Logger.log.Error(e1.StackTrace);
                            throw;
                        }
                        m_iCurrentDataSize += length;
                        m_iCurrProcLength -= length;
                    }

                    procNum = getCurProcHeader();
                    desc = m_mapProc[procNum];
                    desc.bReaded = true;

                    //ВЫЗЫВАЕМ ДЕЛЕГАТА - ОБНОВЛИТЬ ГРАФИК
                    m_updateData(m_fileStream.Name);
                    // The delegate runs before this close, while the stream is still open; the
                    // field is then cleared so later events see no file.
                    m_fileStream.Close();
                    m_fileStream = null;
                    break;

                //Заряд батареек адаптеров
                case NotifyEvent.BATTERY_LEVEL_READED:
                    DebugLogger.log("NotifyEvent.BATTERY_LEVEL_READED");
                    Logger.log.Debug("NotifyEvent.BATTERY_LEVEL_READED");

                    // Levels come from offset 0 in adapter order; more than 32 bytes would
                    // overflow m_arrBattaryLevel.
                    for (int i = 0; i < length; i++)
                    {
                        m_arrBattaryLevel[i] = readBuffer[i];
                    }
                    break;

                // The remaining events have nothing stored here.
                case NotifyEvent.RD_PARAMS:
                    break;

                case NotifyEvent.SEND_MEAS_NOW:
                    break;

                case NotifyEvent.ADAPTERS_OFF:
                    break;

                case NotifyEvent.SEND_READY_CHECK:
                    break;

                case NotifyEvent.SEND_GET_RESULT:
                    break;

                case NotifyEvent.FULL_DATA_READED:
                    break;

                case NotifyEvent.RD_SCREENSHOT:
                    break;

                case NotifyEvent.SEND_KEY:
                    break;
            }
        }               

        /// <summary>
        /// Возвращает имя физической величины
        /// </summary>
        private string getValueName(byte type)
        {
            // Maps a gauge type to the resource string of its measured quantity; types not listed,
            // GT_R among them, give an empty string, so their second header starts with the comma
            // before the unit.
            switch ((GaugeType)type)
            {
                case GaugeType.GT_DS1820_0:
                case GaugeType.GT_DS1820_1:
                case GaugeType.GT_DS1820_2:
                case GaugeType.GT_DS1820_3:
                case GaugeType.GT_HEL700:
                case GaugeType.GT_TermoHK:
                case GaugeType.GT_TermoHKcom:
                case GaugeType.GT_TermoHA:
                case GaugeType.GT_TermoHAcom:
                case GaugeType.GT_Termo48:
                case GaugeType.GT_SHT1_T:
                case GaugeType.GT_DS1820_4:
                case GaugeType.GT_DS1820_5:
                case GaugeType.GT_DS1820_6:
                case GaugeType.GT_DS1820_7:
                case GaugeType.GT_1820MK_0:
                case GaugeType.GT_1820MK_1:
                case GaugeType.GT_1820MK_2:
                case GaugeType.GT_1820MK_3:
                case GaugeType.GT_1820MK_4:
                case GaugeType.GT_1820MK_5:
                case GaugeType.GT_1820MK_6:
                case GaugeType.GT_1820MK_7:
                    return m_resourceManager.GetString("grid_temperature");
                case GaugeType.GT_SHT1_DP:
                    return m_resourceManager.GetString("grid_dew_point");
                case GaugeType.GT_HeatFlowPeltje:
                case GaugeType.GT_HeatFlowPeltje48:
                    return m_resourceManager.GetString("grid_heat_flow");
                case GaugeType.GT_HIH3610:
                case GaugeType.GT_SHT1_H_0:
                case GaugeType.GT_SHT1_H_1:
                case GaugeType.GT_SHT1_H_2:
                case GaugeType.GT_SHT1_H_3:
                case GaugeType.GT_SHT1_H_4:
                case GaugeType.GT_SHT1_H_5:
                case GaugeType.GT_SHT1_H_6:
                case GaugeType.GT_SHT1_H_7:
                    return m_resourceManager.GetString("grid_humidity");
                case GaugeType.GT_MPX5700:
                    return m_resourceManager.GetString("grid_pressure");
                case GaugeType.GT_MM10:
                case GaugeType.GT_MM20:
                case GaugeType.GT_MM50:
                case GaugeType.GT_Relocate:
                case GaugeType.GT_Rel_Ind:
                    return m_resourceManager.GetString("grid_moving");
                case GaugeType.GT_TensoKg:
                case GaugeType.GT_TensoT:
                case GaugeType.GT_TensoKg2:
                case GaugeType.GT_TensoT2:
                    return m_resourceManager.GetString("grid_mass");
                case GaugeType.GT_TensoN:
                case GaugeType.GT_TensoKN:
                case GaugeType.GT_TensoKPa:
                case GaugeType.GT_TensoMPa:
                case GaugeType.GT_TensoN2:
                case GaugeType.GT_TensoKN2:
                case GaugeType.GT_TensoKPa2:
                case GaugeType.GT_TensoMPa2:
                    return m_resourceManager.GetString("grid_force");
                case GaugeType.GT_Tenso_uE:
                case GaugeType.GT_Tenso_uE2:
                    return m_resourceManager.GetString("grid_strain");
                case GaugeType.GT_InclinIN_D3:
                case GaugeType.GT_R35:
                case GaugeType.GT_R36:
                case GaugeType.GT_R37:
                case GaugeType.GT_R38:
                    return m_resourceManager.GetString("grid_angle");
                case GaugeType.GT_InclinMK_X:
                    return m_resourceManager.GetString("grid_angle_x");
                case GaugeType.GT_InclinMK_Y:
                    return m_resourceManager.GetString("grid_angle_y");
                case GaugeType.GT_U:
                case GaugeType.GT_U2V:
                    return m_resourceManager.GetString("grid_voltage");
                case GaugeType.GT_F0:
                case GaugeType.GT_F1:
                case GaugeType.GT_F2:
                case GaugeType.GT_F3:
                case GaugeType.GT_F4:
                case GaugeType.GT_F5:
                case GaugeType.GT_F6:
                case GaugeType.GT_F7:
                    return m_resourceManager.GetString("grid_frequency");
                case GaugeType.GT_VIMS0:
                case GaugeType.GT_VIMS1:
                case GaugeType.GT_VIMS2:
                case GaugeType.GT_VIMS3:
                case GaugeType.GT_VIMS4:
                case GaugeType.GT_VIMS5:
                case GaugeType.GT_VIMS6:
                case GaugeType.GT_VIMS7:
                    // The VIMS types share the humidity label.
                    return m_resourceManager.GetString("grid_humidity");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Возвращает имя единицы измерения
        /// </summary>
        private string getDimension(byte type)
        {
           
            // Temperature and percent units are literal strings and the rest come from resources;
            // GT_R shares the grid_dimv key with the voltage types.
            switch ((GaugeType)type)
	    {
		case GaugeType.GT_DS1820_0:
		case GaugeType.GT_DS1820_1:
		case GaugeType.GT_DS1820_2:
		case GaugeType.GT_DS1820_3:
		case GaugeType.GT_HEL700:
		case GaugeType.GT_TermoHK:
		case GaugeType.GT_TermoHKcom:
		case GaugeType.GT_TermoHA:
		case GaugeType.GT_TermoHAcom:
		case GaugeType.GT_Termo48:
		case GaugeType.GT_SHT1_T:
		case GaugeType.GT_SHT1_DP:
		case GaugeType.GT_DS1820_4:
		case GaugeType.GT_DS1820_5:
		case GaugeType.GT_DS1820_6:
		case GaugeType.GT_DS1820_7:
		case GaugeType.GT_1820MK_0:
		case GaugeType.GT_1820MK_1:
		case GaugeType.GT_1820MK_2:
		case GaugeType.GT_1820MK_3:
		case GaugeType.GT_1820MK_4:
		case GaugeType.GT_1820MK_5:
		case GaugeType.GT_1820MK_6:
		case GaugeType.GT_1820MK_7:
			return "°C";
		case GaugeType.GT_HeatFlowPeltje:
		case GaugeType.GT_HeatFlowPeltje48:
			return m_resourceManager.GetString("grid_dimhf");
		case GaugeType.GT_HIH3610:
		case GaugeType.GT_SHT1_H_0:
		case GaugeType.GT_SHT1_H_1:
		case GaugeType.GT_SHT1_H_2:
		case GaugeType.GT_SHT1_H_3:
		case GaugeType.GT_SHT1_H_4:
		case GaugeType.GT_SHT1_H_5:
		case GaugeType.GT_SHT1_H_6:
		case GaugeType.GT_SHT1_H_7:
			return "%";
		case GaugeType.GT_MPX5700:
			return m_resourceManager.GetString("grid_dimp");
		case GaugeType.GT_MM10:
		case GaugeType.GT_MM20:
		case GaugeType.GT_MM50:
		case GaugeType.GT_Relocate:
		case GaugeType.GT_Rel_Ind:
			return m_resourceManager.GetString("grid_mm");
		case GaugeType.GT_TensoKg:
		case GaugeType.GT_TensoKg2:
			return m_resourceManager.GetString("grid_tensokg");
		case GaugeType.GT_TensoT:
		case GaugeType.GT_TensoT2:
			return m_resourceManager.GetString("grid_tensot");
		case GaugeType.GT_TensoN:
		case GaugeType.GT_TensoN2:
			return m_resourceManager.GetString("grid_tenson");
		case GaugeType.GT_TensoKN:
		case GaugeType.GT_TensoKN2:
			return m_resourceManager.GetString("grid_tensokn");
		case GaugeType.GT_TensoKPa:
		case GaugeType.GT_TensoKPa2:
			return m_resourceManager.GetString("grid_tensokpa");
		case GaugeType.GT_TensoMPa:
		case GaugeType.GT_TensoMPa2:
			return m_resourceManager.GetString("grid_tensompa");
		case GaugeType.GT_Tenso_uE:
		case GaugeType.GT_Tenso_uE2:
			return m_resourceManager.GetString("grid_tenso_ue");
		case GaugeType.GT_InclinIN_D3:
		case GaugeType.GT_InclinMK_X:
		case GaugeType.GT_InclinMK_Y:
		case GaugeType.GT_R35:
		case GaugeType.GT_R36:
		case GaugeType.GT_R37:
		case GaugeType.GT_R38:
			return m_resourceManager.GetString("grid_inclingr");
		case GaugeType.GT_U:
		case GaugeType.GT_U2V:
			return m_resourceManager.GetString("grid_dimv");
		case GaugeType.GT_R:
			return m_resourceManager.GetString("grid_dimv");
		case GaugeType.GT_F0:
		case GaugeType.GT_F1:
		case GaugeType.GT_F2:
		case GaugeType.GT_F3:
		case GaugeType.GT_F4:
		case GaugeType.GT_F5:
		case GaugeType.GT_F6:
		case GaugeType.GT_F7:
			return m_resourceManager.GetString("grid_dimf");
		case GaugeType.GT_VIMS0:
		case GaugeType.GT_VIMS1:
		case GaugeType.GT_VIMS2:
		case GaugeType.GT_VIMS3:
		case GaugeType.GT_VIMS4:
		case GaugeType.GT_VIMS5:
		case GaugeType.GT_VIMS6:
		case GaugeType.GT_VIMS7:
			return "%";
		default:
				return "";
	    }
        }

        public THeaderProc getFilledGridHeader()
        {
            // Null until fillDataTable has read a header.
            return m_filledGridHeader;
        }


        public int getFilledGridSensNum()
        {
            // Number of value columns in the last grid fill.
            return m_iFilledGridSensNum;
        }

        /// <summary>
        /// возвращает массив сенсоров, записанных в процессе
        /// активных адаптеров
        /// </summary>
        /// <returns></returns>
        public byte[] getFilledGridRdGauge()
        {
            // 256 bytes, eight per adapter, from the file of the last grid fill.
            return m_arrbFilledGridRdGauge;
        }

        /// <summary>
        /// возвращает количество резистраций, считанных с регистратора
        /// </summary>
        /// <returns></returns>
        public int getProcCount()
        {
            // Counts files found on disk by the last fillProcDescriptorsList, not processes
            // reported by the device.
            return m_vProcDescriptors.Count;
        }

        /// <summary>
        /// возвращает признак, что версия содержит батарейки
        /// </summary>
        /// <returns></returns>
        public bool isVersionWithBattery()
        {
            // The version's last eight characters are read as three two-digit groups with
            // separators at positions 2 and 5; dropping the separators gives a six-digit number
            // compared with VERSION_WITH_BATTERY. A version ending in 16.01.20 gives 160120, which
            // passes; a short version or non-digit groups give false.
            if (m_strDeviceVersion == null || m_strDeviceVersion.Length < 8)
            {
                return false;
            }
            String strDate = m_strDeviceVersion.Substring(m_strDeviceVersion.Length - 8, 8);

            strDate = strDate.Substring(0, 2) + strDate.Substring(3, 2) + strDate.Substring(6, 2);
            try
            {
                int val = int.Parse(strDate);
                if (val >= VERSION_WITH_BATTERY)
                {
                    return true;
                }
                
            }
			catch(Exception)
			{
				return false;
			}
            return false;
        }

        /// <summary>
        /// возвращает строку - результат как выглядит предупреждение о зарядке
        /// батареек
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public String formBatteryLevelMessage(THeaderProc header)
        {
            // One line per adapter whose AdNum entry has bit 0x80, up to the 0xFF terminator; the
            // level is looked up by the adapter's position in AdNum, the order in which
            // BATTERY_LEVEL_READED stores levels.
            String retStr = "";

            //получаем какие адаптеры зарядники работали 
            int tempByte;
            for (int i = 0; i < header.AdNum.Length; i++)
            {
                tempByte = header.AdNum[i];
                if (tempByte == 0xFF) break;
                
                if ((tempByte & 0x80) != 0)
                {
                    //получаем заряд батарейки 
                    retStr += m_resourceManager.GetString("grid_adapter") +
                        (tempByte & 0x7F).ToString("X2") + ": " + getAdBattaryLevel(i) + " В.\n\r";
                }
            }
            return retStr;
        }

        /// <summary>
        /// возвращает заряд батарейки адаптера 
        /// </summary>
        /// <param name="iIdx"></param>
        /// <returns></returns>
        private string getAdBattaryLevel(int iIdx)
        {
            // Scales the byte linearly to the range 0 to 5: 204 gives 204 * 5 / 255 = 4.00.
            return (m_arrBattaryLevel[iIdx] * 5.0f / 255.0f).ToString("f02");
        }

        /// <summary>
        /// возвращает признак того, было ли заполнение грида равно текущему заголовку
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public bool isEqualFilledGridHeader(THeaderProc header)
        {
            // PointNum and StopDT are not compared, so the same process read again after more
            // points were added still counts as equal, while a different start time or layout
            // field does not.
            if (m_filledGridHeader == null)
            {
                return false;
            }

            bool result = ((m_filledGridHeader.StartDT.year      == header.StartDT.year)      &&
                           (m_filledGridHeader.StartDT.month     == header.StartDT.month)     &&
                           (m_filledGridHeader.StartDT.day       == header.StartDT.day)       &&
                           (m_filledGridHeader.StartDT.hour      == header.StartDT.hour)      &&
                           (m_filledGridHeader.StartDT.min       == header.StartDT.min)       &&
                           (m_filledGridHeader.StartDT.sec       == header.StartDT.sec)       &&
                           (m_filledGridHeader.AdapterCnt        == header.AdapterCnt)        &&
                           (m_filledGridHeader.PageAddr          == header.PageAddr)          &&
                           (m_filledGridHeader.Period            == header.Period)            &&
                           (m_filledGridHeader.ProcNumber        == header.ProcNumber)        &&
                           (m_filledGridHeader.RecordSize        == header.RecordSize));

            return result;
        }
        
        /// <summary>
        /// возвращает имя текущего файла данных процесса
        /// </summary>
        /// <returns></returns>
        public String getCurDataFileName()
        {
            // Full path set at the start of every fillDataTable call, even when that call then
            // fails.
            return m_strCurrentDataPath;
        }

        /// <summary>
        /// объединение, склейка процессов с заданными индексами в строках, необходимых
        /// для перезаписи заголовков 
        /// </summary>
        /// <param name="iIdx1"></param>
        /// <param name="iIdx2"></param>
        ///         
        /// <remarks>
        ///  ВАЖНО: правильность склейки зависит от 2-х моментов - во-первых, если даты
        ///  стыков процессов не совпадают, то записываем файл, как есть, во-вторых, разница
        ///  частот у процессов равна частоте склеенного процесса
        /// </remarks>
        public void concatTwoProcesses(int iIdx1, int iIdx2)
        {
            //получаем заголовки, перезаписываем итоговый файл - склеенного процесса
            StringProcessDescriptor desc1 = ((StringProcessDescriptor)(m_vProcDescriptors[iIdx1]));
            // Both indexes refer to m_vProcDescriptors; the file that starts earlier becomes the
            // base of the joined file whichever index it has.
            StringProcessDescriptor desc2 = ((StringProcessDescriptor)(m_vProcDescriptors[iIdx2]));
            String fileName1 = m_strDataAppPath + desc1.getFileName();
            String fileName2 = m_strDataAppPath + desc2.getFileName();


            THeaderProc headerBefore = new THeaderProc(MAX_ADAPTER_NUM);
            THeaderProc headerAfter = new THeaderProc(MAX_ADAPTER_NUM);
            THeaderProc headerBefore1;
            THeaderProc headerAfter1;

            FileStream fs1, fs2;

            FileStream fileBefore = null;
            FileStream fileAfter = null;
            FileStream fileConcat = null;

            try
            {
                byte[] buffer = new byte[256];
                fileBefore = File.OpenRead(fileName1);
                int readed = fileBefore.Read(buffer, 0, 256);
                if (readed != 256)
                {
                    Console.WriteLine(@"length != 256");
                }


                // Only the 256-byte headers are read; the gauge tables of the two files are not
                // compared, and the result keeps those of the earlier file.
                fillHeaderProcStructure(buffer, 0, headerBefore);

                TDT startDT = headerBefore.StartDT;

                fileAfter = File.OpenRead(fileName2);
                readed = fileAfter.Read(buffer, 0, 256);
                if (readed != 256)
                {
                    Console.WriteLine(@"length != 256");
                }


                fillHeaderProcStructure(buffer, 0, headerAfter);

                TDT endDT = headerAfter.StartDT;

                //смотрим, над какими склеиваем
                TDT minRespDT;

                // When the start times are equal, the first index is taken as the earlier process.
                if (encodeTDT(startDT) > encodeTDT(endDT))
                {
                    headerBefore1 = headerAfter;
                    headerAfter1 = headerBefore;
                    fs1 = fileAfter;
                    fs2 = fileBefore;
                    minRespDT = endDT;
                    // fileName1 now names the earlier file, which is copied below.
                    fileName1 = fileName2;
                }
                else
                {
                    headerBefore1 = headerBefore;
                    headerAfter1 = headerAfter;
                    fs1 = fileBefore;
                    fs2 = fileAfter;
                    minRespDT = startDT;
                }

                // addSec changes the TDT it is given by ref: this local copy of the earlier start
                // time moves by one second, so the joined file gets a name different from both
                // source files.
                addSec(ref minRespDT, 1);

                //создаем файл, куда будем копировать - дату надо взять по старшему времени, или
                //по первому, если они совпали
                String resultDataPath = createDataFileName(minRespDT);
                // Overwrites any file already at the new name and leaves both source files in
                // place; the copied header keeps the earlier start time, one second before the
                // time in the new file's name.
                File.Copy(fileName1, resultDataPath, true);

                fileConcat = File.OpenWrite(resultDataPath);
                fileConcat.Seek(0, SeekOrigin.End);

                // Skips the later file's header and gauge table and appends only its records.
                fs2.Seek(0x200, SeekOrigin.Begin);

                //дописываем данные второго процесса в конец
                byte[] tempBuf = new byte[4096];
                while ((readed = fs2.Read(tempBuf, 0, tempBuf.Length)) > 0)
                {
                    fileConcat.Write(tempBuf, 0, readed);
                }

                //записываем общее количество точек, также перезаписываем конечную дату
                DateTime tempDT = new DateTime(headerBefore1.StopDT.year + 2000, headerBefore1.StopDT.month,
                    headerBefore1.StopDT.day, headerBefore1.StopDT.hour, headerBefore1.StopDT.min,
                    headerBefore1.StopDT.sec);

                // The new stop time is the earlier process's stop time plus one step per point of
                // the later process: stop 10:00:00, period 60 seconds and 30 points give 10:30:00.
                // An invalid stop date makes the DateTime constructor above throw, and the error
                // is rethrown.
                int iSecIncrement = getSecIncrement(headerBefore1.Period);

                //добавляем к текущей дате время, записанное в предпоследнем, умноженное на количество
                //увеличений шагов времени 
                tempDT = tempDT.AddSeconds(iSecIncrement * headerAfter1.PointNum);

                // A fresh TDT is assigned before its fields are set.
                headerBefore1.StopDT = new TDT();

                headerBefore1.StopDT.year = (byte)(tempDT.Year - 2000);
                headerBefore1.StopDT.month = (byte)tempDT.Month;
                headerBefore1.StopDT.day = (byte)tempDT.Day;
                headerBefore1.StopDT.hour = (byte)tempDT.Hour;
                headerBefore1.StopDT.min = (byte)tempDT.Minute;
                headerBefore1.StopDT.sec = (byte)tempDT.Second;

                //прибавляем точки из левого процесса
                headerBefore1.PointNum = headerBefore1.PointNum + headerAfter1.PointNum;

                // The summed count goes to offset 8 and the new stop time to 0x12 (18), the places
                // fillHeaderProcStructure reads them from.
                fileConcat.Seek(0x08, SeekOrigin.Begin);
                byte[] arrayPointNum = BitConverter.GetBytes(headerBefore1.PointNum);

                fileConcat.Write(arrayPointNum, 0, 4);

                //записываем дату окончания процесса, взятую по старшей дате
                tdtToBuff(headerBefore1.StopDT, tempBuf, 0); 
                
                fileConcat.Seek(0x12, SeekOrigin.Begin);
                fileConcat.Write(tempBuf, 0, 6);

               
            }
            catch (Exception e1)
            {
                Logger.log.Error(e1.Message, e1);
                Logger.log.Error(e1.StackTrace);

                throw e1;
            }
            finally
            {
                // Each close is tried separately, so one failure does not keep the other files
                // open.
                if (fileBefore != null)
                {
                    try
                    {
                        fileBefore.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (fileAfter != null)
                {
                    try
                    {
                        fileAfter.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                if (fileConcat != null)
                {
                    try
                    {
                        fileConcat.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// возвращает количество дней в месяце заданной даты
        /// </summary>
        /// <param name="DT"></param>
        private static uint calcDayInMonth(TDT DT)
        {
            // Every year divisible by 4 gets 29 days in February; the year is the two-digit
            // offset, so year 0 counts as a leap year.
            if (DT.month != 2) return MON_TABL2[DT.month];

            return (DT.year % 4 == 0) ? (uint)29 : (uint)28;
        }

        /// <summary>
        /// Pulls the day back to the month's last day, so day 31 becomes 30 in April.
        /// </summary>
        private static void dayStrict(ref TDT workDT)
        {
            uint dayMax = calcDayInMonth(workDT);
            if (workDT.day > dayMax) workDT.day = (byte)dayMax;
        }

        /// <summary>
        /// Adds one second at a time and carries into minutes, which carry into hours, days, months
        /// and years in turn: 23:59:59 on 31 December of year 99 plus one second becomes 00:00:00
        /// on 1 January of year 0.
        /// </summary>
        private static void addSec(ref TDT workDT, UInt32 data)
        {
            while (data-- != 0)
            {
                if (++workDT.sec > 59)
                {
                    workDT.sec = 0;
                    addMinute(ref workDT, 1);
                }
            }
        }

        /// <summary>
        /// Each overflow resets the day to 1 before moving the month on.
        /// </summary>
        private static void addDay(ref TDT workDT, UInt32 data)
        {
            while (data-- != 0)
            {
                if (++workDT.day > calcDayInMonth(workDT))
                {
                    workDT.day = 1;
                    addMonth(ref workDT, 1);
                }
            }
        }


	/// <summary>
	/// Прибавляем месяц и фиксируем день
	/// </summary>
        private static void addMonth(ref TDT workDT, UInt32 data)
        {
            // Clamping after each month step turns 31 January into 28 or 29 February.
            while (data-- != 0)
            {
                if (++workDT.month > 12)
                {
                    workDT.month = 1;
                    addYear(ref workDT, 1);
                }

                // фиксируем день
                dayStrict(ref workDT);
            }
        }

        private static void addYear(ref TDT workDT, UInt32 data)
        {
            // Years stay within 0 to 99; any sum over 99 becomes 0.
            workDT.year += (byte)data;

            if (workDT.year > 99)
            {
                workDT.year = 0;
            }

            //фиксируем день
            dayStrict(ref workDT);
        }

        private static void addHour(ref TDT workDT, UInt32 data)
        {
            while (data-- != 0)
            {
                // Hour 24 rolls over to 0 of the next day.
                if (++workDT.hour > 23)
                {
                    workDT.hour = 0;
                    addDay(ref workDT, 1);
                }
            }
        }

        private static void addMinute(ref TDT workDT, UInt32 data)
        {
            while (data-- != 0)
            {
                // Minute 60 rolls over to 0 of the next hour.
                if (++workDT.min > 59)
                {
                    workDT.min = 0;
                    addHour(ref workDT, 1);
                }
            }
        }

        /// <summary>
        /// Возвращает количество прошедших секунд от одного измерения до другого
        /// для последнего обработанного процесса
        /// </summary>
        /// <returns></returns>
        public int getProcFilledPeriod()
        {
            // Needs a grid fill to have read a header first; before that m_filledGridHeader is
            // null and the call throws.
            return getSecIncrement(m_filledGridHeader.Period);
        }

        #endregion
    }
}

/*
 * Hosts the recorder-reading session and the work on saved processes. A BackgroundWorker runs
 * reading as a state machine over SerialHandlerStatus: each pass does one step through the chosen
 * ISerialHandler, passes the bytes to the DeviceDataHolder singleton and picks the next state,
 * until Close or an unknown state cancels the loop. Worker code reaches controls only through
 * Invoke, and Break only sets a flag that the loop reads and the handlers are given through
 * isBreak. updateGraphs is registered with DeviceDataHolder and forwards names of grown files to
 * open graphs. GSM control, the process list, the table, graphs, concatenation and deletion run on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using BrineVel;
using BrineVel.Properties;

namespace RennoRen
{
    /// <summary>
    /// Главное окно: считывание данных с регистратора, список процессов и их таблица,
    /// графики, склейка, удаление, GSM модем и управление прибором
    /// </summary>
    public partial class MainForm : Form
    {
        private ResourceManager m_resourceManager;
        private StatusElement m_statusElement;
        private MainStatusElement m_mainStatusElement;
        private GSMModem m_gsmModem;
        private ScreenshotForm m_screenshotForm;
        private MultiGraphForm m_multiGraphForm;
        /// <summary>
        /// Open per-sensor graphs; each removes itself through removeGraphForm when closed, and
        /// updateGraphs sends every file update to all of them.
        /// </summary>
        private List<GraphForm> m_vGraphForms = new List<GraphForm>();
        /// <summary>
        /// Labels from DeviceDataHolder; a list box position is the process index used for the
        /// table, concatenation and deletion.
        /// </summary>
        private List<string> m_vProcLabels = new List<string>();

        // Нажата кнопка "Прервать"
        private bool m_bBreak;

        // Незаконченный процесс, дописываемый постранично, и его следующая страница
        private THeaderProc m_openProcHeader;
        /// <summary>
        /// Set by readNextProc and advanced after every page request in the RdDataFlash state.
        /// </summary>
        private int m_iFlashPage;

        public MainForm()
        {
            InitializeComponent();
            Icon = Properties.Resources.zaldarex;

            // All user-visible strings looked up by key, such as status and button texts, come
            // from this resource set.
            m_resourceManager = new ResourceManager("BrineVel.MainFormLocale", Assembly.GetExecutingAssembly());
            m_statusElement = new StatusElement("", SystemColors.ControlText);
            m_mainStatusElement = new MainStatusElement("");

            GSMSettings settings = new GSMSettings();
            settings.strComNum = Settings.Default.ComNum;
            settings.strComSpeed = Settings.Default.ComSpeed;
            settings.strModemName = Settings.Default.ModemName;
            settings.strTelephoneNum = Settings.Default.TelephoneNum;
            settings.strBalanceCode = Settings.Default.BalanceCode;
            // Port settings and numbers come from application settings; the modem gets a new
            // SerialPort, and GSMSerialHandler is built on this modem.
            m_gsmModem = new GSMModem(new SerialPort(), settings);
            // The modem asks the user for a PIN through enterPinCode and is given isBreak so it
            // can read the Break flag.
            m_gsmModem.setPinCodeEnterCallback(enterPinCode);
            m_gsmModem.setConnectToZaldarexCallback(isBreak);

            // Both handlers get isBreak, so a Break press is visible to whichever channel is
            // reading.
            GSMSerialHandler.getInstance().initialize(m_gsmModem);
            GSMSerialHandler.getInstance().setBreakEventHandler(isBreak);
            USBSerialHandler.getInstance().setBreakEventHandler(isBreak);
            // DeviceDataHolder will call updateGraphs with the name of a file that got new data.
            DeviceDataHolder.getInstance().initUpdateData(updateGraphs);

            showGSMState(GSMModem.GSMState.DISCONNECTED, Properties.Resources.GSM_notRegistered);
            fillProcList();
        }

        /// <summary>
        /// Обработчик выбранного канала связи: USB или GSM
        /// </summary>
        public ISerialHandler getSerialHandler()
        {
            // Read once when Read is clicked and passed to the worker, so switching the radio
            // buttons during a read does not change the channel in use.
            if (m_rbUSB.Checked)
            {
                return USBSerialHandler.getInstance();
            }
            return GSMSerialHandler.getInstance();
        }

        public ResourceManager getResourceManager()
        {
            return m_resourceManager;
        }

        /// <summary>
        /// Показывает сообщение в строке состояния (вызывается в потоке окна)
        /// </summary>
        public void syncUpdateStatus(String strMessage, Color color)
        {
            m_statusElement.setMessage(strMessage);
            m_statusElement.setColor(color);
            m_tsStatusLabel.Text = m_statusElement.getMessage();
            m_tsStatusLabel.ForeColor = m_statusElement.getColor();
        }

        private void updateStatusFromWorker(String strKey, Color color)
        {
            // Invoke blocks the worker until the UI thread has shown the message; strKey is a
            // resource key, not text.
            Invoke(new voidMethod(() => syncUpdateStatus(m_resourceManager.GetString(strKey), color)));
        }

        private bool isBreak()
        {
            return m_bBreak;
        }

        // PIN-код SIM-карты; пустая строка - отмена
        private String enterPinCode()
        {
            return Interaction.InputBox(m_resourceManager.GetString("pin_code"), m_resourceManager.GetString("gsm_title"), "");
        }

        /// <summary>
        /// Заполняет список сохранённых процессов
        /// </summary>
        private void fillProcList()
        {
            DeviceDataHolder.getInstance().fillProcIdList(m_vProcLabels);
            m_lbProcesses.Items.Clear();
            foreach (string strLabel in m_vProcLabels)
            {
                m_lbProcesses.Items.Add(strLabel);
            }
        }

        #region Считывание данных

        /// <summary>
        /// The same button starts a read and interrupts it: while the worker is busy a click only
        /// raises the flag. Otherwise the flag is cleared, the button is relabelled Break and the
        /// worker starts with the chosen handler.
        /// </summary>
        private void m_btRead_Click(object sender, EventArgs e)
        {
            if (m_bgReadWorker.IsBusy)
            {
                m_bBreak = true;
                return;
            }
            m_bBreak = false;
            m_btRead.Text = m_resourceManager.GetString("bt_break");
            m_bgReadWorker.RunWorkerAsync(getSerialHandler());
        }

        /// <summary>
        /// Считывание всех новых данных регистратора: открытие, версия, параметры процессов,
        /// данные каждого процесса, заряд батарей, закрытие
        /// </summary>
        private void m_bgReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            ISerialHandler serialHandler = (ISerialHandler)e.Argument;
            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
            // Every session starts with Open, which resets the holder before the port is opened.
            SerialHandlerStatus retStatus = SerialHandlerStatus.Open;

            // Each pass runs one state; CancelAsync in Close or the default case ends the loop
            // after that pass.
            while (!worker.CancellationPending)
            {
                try
                {
                    // Break forces Close once; the second condition keeps the break message from
                    // being shown again while closing.
                    if (m_bBreak && retStatus != SerialHandlerStatus.Close)
                    {
                        updateStatusFromWorker("status_break", Color.Red);
                        retStatus = SerialHandlerStatus.Close;
                    }
                    switch (retStatus)
                    {
                        case SerialHandlerStatus.Open:
                            updateStatusFromWorker("status_connection", Color.LightGreen);
                            dataHolder.reset();
                            retStatus = serialHandler.open();
                            break;

                        case SerialHandlerStatus.RdVersion:
                            updateStatusFromWorker("status_read_version", Color.LightGreen);
                            retStatus = serialHandler.readVersion();
                            // The version is parsed by the holder first, then shown on the UI
                            // thread.
                            dataHolder.update(NotifyEvent.VERSION_READED, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
                            Invoke(new voidMethod(() => showDeviceVersion(dataHolder.getDeviceVersion())));
                            break;

                        case SerialHandlerStatus.RdParam:
                            updateStatusFromWorker("status_read_params", Color.LightGreen);
                            // первая часть параметров - с общими данными прибора
                            int iPart = dataHolder.getReadParamsPart();
                            // Parameters arrive in parts: part 0 uses the plain readParams, and
                            // later parts pass their number.
                            retStatus = (iPart == 0) ? serialHandler.readParams() : serialHandler.readParams(iPart);
                            dataHolder.update(NotifyEvent.PARAMS_READED, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
                            // The handler's status is replaced here: the state stays RdParam until
                            // the holder reports all parts read, then moves to the process loop.
                            retStatus = dataHolder.isParamsReaded() ? SerialHandlerStatus.RdProcLength : SerialHandlerStatus.RdParam;
                            break;

                        case SerialHandlerStatus.RdProcLength:
                            retStatus = readNextProc(serialHandler, dataHolder);
                            break;

                        case SerialHandlerStatus.RdDataFlash:
                            // дописывание незаконченного процесса страница за страницей
                            if (dataHolder.getCurrProcDataReaded() == 0)
                            {
                                dataHolder.checkStopUnfinishedProc(m_openProcHeader);
                                // Only when this process is the one in the table is the selection
                                // handler rerun on the UI thread to refill the grid.
                                if (dataHolder.isEqualFilledGridHeader(m_openProcHeader))
                                {
                                    // процесс показан в таблице - показываем его новые точки
                                    Invoke(new voidMethod(() => m_lbProcesses_SelectedIndexChanged(this, EventArgs.Empty)));
                                }
                                retStatus = SerialHandlerStatus.RdProcLength;
                                break;
                            }
                            // Requests page m_iFlashPage and advances it for the next pass, e.g.
                            // 7, then 8; the handler's status is not used, so the state stays
                            // RdDataFlash.
                            serialHandler.readPageFlash(m_iFlashPage++);
                            dataHolder.update(NotifyEvent.RD_DATA_FLASH, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
                            break;

                        case SerialHandlerStatus.RdProcPart:
                            // With 0 nothing is read and iLength is 0, which takes the DATA_READED
                            // branch and ends the process.
                            int iRest = dataHolder.getCurrProcDataReaded();
                            if (iRest > 0)
                            {
                                serialHandler.readProcPart(iRest);
                            }
                            int iLength = (iRest > 0) ? serialHandler.getReadedDataLength() : 0;
                            // A short read goes to the holder as CONTINUES_DATA_READ and keeps
                            // RdProcPart for another pass, e.g. 4096 expected and 1500 received.
                            // When at least the expected amount arrives, the part is finished and
                            // the next process follows.
                            if (iLength < iRest)
                            {
                                dataHolder.update(NotifyEvent.CONTINUES_DATA_READ, serialHandler.getReadedDataBuffer(), iLength);
                            }
                            else
                            {
                                dataHolder.update(NotifyEvent.DATA_READED, serialHandler.getReadedDataBuffer(), iLength);
                                retStatus = SerialHandlerStatus.RdProcLength;
                            }
                            break;

                        case SerialHandlerStatus.RdBatteryLevel:
                            // Reached only from readNextProc for versions that report battery
                            // level; the handler's status decides the next state.
                            retStatus = serialHandler.readBatteryLevel();
                            dataHolder.update(NotifyEvent.BATTERY_LEVEL_READED, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
                            break;

                        case SerialHandlerStatus.Close:
                            // файл прерванного процесса остаётся открытым - закрываем
                            dataHolder.finalizedCurrFile();
                            retStatus = serialHandler.close();
                            // Only sets CancellationPending; the while condition ends the loop
                            // after this pass, and the default case does the same for any other
                            // state.
                            worker.CancelAsync();
                            break;

                        default:
                            worker.CancelAsync();
                            break;
                    }
                    // Runs after every pass that did not throw, so the bar follows each step.
                    Invoke(new voidMethod(() => showProgress(dataHolder.getCurrentDataSize(), dataHolder.getTotalDataSize())));
                }
                catch (SerialDriverException exdrv)
                {
                    Logger.log.Error(exdrv.Message, exdrv);
                    Logger.log.Error(exdrv.StackTrace);
                    // A driver start-up failure shows a hint to check the connection instead of
                    // the raw message.
                    if (exdrv.isInitDriverException())
                    {
                        updateStatusFromWorker("status_check_connection", Color.Black);
                    }
                    else
                    {
                        Invoke(new voidMethod(() => syncUpdateStatus(exdrv.Message, Color.Red)));
                    }
                    // Every error goes to Close, so the next pass finalizes the current file and
                    // closes the handler.
                    retStatus = SerialHandlerStatus.Close;
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    Invoke(new voidMethod(() => syncUpdateStatus(ex.Message, Color.Red)));
                    // Any other exception also shows its raw text in red before closing.
                    retStatus = SerialHandlerStatus.Close;
                }
            }
        }

        /// <summary>
        /// Переход к следующему процессу прибора: уже сохранённый законченный пропускается,
        /// сохранённый незаконченный дописывается постранично, новый читается целиком
        /// </summary>
        private SerialHandlerStatus readNextProc(ISerialHandler serialHandler, DeviceDataHolder dataHolder)
        {
            // With no headers left, the session ends with the battery read when the version has
            // it, otherwise with Close.
            if (!dataHolder.hasNextProcHeader())
            {
                updateStatusFromWorker("status_data_readed", Color.LightGreen);
                return dataHolder.isVersionWithBattery() ? SerialHandlerStatus.RdBatteryLevel : SerialHandlerStatus.Close;
            }
            int iHeader = dataHolder.getNextProcIdx();
            // A process already saved is skipped: the same state returns and the next pass takes
            // the next header.
            if (dataHolder.isExistProcData(iHeader))
            {
                return SerialHandlerStatus.RdProcLength;
            }
            updateStatusFromWorker("status_read_data", Color.LightGreen);
            // The point count of the process is read and handed to the holder before deciding how
            // to read it.
            serialHandler.readDataLength(iHeader);
            dataHolder.update(NotifyEvent.GET_POINT_NUM, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());

            // A fresh header for each process; isOpenProc fills it, and the RdDataFlash state
            // later uses it.
            m_openProcHeader = new THeaderProc(DeviceDataHolder.MAX_ADAPTER_NUM);
            if (dataHolder.isOpenProc(iHeader, m_openProcHeader))
            {
                // A result of 0 means there are no new pages, so the process is only checked for
                // having stopped.
                m_iFlashPage = dataHolder.calculateReadDataFlashNum(m_openProcHeader);
                if (m_iFlashPage == 0)
                {
                    // новых данных нет
                    dataHolder.checkStopUnfinishedProc(m_openProcHeader);
                    return SerialHandlerStatus.RdProcLength;
                }
                return SerialHandlerStatus.RdDataFlash;
            }
            // For a new process the header reply is handed to the holder twice, first as the data
            // length and then as the first data; the handler's status sets the next state.
            SerialHandlerStatus retStatus = serialHandler.readProcHeader(iHeader);
            dataHolder.update(NotifyEvent.DATA_LENGTH_READED, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
            dataHolder.update(NotifyEvent.FIRST_DATA_READED, serialHandler.getReadedDataBuffer(), serialHandler.getReadedDataLength());
            return retStatus;
        }

        /// <summary>
        /// Runs on the UI thread once the loop has ended, whatever the cause: it restores the
        /// button label and reloads the list so new processes appear.
        /// </summary>
        private void m_bgReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_btRead.Text = m_resourceManager.GetString("bt_read");
            fillProcList();
        }

        private void showDeviceVersion(String strVersion)
        {
            m_mainStatusElement.setMainMessage(strVersion);
            m_tsVersionLabel.Text = m_mainStatusElement.getMainMessage();
        }

        private void showProgress(int iCurrent, int iTotal)
        {
            // Maximum is at least 1 and Value is clamped to it, because the progress bar rejects a
            // value above Maximum; total 0 gives maximum 1 and value 0.
            m_tsProgressBar.Maximum = Math.Max(iTotal, 1);
            m_tsProgressBar.Value = Math.Min(iCurrent, m_tsProgressBar.Maximum);
        }

        /// <summary>
        /// Передаёт имя дописанного файла открытым графикам (в потоке окна)
        /// </summary>
        private void updateGraphs(String strFileName)
        {
            // BeginInvoke does not wait, so the caller goes on at once while the graph windows are
            // updated on the UI thread.
            BeginInvoke(new voidMethod(() =>
            {
                if (m_multiGraphForm != null)
                {
                    m_multiGraphForm.updateData(strFileName);
                }
                foreach (GraphForm form in m_vGraphForms)
                {
                    form.updateData(strFileName);
                }
            }));
        }
        #endregion

        #region GSM модем

        private void m_btGSM_Click(object sender, EventArgs e)
        {
            // The button toggles: while connected it stops polling, disconnects and disables
            // Balance.
            if (m_gsmModem.isConnectedGSM())
            {
                m_gsmTimer.Stop();
                m_gsmModem.connectGSMOff();
                showGSMState(GSMModem.GSMState.DISCONNECTED, Properties.Resources.GSM_notRegistered);
                m_btGSM.Text = m_resourceManager.GetString("bt_gsm_on");
                m_btBalance.Enabled = false;
                return;
            }
            if (!m_gsmModem.connectGSM())
            {
                // On failure the modem's error text is shown and the state stays disconnected.
                MessageBox.Show(m_gsmModem.getErrorMessage(), m_resourceManager.GetString("gsm_title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            showGSMState(GSMModem.GSMState.CONNECTED, Properties.Resources.GSM_registered);
            m_btGSM.Text = m_resourceManager.GetString("bt_gsm_off");
            m_btBalance.Enabled = true;
            // Status polling starts only after a successful connection, every 5 seconds.
            m_gsmTimer.Start();
        }

        /// <summary>
        /// Регистрация в сети и, если зарегистрирован, уровень сигнала
        /// </summary>
        private void m_gsmTimer_Tick(object sender, EventArgs e)
        {
            // Skipped during a read so polling does not interleave with a transfer that may use
            // the same modem.
            if (m_bgReadWorker.IsBusy)
            {
                return;
            }
            // Codes 1 and 5 count as registered, and the signal level then picks the icon; 2 shows
            // searching and 3 denied. Any other code leaves the label as it was.
            switch (m_gsmModem.registration())
            {
                case 0:
                    showGSMState(GSMModem.GSMState.NOT_REGISTERED, Properties.Resources.GSM_notRegistered);
                    break;
                case 1:
                case 5:
                    GSMModem.GSMState level = m_gsmModem.checkGSMLevel();
                    switch (level)
                    {
                        case GSMModem.GSMState.CELL1:
                            showGSMState(level, Properties.Resources.GSM_registered1);
                            break;
                        case GSMModem.GSMState.CELL2:
                            showGSMState(level, Properties.Resources.GSM_registered2);
                            break;
                        case GSMModem.GSMState.CELL3:
                            showGSMState(level, Properties.Resources.GSM_registered3);
                            break;
                        case GSMModem.GSMState.CELL4:
                            showGSMState(level, Properties.Resources.GSM_registered4);
                            break;
                        // Any level other than CELL1..CELL4 shows the searching icon.
                        default:
                            showGSMState(level, Properties.Resources.GSM_search);
                            break;
                    }
                    break;
                case 2:
                    showGSMState(GSMModem.GSMState.SEARCHING_CELL, Properties.Resources.GSM_search);
                    break;
                case 3:
                    showGSMState(GSMModem.GSMState.DENIDED, Properties.Resources.GSM_denited);
                    break;
            }
        }

        private void showGSMState(GSMModem.GSMState state, Icon icon)
        {
            // The label shows the icon as an image and the enum name as text.
            m_tsGSMLabel.Image = icon.ToBitmap();
            m_tsGSMLabel.Text = state.ToString();
        }

        private void m_btBalance_Click(object sender, EventArgs e)
        {
            MessageBox.Show(m_gsmModem.getBalance(), m_resourceManager.GetString("gsm_title"));
        }
        #endregion

        #region Процессы

        /// <summary>
        /// Показывает в таблице первый выделенный процесс
        /// </summary>
        private void m_lbProcesses_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With multiple selection SelectedIndex is the lowest selected index, or -1 when
            // nothing is selected.
            if (m_lbProcesses.SelectedIndex < 0)
            {
                return;
            }
            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
            // The table and header filled here are what the graph buttons, getShownFileName and
            // the RdDataFlash check use later.
            dataHolder.fillDataTable(m_lbProcesses.SelectedIndex, m_grid, new string[80, 8]);
            THeaderProc header = dataHolder.getFilledGridHeader();
            // The battery text appears only for processes with radio adapters and is cleared
            // otherwise.
            m_lbBattery.Text = dataHolder.hasRadioAdapters(header) ? dataHolder.formBatteryLevelMessage(header) : "";
            // The spinner runs from 1 to the sensor count, e.g. 1..6 for six sensors; with no
            // sensors it stays at 1, and the sensor graph button refuses.
            m_nudSensor.Maximum = Math.Max(dataHolder.getFilledGridSensNum(), 1);
        }

        private void m_btGraphs_Click(object sender, EventArgs e)
        {
            if (m_lbProcesses.SelectedIndex < 0)
            {
                return;
            }
            // Only one multi-graph window exists: the previous one is disposed before a new one is
            // built for the shown file.
            if (m_multiGraphForm != null)
            {
                m_multiGraphForm.Dispose();
            }
            m_multiGraphForm = new MultiGraphForm(getShownFileName(), true, true);
            m_multiGraphForm.setGrid(m_grid);
            m_multiGraphForm.repaint(0);
            m_multiGraphForm.Show();
        }

        private void m_btSensorGraph_Click(object sender, EventArgs e)
        {
            // у процесса без датчиков графика датчика нет
            if (m_lbProcesses.SelectedIndex < 0 || DeviceDataHolder.getInstance().getFilledGridSensNum() == 0)
            {
                return;
            }
            // The spinner is 1-based and gauges 0-based; the name is read from header row 0 past
            // the two date and time columns, so sensor 3 gives gauge 2 and column 4.
            int iGauge = (int)m_nudSensor.Value - 1;
            GraphForm form = new GraphForm(getShownFileName(), iGauge,
                Convert.ToString(m_grid[0, iGauge + 2].Value), removeGraphForm);
            m_vGraphForms.Add(form);
            form.Show();
        }

        /// <summary>
        /// Полный путь файла показанного процесса: так его называет FileStream.Name, которое
        /// DeviceDataHolder передаёт в updateData
        /// </summary>
        private String getShownFileName()
        {
            return Path.GetFullPath(DeviceDataHolder.getInstance().getCurDataFileName());
        }

        private void removeGraphForm(GraphForm form)
        {
            m_vGraphForms.Remove(form);
        }

        private void m_btConcat_Click(object sender, EventArgs e)
        {
            // Exactly two processes must be selected; SelectedIndices lists them in ascending
            // order.
            if (m_lbProcesses.SelectedIndices.Count != 2)
            {
                syncUpdateStatus(m_resourceManager.GetString("select_two"), Color.Red);
                return;
            }
            try
            {
                DeviceDataHolder.getInstance().concatTwoProcesses(m_lbProcesses.SelectedIndices[0], m_lbProcesses.SelectedIndices[1]);
            }
            catch (Exception ex)
            {
                syncUpdateStatus(ex.Message, Color.Red);
            }
            // The list is reloaded even after a failed concatenation.
            fillProcList();
        }

        private void m_btDelete_Click(object sender, EventArgs e)
        {
            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
            List<int> vIndices = new List<int>();
            // Indices are copied first because removing items changes SelectedIndices during the
            // loop.
            foreach (int iIdx in m_lbProcesses.SelectedIndices)
            {
                vIndices.Add(iIdx);
            }
            // с конца, чтобы номера оставшихся не сдвигались
            vIndices.Sort();
            vIndices.Reverse();
            foreach (int iIdx in vIndices)
            {
                // The file, the holder's descriptor and the list item are removed by the same
                // index, which keeps the three aligned.
                File.Delete(dataHolder.getDataAppPath() + dataHolder.getProcFileName(iIdx));
                dataHolder.removeProcDesc(iIdx);
                m_lbProcesses.Items.RemoveAt(iIdx);
            }
        }

        private void m_btScreenshot_Click(object sender, EventArgs e)
        {
            // The control window is created once with this form as owner and shown again on later
            // clicks.
            if (m_screenshotForm == null)
            {
                m_screenshotForm = new ScreenshotForm(this);
            }
            m_screenshotForm.Show();
        }
        #endregion
    }
}

/*
 * Shows a 320×240 one-bit picture of a device screen and lets the user press the device's keys
 * from on-screen buttons. Each key click, and each activation of the form, starts a background
 * worker that steps through a small state loop: open the serial handler, run the requested
 * operation, and close after an error. A screenshot read stores the bytes in the shared
 * DeviceDataHolder and redraws the bitmap on the UI thread. The key pressed travels to the worker
 * through the m_btName field, and the Alt toggle decides which code is sent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Threading;

namespace RennoRen
{
    public partial class ScreenshotForm : Form,IObserver 
    {
        public static String[] MesConnection = { "Попытка соединения", "Version read" };
        /// <summary>
        /// Size of the bitmap and of the area a screenshot buffer is unpacked into.
        /// </summary>
        private static int WIDTH = 320;
        private static int HEIGHT = 240;

        private System.ComponentModel.IContainer components;
        private Button btM;
        private Button btUp;
        private Button btCUp;
        private Button btPower;
        private Button btLeft;
        private Button btFunction;
        private Button btRight;
        private Button btBacklight;
        private Button btCancel;
        private Button btDown;
        private Button btCDown;
        private Button btAlt;
        private PictureBox m_pictureBox;

        /// <summary>
        /// Single bitmap shown by the picture box; every redraw writes into it in place and then
        /// refreshes the control.
        /// </summary>
        private Bitmap m_image = new Bitmap(WIDTH, HEIGHT);
        private bool m_bUpdate   = false;
        /// <summary>
        /// Alt mode makes most key buttons send digit codes instead of their letter codes.
        /// </summary>
        private bool m_bAlt = false;
        private Button btLoadScreenshort;

        /// <summary>
        /// Colors for set bits (pen) and clear bits (background); changing them and redrawing
        /// recolors the last screenshot.
        /// </summary>
        private Color m_penColor = Color.FromArgb(34, 35, 31);
        private Color m_backGroundColor = Color.FromArgb(219, 232, 217);
        private Button btFontColor;
        private Button btFoneColor;
        
        private Button btClose;
        private Panel m_btPpanel;
        /// <summary>
        /// Runs m_bgScreenshotWorker_DoWork; its argument is the SerialHandlerStatus to perform
        /// once the port is open.
        /// </summary>
        private BackgroundWorker m_bgScreenshotWorker;
        private MainForm m_parent;


        #region .User Methods.

        protected override void Dispose(bool disposing)
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Key buttons sit on m_btPpanel and all share btM_Click, except Alt. The two color buttons
        /// sit on the form itself, so setButtonsEnabled never disables them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenshotForm));
            this.btM = new System.Windows.Forms.Button();
            this.btUp = new System.Windows.Forms.Button();
            this.btCUp = new System.Windows.Forms.Button();
            this.btPower = new System.Windows.Forms.Button();
            this.btLeft = new System.Windows.Forms.Button();
            this.btFunction = new System.Windows.Forms.Button();
            this.btRight = new System.Windows.Forms.Button();
            this.btBacklight = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.btCDown = new System.Windows.Forms.Button();
            this.btAlt = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.btLoadScreenshort = new System.Windows.Forms.Button();
            this.btFontColor = new System.Windows.Forms.Button();
            this.btFoneColor = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.m_btPpanel = new System.Windows.Forms.Panel();
            this.m_bgScreenshotWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.m_btPpanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btM
            // 
            this.btM.Location = new System.Drawing.Point(340, 4);
            this.btM.Name = "btM";
            this.btM.Size = new System.Drawing.Size(50, 50);
            this.btM.TabIndex = 0;
            this.btM.Text = "M";
            this.btM.UseVisualStyleBackColor = true;
            this.btM.Click += new System.EventHandler(this.btM_Click);
            // 
            // btUp
            // 
            this.btUp.Location = new System.Drawing.Point(396, 4);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(50, 50);
            this.btUp.TabIndex = 1;
            this.btUp.Text = "U";
            this.btUp.UseVisualStyleBackColor = true;
            this.btUp.Click += new System.EventHandler(this.btM_Click);
            // 
            // btCUp
            // 
            this.btCUp.Location = new System.Drawing.Point(452, 4);
            this.btCUp.Name = "btCUp";
            this.btCUp.Size = new System.Drawing.Size(50, 50);
            this.btCUp.TabIndex = 2;
            this.btCUp.Text = "CU";
            this.btCUp.UseVisualStyleBackColor = true;
            this.btCUp.Click += new System.EventHandler(this.btM_Click);
            // 
            // btPower
            // 
            this.btPower.Location = new System.Drawing.Point(508, 4);
            this.btPower.Name = "btPower";
            this.btPower.Size = new System.Drawing.Size(50, 50);
            this.btPower.TabIndex = 3;
            this.btPower.Text = "P";
            this.btPower.UseVisualStyleBackColor = true;
            this.btPower.Click += new System.EventHandler(this.btM_Click);
            // 
            // btLeft
            // 
            this.btLeft.Location = new System.Drawing.Point(340, 94);
            this.btLeft.Name = "btLeft";
            this.btLeft.Size = new System.Drawing.Size(50, 50);
            this.btLeft.TabIndex = 4;
            this.btLeft.Text = "L";
            this.btLeft.UseVisualStyleBackColor = true;
            this.btLeft.Click += new System.EventHandler(this.btM_Click);
            // 
            // btFunction
            // 
            this.btFunction.Location = new System.Drawing.Point(396, 94);
            this.btFunction.Name = "btFunction";
            this.btFunction.Size = new System.Drawing.Size(50, 50);
            this.btFunction.TabIndex = 5;
            this.btFunction.Text = "F";
            this.btFunction.UseVisualStyleBackColor = true;
            this.btFunction.Click += new System.EventHandler(this.btM_Click);
            // 
            // btRight
            // 
            this.btRight.Location = new System.Drawing.Point(452, 94);
            this.btRight.Name = "btRight";
            this.btRight.Size = new System.Drawing.Size(50, 50);
            this.btRight.TabIndex = 6;
            this.btRight.Text = "R";
            this.btRight.UseVisualStyleBackColor = true;
            this.btRight.Click += new System.EventHandler(this.btM_Click);
            // 
            // btBacklight
            // 
            this.btBacklight.Location = new System.Drawing.Point(508, 94);
            this.btBacklight.Name = "btBacklight";
            this.btBacklight.Size = new System.Drawing.Size(50, 50);
            this.btBacklight.TabIndex = 7;
            this.btBacklight.Text = "B";
            this.btBacklight.UseVisualStyleBackColor = true;
            this.btBacklight.Click += new System.EventHandler(this.btM_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(340, 194);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(50, 50);
            this.btCancel.TabIndex = 8;
            this.btCancel.Text = "C";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btM_Click);
            // 
            // btDown
            // 
            this.btDown.Location = new System.Drawing.Point(396, 194);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(50, 50);
            this.btDown.TabIndex = 9;
            this.btDown.Text = "D";
            this.btDown.UseVisualStyleBackColor = true;
            this.btDown.Click += new System.EventHandler(this.btM_Click);
            // 
            // btCDown
            // 
            this.btCDown.Location = new System.Drawing.Point(452, 194);
            this.btCDown.Name = "btCDown";
            this.btCDown.Size = new System.Drawing.Size(50, 50);
            this.btCDown.TabIndex = 10;
            this.btCDown.Text = "CD";
            this.btCDown.UseVisualStyleBackColor = true;
            this.btCDown.Click += new System.EventHandler(this.btM_Click);
            // 
            // btAlt
            // 
            this.btAlt.Location = new System.Drawing.Point(508, 194);
            this.btAlt.Name = "btAlt";
            this.btAlt.Size = new System.Drawing.Size(50, 50);
            this.btAlt.TabIndex = 11;
            this.btAlt.Text = "Alt";
            this.btAlt.UseVisualStyleBackColor = true;
            this.btAlt.Click += new System.EventHandler(this.btAlt_Click);
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.Location = new System.Drawing.Point(8, 4);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(320, 240);
            this.m_pictureBox.TabIndex = 12;
            this.m_pictureBox.TabStop = false;
            // 
            // btLoadScreenshort
            // 
            this.btLoadScreenshort.Location = new System.Drawing.Point(8, 250);
            this.btLoadScreenshort.Name = "btLoadScreenshort";
            this.btLoadScreenshort.Size = new System.Drawing.Size(319, 24);
            this.btLoadScreenshort.TabIndex = 13;
            this.btLoadScreenshort.Text = "Скачать картинку из прибора";
            this.btLoadScreenshort.UseVisualStyleBackColor = true;
            this.btLoadScreenshort.Click += new System.EventHandler(this.btLoadScreenshort_Click);
            // 
            // btFontColor
            // 
            this.btFontColor.Location = new System.Drawing.Point(12, 288);
            this.btFontColor.Name = "btFontColor";
            this.btFontColor.Size = new System.Drawing.Size(155, 30);
            this.btFontColor.TabIndex = 14;
            this.btFontColor.Text = "Цвет чернил";
            this.btFontColor.UseVisualStyleBackColor = true;
            this.btFontColor.Click += new System.EventHandler(this.btFontColor_Click);
            // 
            // btFoneColor
            // 
            this.btFoneColor.Location = new System.Drawing.Point(176, 288);
            this.btFoneColor.Name = "btFoneColor";
            this.btFoneColor.Size = new System.Drawing.Size(155, 30);
            this.btFoneColor.TabIndex = 15;
            this.btFoneColor.Text = "Цвет фона";
            this.btFoneColor.UseVisualStyleBackColor = true;
            this.btFoneColor.Click += new System.EventHandler(this.btFoneColor_Click);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(415, 280);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(65, 30);
            this.btClose.TabIndex = 16;
            this.btClose.Text = "Закрыть";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // m_btPpanel
            // 
            this.m_btPpanel.Controls.Add(this.m_pictureBox);
            this.m_btPpanel.Controls.Add(this.btClose);
            this.m_btPpanel.Controls.Add(this.btAlt);
            this.m_btPpanel.Controls.Add(this.btCDown);
            this.m_btPpanel.Controls.Add(this.btLoadScreenshort);
            this.m_btPpanel.Controls.Add(this.btDown);
            this.m_btPpanel.Controls.Add(this.btCancel);
            this.m_btPpanel.Controls.Add(this.btBacklight);
            this.m_btPpanel.Controls.Add(this.btRight);
            this.m_btPpanel.Controls.Add(this.btFunction);
            this.m_btPpanel.Controls.Add(this.btLeft);
            this.m_btPpanel.Controls.Add(this.btPower);
            this.m_btPpanel.Controls.Add(this.btCUp);
            this.m_btPpanel.Controls.Add(this.btUp);
            this.m_btPpanel.Controls.Add(this.btM);
            this.m_btPpanel.Location = new System.Drawing.Point(4, 8);
            this.m_btPpanel.Name = "m_btPpanel";
            this.m_btPpanel.Size = new System.Drawing.Size(570, 310);
            this.m_btPpanel.TabIndex = 17;
            // 
            // m_bgScreenshotWorker
            // 
            this.m_bgScreenshotWorker.WorkerSupportsCancellation = true;
            this.m_bgScreenshotWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.m_bgScreenshotWorker_DoWork);
            // 
            // ScreenshotForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(575, 323);
            this.Controls.Add(this.btFoneColor);
            this.Controls.Add(this.btFontColor);
            this.Controls.Add(this.m_btPpanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScreenshotForm";
            this.Text = "Управление прибором";
            this.Load += new System.EventHandler(this.ScreenshotForm_Load);
            this.Activated += new System.EventHandler(this.ScreenshotForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScreenshotForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.m_btPpanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Before any data arrives, the picture shows a one-pixel pen-colored frame on a
        /// background-colored field.
        /// </summary>
        public ScreenshotForm(MainForm parent)
        {
            InitializeComponent();
            m_parent = parent;

            // A pixel lies on the frame when it is in the first or last column (i = 0 or 319) or
            // the first or last row (j = 0 or 239).
            for (int i = 0; i < WIDTH; i++)
            {
                for (int j = 0; j < HEIGHT; j++)
                {
                    if (i == 0 || j == 0 || i == WIDTH - 1 || j == HEIGHT - 1)
                    {
                        m_image.SetPixel(i, j, m_penColor);
                    }
                    else
                    {
                        m_image.SetPixel(i, j, m_backGroundColor);
                    }

                }
            }
            m_pictureBox.Image = m_image;
        }

        
        //Чтение картинки, запука процесса в отдельной нити
        private void readScreenshotFire()
        {
            // Starts the worker in read mode; the worker opens the handler first and then reads.
            m_bgScreenshotWorker.RunWorkerAsync(SerialHandlerStatus.RdScreenshot);
        }

        private void btLoadScreenshort_Click(object sender, EventArgs e)
        {
            readScreenshotFire();
        }

        #region IObserver Members

        /// <summary>
        /// SCREENSHOT_READED redraws from the shared buffer. SEND_KEY starts a new read so the
        /// picture follows the key press.
        /// </summary>
        public void update(IObservable o, NotifyEvent oevent)
        {
            switch (oevent)
            {
                case NotifyEvent.SCREENSHOT_READED: updateScreenShort(DeviceDataHolder.getInstance().getScreenshotBuf());
                    break;
                case NotifyEvent.SEND_KEY :
                    readScreenshotFire();
                    break;
            }
        }

        /// <summary>
        /// Unpacks the buffer one bit per pixel, left to right, row by row, most significant bit
        /// first. Each byte gives 8 pixels, so 40 bytes fill one 320-pixel row, and a whole screen
        /// is 40 × 240 = 9600 bytes.
        /// </summary>
        private void updateScreenShort(byte[] buffer)
        {
            int wcounter = 0;
            int hcounter = 0;
            byte currbyte = 0;
            int length = buffer.Length;
            for (int i = 0; i < length; i++)
            {
                currbyte = buffer[i];
                for(int k = 0; k < 8; k++)
                {
                    // Testing 0x80 and then shifting left reads the bits from highest to lowest,
                    // e.g. 0xA0 gives pen, background, pen, then five background pixels.
                    if ((currbyte & 0x80)!= 0)
                    {
                        m_image.SetPixel(wcounter, hcounter, m_penColor);
                    }
                    else
                    {
                        m_image.SetPixel(wcounter, hcounter, m_backGroundColor);
                    }
                    currbyte <<= 1;
                    wcounter++;
                }
                // The column advances only in steps of 8, so after the 40th byte it reaches 320
                // and the next row starts. The threshold of 316 wraps at the same point as 320
                // would.
                if (wcounter >= WIDTH - 4)
                {
                    wcounter = 0;
                    hcounter++;
                }
            }
         
            // The picture box holds m_image itself, so a refresh is enough to show the new pixels.
            m_pictureBox.Refresh();
        }
        #endregion
      
        #region Управление
        /// <summary>
        /// Обработчик таймера обновялющего картинку
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_bUpdate)
            {
                setButtonsEnabled(true);
                m_bUpdate = false;
                
                m_pictureBox.Refresh();

            }
        }
        #endregion

        /// <summary>
        /// Closing only hides the form and cancels the close, so the same instance and its worker
        /// can be shown again.
        /// </summary>
        private void ScreenshotForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            e.Cancel = true;
        }
        
        /// <summary>
        /// A flat style marks Alt as active; the flag affects only the next key clicks.
        /// </summary>
        private void btAlt_Click(object sender, EventArgs e)
        {
            m_bAlt = !m_bAlt;
            btAlt.FlatStyle =(m_bAlt ? FlatStyle.Flat :FlatStyle.Standard );
        
        }
        
        /// <summary>
        /// Works out the key code from the button's caption, disables the panel buttons and sends
        /// the code through the worker.
        /// </summary>
        private void btM_Click(object sender, EventArgs e)
        {
            m_btName = '0';
            setButtonsEnabled(false);
            switch (((Button)sender).Text)
            {
                // E.g. "U" sends 'U' with Alt off and '2' with Alt on. "CU" and "CD" send '9' and
                // ':' in both modes.
                case "M": m_btName = m_bAlt ? '1' : 'M'; break;
                case "U": m_btName = !m_bAlt ? 'U' : '2'; break;
                case "CU": m_btName = !m_bAlt ? '9' : '9'; break;
                case "P": m_btName = !m_bAlt ? 'P' : '3'; break;
                case "L": m_btName = !m_bAlt ? 'L' : '4'; break;
                case "F": m_btName = !m_bAlt ? 'F' : '5'; break;
                case "R": m_btName = !m_bAlt ? 'R' : '6'; break;
                case "B": m_btName = !m_bAlt ? 'B' : '0'; break;
                case "C": m_btName = !m_bAlt ? 'C' : '7'; break;
                case "D": m_btName = !m_bAlt ? 'D' : '8'; break;
                case "CD": m_btName = !m_bAlt ? ':' : ':'; break;

            }
            m_bgScreenshotWorker.RunWorkerAsync(SerialHandlerStatus.SendKey);
        }

        /// <summary>
        /// Only buttons inside m_btPpanel are switched, which includes Close but not the color
        /// buttons.
        /// </summary>
        private void setButtonsEnabled(bool bEnabled)
        {
            foreach (Control ctrl in m_btPpanel.Controls)
            {
                if (ctrl is Button)
                {
                    ctrl.Enabled = bEnabled;
                }
            }
        }

        #endregion

        #region ******************** Serial Driver *************************

        /// <summary>
        /// Written by btM_Click on the UI thread before the worker starts, and read by the worker
        /// in the SendKey state.
        /// </summary>
        char m_btName;
        delegate void voidMethod();

        /// <summary>
        /// Runs on the worker thread, so every control and status update goes through Invoke. The
        /// loop moves retStatus from state to state until cancellation is requested.
        /// </summary>
        private void m_bgScreenshotWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Invoke(new voidMethod(() => setButtonsEnabled(false)));

            BackgroundWorker worker = (BackgroundWorker)sender;
            SerialHandlerStatus argFun = (SerialHandlerStatus)e.Argument;
            ISerialHandler m_serialHandler = m_parent.getSerialHandler();


            SerialHandlerStatus retStatus = SerialHandlerStatus.Open;
            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
            ResourceManager rm = m_parent.getResourceManager();

            // The 50 ms pause runs before every state step, including the first Open.
            while (!worker.CancellationPending)
            {

                Thread.Sleep(50);

                try
                {

                    switch (retStatus)
                    {
                        // Open reports the connection, opens the handler and then switches to the
                        // operation passed in e.Argument. The 300 ms pause gives the link time to
                        // settle.
                        case SerialHandlerStatus.Open:
                            Invoke(new voidMethod(()=> m_parent.syncUpdateStatus(rm.GetString("status_connection"), Color.LightGreen)));
                            m_serialHandler.open();
                            retStatus = argFun;
                            Thread.Sleep(300);
                            break;

                        // Close requests cancellation, so the loop exits at its next check.
                        case SerialHandlerStatus.Close:
                            retStatus = m_serialHandler.close();
                            worker.CancelAsync();
                            break;

                        // The read result is stored in DeviceDataHolder before the redraw, because
                        // updateScreenShort reads it back from there.
                        case SerialHandlerStatus.RdScreenshot:
                            Invoke(new voidMethod(() => m_parent.syncUpdateStatus(rm.GetString("status_read_screenshot"), Color.LightGreen)));
                            retStatus = m_serialHandler.readScreenshot();
                            dataHolder.update(NotifyEvent.SCREENSHOT_READED, m_serialHandler.getReadedDataBuffer(), m_serialHandler.getReadedDataLength());

                            Invoke(new voidMethod(() => updateScreenShort( dataHolder.getScreenshotBuf())));
                            Invoke(new voidMethod(() => m_parent.syncUpdateStatus(rm.GetString("status_screenshot_readed"), Color.LightGreen)));
                            break;
                        // The next state comes from the status that sendKey returns.
                        case SerialHandlerStatus.SendKey:
                            retStatus = m_serialHandler.sendKey(m_btName);
                            break;


                        // Any other status stops the loop.
                        default:
                            driverDefault();
                            break;
                    }
                }
                catch (SerialDriverException exdrv)
                {
                    Logger.log.Error(exdrv.Message, exdrv);
                    Logger.log.Error(exdrv.StackTrace);
                    // An init-driver failure shows a "check connection" status in black; other
                    // driver errors show their message in red. Both go on to Close.
                    if (exdrv.isInitDriverException())
                    {
                        Thread.Sleep(500);
                        Invoke(new voidMethod(() => m_parent.syncUpdateStatus(rm.GetString("status_check_connection"),Color.Black)));
                        retStatus = SerialHandlerStatus.Close;
                    }
                    else
                    {
                        Invoke(new voidMethod(() => m_parent.syncUpdateStatus(exdrv.Message, Color.Red)));
                        retStatus = SerialHandlerStatus.Close;
                    }
                }
                catch (Exception ex)
                {
                    // Unexpected errors are logged and shown in a message box, and the handler is
                    // then closed.
                    Logger.log.Error(ex.Message, ex);
                    Logger.log.Error(ex.StackTrace);
                    MessageBox.Show("Произошла непредвиденная ошибка: " + ex.Message, "Ошибка программы!", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    retStatus = SerialHandlerStatus.Close;
                }
            }
            // The panel buttons are re-enabled only after the loop ends.
            e.Cancel = true;
            Invoke(new voidMethod(() => setButtonsEnabled(true)));
        }
        #endregion

        private void ScreenshotForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Цвет чернил: перерисовывает последнюю картинку выбранным цветом
        /// </summary>
        private void btFontColor_Click(object sender, EventArgs e)
        {
            // The recolor uses the last buffer held by DeviceDataHolder, not the bitmap's current
            // pixels.
            m_penColor = chooseColor(m_penColor);
            updateScreenShort(DeviceDataHolder.getInstance().getScreenshotBuf());
        }

        /// <summary>
        /// Цвет фона: перерисовывает последнюю картинку выбранным цветом
        /// </summary>
        private void btFoneColor_Click(object sender, EventArgs e)
        {
            m_backGroundColor = chooseColor(m_backGroundColor);
            updateScreenShort(DeviceDataHolder.getInstance().getScreenshotBuf());
        }

        /// <summary>
        /// Returns the old color when the dialog is cancelled, so a cancelled dialog leaves the
        /// picture unchanged.
        /// </summary>
        private Color chooseColor(Color color)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = color;
                return (dialog.ShowDialog() == DialogResult.OK) ? dialog.Color : color;
            }
        }

        /// <summary>
        /// Неожиданное состояние обработчика: проход завершается
        /// </summary>
        private void driverDefault()
        {
            // Sets CancellationPending, which the DoWork loop checks before its next step.
            m_bgScreenshotWorker.CancelAsync();
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Visible = false;
        }

        /// <summary>
        /// Each activation starts a fresh screenshot read unless the worker is already running.
        /// </summary>
        private void ScreenshotForm_Activated(object sender, EventArgs e)
        {
            if (!m_bgScreenshotWorker.IsBusy)
            {
                m_bgScreenshotWorker.RunWorkerAsync(SerialHandlerStatus.RdScreenshot);
            }
        }
    }
}

/*
 * Shows a settings dialog for the curves on one of 40 chart pages and keeps each page's curve
 * settings: shown or hidden, common or separate axis, colour, point shape, point size and display
 * name. The parent chart form reads these settings through the public getters. fillData builds the
 * settings for every page from the device data holder's sensor table, giving each sensor a
 * generated default colour. repaint rebuilds the row controls for one page and can overlay values
 * loaded from that page's GrSetN.xml. Row handlers write edits into the current page's collection
 * by the row number kept in each control's Tag, and the close button saves the page and asks the
 * parent to redraw it.
 */
namespace BrineVel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using SourceGrid;
    using ZedGraph;
    using Label = System.Windows.Forms.Label;

    /// <summary>
    /// Форма настройки свойств графиков.
    /// </summary>
    public class MultiGraphPropsForm : Form
    {
        private Panel m_botPanel;
        private Button m_btCloseAndRepaint;
        private TextBox m_tbTitle;
        private Panel m_panel;
        private Label m_lbColor;
        private Label m_lbAxis;
        private Label m_lbSensor;
        private ColorDialog m_colorDialog;
        private IContainer components = null;

        /// <summary>
        /// Список свойств графиков по страницам
        /// </summary>
        private List<CollectionOfProps> m_vCollectionOfProps = new List<CollectionOfProps>(NUM_OF_COLLECTION);

        /// <summary>Список выделения графика</summary>
        private List<CheckBox> m_vCheckBoxes = new List<CheckBox>();

        /// <summary>Список текстовых полей</summary>
        private List<TextBox> m_vTextBoxes = new List<TextBox>();

        /// <summary>Список кнопок оси</summary>
        private List<RadioButton> m_vRadioButtons = new List<RadioButton>();

        /// <summary>Список кнопок оси</summary>
        private List<RadioButton> m_vRadioButtons1 = new List<RadioButton>();

        /// <summary>Список Панелей цвета</summary>
        private List<Panel> m_vPanels = new List<Panel>();

        
        /// <summary>
        /// Количество коллекций свойств ~ количество страниц
        /// </summary>
        private const int NUM_OF_COLLECTION = 40;

        private Label m_lbName;
        private Label m_lbDots;

        /// <summary>
        /// One small preview chart per row, in row order; saveToXml takes each row's point shape
        /// from the first curve of these previews rather than from the collection.
        /// </summary>
        private List<ZedGraphControl> m_vZedGraphs = new List<ZedGraphControl>();

        /// <summary>
        /// Rows are placed at Y_OFFSET + Y_STEP * row, so row 0 sits at y=30 just under the header
        /// labels and row 3 at y=120.
        /// </summary>
        private const int Y_OFFSET = 30;
        private const int Y_STEP = 30;

        /// <summary>
        /// Config folder under the startup folder, ending in a backslash so that file names such as
        /// GrSet1.xml can be appended directly.
        /// </summary>
        private string m_strConfigAppPath = @Application.StartupPath + @"\Config\";
        /// <summary>
        /// Point-shape dialog; a new one is created for each preview click and disposed once it
        /// closes.
        /// </summary>
        private DotForm m_dotForms;
        private Label m_lbSize;
        private List<NumericUpDown> m_vDotSize = new List<NumericUpDown>();
        /// <summary>
        /// Page whose collection the row handlers and the close button edit; repaint and
        /// setCurIndex set it.
        /// </summary>
        private int m_iCurIdx;
        /// <summary>
        /// Parent form; the close button asks it to redraw the current page after saving.
        /// </summary>
        private MultiGraphForm m_parent;

        public MultiGraphPropsForm(MultiGraphForm parent)
        {
            this.m_parent = parent;
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Header labels sit at y=10 with x positions roughly above the row controls that repaint
        /// places at x=10, 90, 240, 330, 360 and 410.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiGraphPropsForm));
            this.m_botPanel = new System.Windows.Forms.Panel();
            this.m_btCloseAndRepaint = new System.Windows.Forms.Button();
            this.m_tbTitle = new System.Windows.Forms.TextBox();
            this.m_panel = new System.Windows.Forms.Panel();
            this.m_lbDots = new System.Windows.Forms.Label();
            this.m_lbName = new System.Windows.Forms.Label();
            this.m_lbColor = new System.Windows.Forms.Label();
            this.m_lbAxis = new System.Windows.Forms.Label();
            this.m_lbSensor = new System.Windows.Forms.Label();
            this.m_colorDialog = new System.Windows.Forms.ColorDialog();
            this.m_lbSize = new System.Windows.Forms.Label();
            this.m_botPanel.SuspendLayout();
            this.m_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_botPanel
            // 
            this.m_botPanel.Controls.Add(this.m_btCloseAndRepaint);
            this.m_botPanel.Controls.Add(this.m_tbTitle);
            this.m_botPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_botPanel.Location = new System.Drawing.Point(0, 0);
            this.m_botPanel.Name = "m_botPanel";
            this.m_botPanel.Size = new System.Drawing.Size(609, 43);
            this.m_botPanel.TabIndex = 0;
            // 
            // m_btCloseAndRepaint
            // 
            this.m_btCloseAndRepaint.Location = new System.Drawing.Point(305, 7);
            this.m_btCloseAndRepaint.Name = "m_btCloseAndRepaint";
            this.m_btCloseAndRepaint.Size = new System.Drawing.Size(301, 28);
            this.m_btCloseAndRepaint.TabIndex = 1;
            this.m_btCloseAndRepaint.Text = "Закрыть и перестроить";
            this.m_btCloseAndRepaint.UseVisualStyleBackColor = true;
            this.m_btCloseAndRepaint.Click += new System.EventHandler(this.m_btCloseAndRepaint_Click);
            // 
            // m_tbTitle
            // 
            this.m_tbTitle.BackColor = System.Drawing.SystemColors.Control;
            this.m_tbTitle.Location = new System.Drawing.Point(13, 12);
            this.m_tbTitle.Name = "m_tbTitle";
            this.m_tbTitle.Size = new System.Drawing.Size(288, 20);
            this.m_tbTitle.TabIndex = 0;
            // 
            // m_panel
            // 
            this.m_panel.AutoScroll = true;
            this.m_panel.Controls.Add(this.m_lbSize);
            this.m_panel.Controls.Add(this.m_lbDots);
            this.m_panel.Controls.Add(this.m_lbName);
            this.m_panel.Controls.Add(this.m_lbColor);
            this.m_panel.Controls.Add(this.m_lbAxis);
            this.m_panel.Controls.Add(this.m_lbSensor);
            this.m_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel.Location = new System.Drawing.Point(0, 43);
            this.m_panel.Name = "m_panel";
            this.m_panel.Size = new System.Drawing.Size(609, 437);
            this.m_panel.TabIndex = 1;
            // 
            // m_lbDots
            // 
            this.m_lbDots.AutoSize = true;
            this.m_lbDots.Location = new System.Drawing.Point(322, 10);
            this.m_lbDots.Name = "m_lbDots";
            this.m_lbDots.Size = new System.Drawing.Size(37, 13);
            this.m_lbDots.TabIndex = 4;
            this.m_lbDots.Text = "Точки";
            // 
            // m_lbName
            // 
            this.m_lbName.AutoSize = true;
            this.m_lbName.Location = new System.Drawing.Point(426, 10);
            this.m_lbName.Name = "m_lbName";
            this.m_lbName.Size = new System.Drawing.Size(57, 13);
            this.m_lbName.TabIndex = 3;
            this.m_lbName.Text = "Название";
            // 
            // m_lbColor
            // 
            this.m_lbColor.AutoSize = true;
            this.m_lbColor.Location = new System.Drawing.Point(241, 10);
            this.m_lbColor.Name = "m_lbColor";
            this.m_lbColor.Size = new System.Drawing.Size(78, 13);
            this.m_lbColor.TabIndex = 2;
            this.m_lbColor.Text = "Цвет графика";
            // 
            // m_lbAxis
            // 
            this.m_lbAxis.AutoSize = true;
            this.m_lbAxis.Location = new System.Drawing.Point(109, 10);
            this.m_lbAxis.Name = "m_lbAxis";
            this.m_lbAxis.Size = new System.Drawing.Size(73, 13);
            this.m_lbAxis.TabIndex = 1;
            this.m_lbAxis.Text = "Ось графика";
            // 
            // m_lbSensor
            // 
            this.m_lbSensor.AutoSize = true;
            this.m_lbSensor.Location = new System.Drawing.Point(10, 10);
            this.m_lbSensor.Name = "m_lbSensor";
            this.m_lbSensor.Size = new System.Drawing.Size(44, 13);
            this.m_lbSensor.TabIndex = 0;
            this.m_lbSensor.Text = "Датчик";
            // 
            // m_lbSize
            // 
            this.m_lbSize.AutoSize = true;
            this.m_lbSize.Location = new System.Drawing.Point(356, 10);
            this.m_lbSize.Name = "m_lbSize";
            this.m_lbSize.Size = new System.Drawing.Size(68, 13);
            this.m_lbSize.TabIndex = 5;
            this.m_lbSize.Text = "Размер тчк.";
            // 
            // MultiGraphPropsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(609, 480);
            this.Controls.Add(this.m_panel);
            this.Controls.Add(this.m_botPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MultiGraphPropsForm";
            this.Text = "MultiGraphPropsForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiGraphPropsForm_FormClosing);
            this.m_botPanel.ResumeLayout(false);
            this.m_botPanel.PerformLayout();
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Количество графиков первой страницы - остальные такие же
        /// </summary>
        /// <returns></returns>
        public int getGraphCount()
        {
            // Only page 0 is read; fillData builds every page from the same sensor table, so all
            // pages get the same row count. Before fillData has run the list is empty and indexing
            // it throws.
            return this.m_vCollectionOfProps[0].getPropsCount();
        }

        /// <summary>
        /// Количество не скрытых графиков
        /// </summary>
        /// <param name="iIdx">Номер страницы</param>
        /// <returns></returns>
        public int getEnabledGraphCount(int iIdx)
        {
            // Counts the rows of page iIdx whose shown flag is set in the collection, which the
            // check box handler updates on each click.
            return this.m_vCollectionOfProps[iIdx].getEnabledPropsCount();
        }

        /// <summary>Возвращает цвет графика</summary>
        /// <param name=" iIdx">Номер графика</param>
        public Color getColor(int iCoolectionIdx, int iIdx)
        {
            return this.m_vCollectionOfProps[iCoolectionIdx].getColor(iIdx);
        }

        /// <summary>Возвращает тип точки графика</summary>
        /// <param name=" iIdx">Номер графика</param>
        public SymbolType getSymbolType(int iCoolectionIdx, int iIdx)
        {
            return this.m_vCollectionOfProps[iCoolectionIdx].getSymbolType(iIdx);
        }

        /// <summary>Возвращает размер точки графика</summary>
        /// <param name=" iIdx">Номер графика</param>
        public int getDotSize(int iCoolectionIdx, int iIdx)
        {
            return this.m_vCollectionOfProps[iCoolectionIdx].getDotSize(iIdx);
        }

        /// <summary>Показывается ли график</summary>
        /// <param name=" iIdx">Номер графика</param>
        public bool isGraphEnabled(int iCoolectionIdx, int iIdx)
        {
            // The shown flag comes from the collection, not the check box, so it is valid for
            // pages whose controls are not on screen.
            return this.m_vCollectionOfProps[iCoolectionIdx].isCheckBoxChecked(iIdx);
        }

        /// <summary>Индивидуальная ось</summary>
        /// <param name=" iIdx">Номер графика</param>
        public bool isSeparateAxis(int iCoolectionIdx, int iIdx)
        {
            // Returns the inverse of the common-axis flag, so it is true when the row's
            // "Отдельная" button was chosen.
            return !this.m_vCollectionOfProps[iCoolectionIdx].isAxisOneSelected(iIdx);
        }

        /// <summary>
        /// Начальное заполнение данных.
        /// Генерятся цвета графиков
        /// </summary>
        /// <param name="grid">Грид</param>
        public void fillData(Grid grid)
        {
            int iColorCount;
            // Clearing first makes a repeated call rebuild all pages instead of appending another
            // 40.
            this.m_vCollectionOfProps.Clear();
            string strName;
            CollectionOfProps collOfProp;

            // One colour per grid column minus two; the generator spreads its palette over that
            // count.
            iColorCount = grid.ColumnsCount - 2;
            // The holder supplies the resource strings for row names, the header with adapter
            // numbers and disable masks, the gauge byte table and the sensor count.
            RennoRen.DeviceDataHolder holder = RennoRen.DeviceDataHolder.getInstance();
            System.Resources.ResourceManager manager = holder.getResourceMAnager();
            RennoRen.THeaderProc filledGridHeader = holder.getFilledGridHeader();
            byte[] filledGridRdGauge = holder.getFilledGridRdGauge();
            // Every page gets the same rows; the generator is reset per page, so page 2 starts
            // with the same default colours as page 1.
            for (int iCurGridIdx = 0; iCurGridIdx < NUM_OF_COLLECTION; iCurGridIdx++)
            {
                collOfProp = new CollectionOfProps();
                ColorGenerator.reset(iColorCount);

                // The search walks 32 channels of 8 positions each. iAdp starts at -1 so that the
                // first step lands on channel 0, position 0.
                bool bExitFlag = false;
                int iCurChnNum = 0;
                int iAdp = -1;
                // i counts rows added; the loop ends after getFilledGridSensNum rows or when all
                // 256 positions are used up.
                for (int i = 0; i < holder.getFilledGridSensNum() && !bExitFlag; i++)
                {
                    bool bSkip;
                    // Advances to the next position, skipping one whose gauge byte fails
                    // isGaugeValid or whose bit is set in the channel's disable mask. For example,
                    // channel 2, position 5 reads gauge byte 2*8+5=21 and tests mask bit 1<<5=32.
                    do
                    {
                        iAdp++;
                        if (iAdp >= 8)
                        {
                            iAdp = 0;
                            iCurChnNum++;
                            // Past the last channel there is no position left, so the exit flag
                            // ends both loops without adding a row.
                            if (iCurChnNum >= 32)
                            {
                                bExitFlag = true;
                                break;
                            }
                        }
                        bSkip = !holder.isGaugeValid(filledGridRdGauge[iCurChnNum * 8 + iAdp]) ||
                                (filledGridHeader.AdGaugeDis[iCurChnNum] & (1 << iAdp)) > 0;
                    }
                    while (bSkip);
                    // Exits the outer loop too; the do-loop's break only left the inner search.
                    if (bExitFlag)
                    {
                        break;
                    }
                    
                    // The low 7 bits of the channel's AdNum give the adapter number, which is
                    // shown as two hex digits. For example, 0x8A & 0x7F = 0x0A gives "0A".
                    int iAdpNum = filledGridHeader.AdNum[iCurChnNum] & 0x7F;
                    // Positions count from 0 but are shown from 1, so position 0 is channel 1.
                    int iChnNum = iAdp + 1;
                    strName = manager.GetString("grid_adapter") + iAdpNum.ToString("X2") + ", " + manager.GetString("grid_chan") + iChnNum.ToString();
                    // The same text is the fixed label, the editable name and the recorded initial
                    // name. Each row starts shown and on the common axis.
                    collOfProp.addProperty(strName, strName, ColorGenerator.generate(), true, true);

                }
                this.m_vCollectionOfProps.Add(collOfProp);
            }
        }

        /// <summary>
        /// Перерисовывает график
        /// </summary>
        /// <param name="strTittle">Заголовок</param>
        /// <param name="iIdx">Номер страницы</param>
        public void repaint(string strTittle, int iIdx, bool bColorFromXml)
        {
            // The page is set before the controls are built so that their handlers edit this page.
            this.m_iCurIdx = iIdx;
            Label sensorLabel;
            CheckBox checkBox = null;
            // Lists are emptied so that a list index equals the row number stored in each new
            // control's Tag.
            this.m_vRadioButtons.Clear();
            this.m_vRadioButtons1.Clear();
            this.m_vCheckBoxes.Clear();
            this.m_vTextBoxes.Clear();
            this.m_vPanels.Clear();
            this.m_vZedGraphs.Clear();
            this.m_vDotSize.Clear();

            // Clearing the panel also drops the header labels, so they are added back first.
            this.m_panel.Controls.Clear();

            this.m_panel.Controls.Add(this.m_lbSensor);
            this.m_panel.Controls.Add(this.m_lbAxis);
            this.m_panel.Controls.Add(this.m_lbColor);
            this.m_panel.Controls.Add(this.m_lbDots);
            this.m_panel.Controls.Add(this.m_lbSize);
            this.m_panel.Controls.Add(this.m_lbName);

            // One row per curve of page iIdx: label, check box, two axis buttons, colour panel,
            // shape preview, size box and name box, all on the same y.
            for (int i = 0; i < this.m_vCollectionOfProps[iIdx].getPropsCount(); i++)
            {
                sensorLabel = new Label();
                sensorLabel.Text = this.m_vCollectionOfProps[iIdx].getLabelText(i);
                sensorLabel.Location = new Point(20, Y_OFFSET + Y_STEP * i);
                sensorLabel.AutoSize = true;

                checkBox = new CheckBox();
                checkBox.Checked = this.m_vCollectionOfProps[iIdx].isCheckBoxChecked(i);
                checkBox.Location = new Point(10, Y_OFFSET + Y_STEP * i);
                checkBox.Tag = i;
                checkBox.AutoSize = true;
                // Click is used instead of CheckedChanged, so setting Checked from code, as the
                // XML loader does, does not call the handler. On a click the box has already
                // toggled when the handler reads it.
                checkBox.Click += new System.EventHandler(this.checkBox_CheckedChanged);
                this.m_vCheckBoxes.Add(checkBox);

                RadioButton radioButton0 = new RadioButton();
                // All rows' axis buttons share one panel, so automatic checking would treat them
                // as a single group across rows. With AutoCheck off, the click handlers keep each
                // row's pair opposite.
                radioButton0.AutoCheck = false;
                radioButton0.Checked = this.m_vCollectionOfProps[iIdx].isAxisOneSelected(i);
                radioButton0.Location = new Point(90, Y_OFFSET + Y_STEP * i);
                radioButton0.Text = "Общая";
                radioButton0.AutoSize = true;
                radioButton0.Tag = i;
                this.m_vRadioButtons.Add(radioButton0);
                radioButton0.Click += new System.EventHandler(this.radioButton_Click);

                RadioButton radioButton1 = new RadioButton();
                radioButton1.AutoCheck = false;
                radioButton1.Checked = !this.m_vCollectionOfProps[iIdx].isAxisOneSelected(i);
                radioButton1.Location = new Point(150, Y_OFFSET + Y_STEP * i);
                radioButton1.Text = "Отдельная";
                radioButton1.AutoSize = true;
                radioButton1.Tag = i;
                this.m_vRadioButtons1.Add(radioButton1);
                radioButton1.Click += new System.EventHandler(this.radioButton1_Click);
                
                Panel panel = new Panel();
                panel.Location = new Point(240, Y_OFFSET + Y_STEP * i);
                panel.Size = new Size(80, 20);
                panel.BackColor = this.m_vCollectionOfProps[iIdx].getColor(i);
                panel.Tag = i;
                // Clicking the colour panel opens the colour dialog for this row.
                panel.Click += new System.EventHandler(this.panel_Click);
                this.m_vPanels.Add(panel);

                // A 20×20 chart used as a clickable sample of the point shape; zoom, wheel zoom
                // and the context menu are off so a click only opens the shape dialog.
                ZedGraphControl zedGraphControl = new ZedGraphControl();
                zedGraphControl.MouseMoveEvent += new ZedGraphControl.ZedMouseEventHandler(this.zedGraphControl1_MouseMoveEvent);
                zedGraphControl.IsShowContextMenu = false;
                zedGraphControl.Location = new Point(330, Y_OFFSET + Y_STEP * i);
                zedGraphControl.Size = new System.Drawing.Size(20, 20);
                zedGraphControl.ZoomButtons = MouseButtons.None;
                zedGraphControl.ZoomButtons2 = MouseButtons.None;
                zedGraphControl.ZoomStepFraction = 0;
                zedGraphControl.IsEnableWheelZoom = false;             
                zedGraphControl.Tag = i;

                GraphPane myPane = zedGraphControl.GraphPane;
                myPane.Chart.Fill = new Fill(SystemColors.Control);
                myPane.XAxis.IsVisible = false;
                myPane.YAxis.IsVisible = false;
                myPane.Title.IsVisible = false;
                myPane.Chart.Border.IsVisible = false;

                // With both axes from -0.5 to 2.5, the two points at 0.2 and 1.8 form a short
                // diagonal drawn with the row's colour and shape. The large filled symbol makes
                // the shape show in the small control.
                myPane.YAxis.Scale.Min = -0.5;
                myPane.YAxis.Scale.Max = 2.5;
                myPane.XAxis.Scale.Min = -0.5;
                myPane.XAxis.Scale.Max = 2.5;

                PointPairList list = new PointPairList();
                list.Add(0.2, 0.2);
                list.Add(1.8, 1.8);
                LineItem curve = myPane.AddCurve("", list, this.m_vCollectionOfProps[iIdx].getColor(i), this.m_vCollectionOfProps[iIdx].getSymbolType(i));
                curve.Symbol.Size = 60;
                curve.Symbol.Fill = new Fill(this.m_vCollectionOfProps[iIdx].getColor(i));
                zedGraphControl.Click += new System.EventHandler(this.zedGraph_Click);

                // AxisChange applies the fixed scale before the control is drawn.
                zedGraphControl.AxisChange();
                zedGraphControl.Invalidate();
                this.m_vZedGraphs.Add(zedGraphControl);

                NumericUpDown numUpDown = new NumericUpDown();
                numUpDown.Location = new Point(360, Y_OFFSET + Y_STEP * i);
                numUpDown.Size = new Size(NUM_OF_COLLECTION, 20);
                numUpDown.Tag = i;
                // Sizes are limited to 1..10 and ReadOnly allows only the arrows. A stored size
                // outside that range makes the Value assignment throw. The handler is attached
                // after Value is set, so the initial value is not written back.
                numUpDown.Minimum = 1;
                numUpDown.Maximum = 10;
                numUpDown.ReadOnly = true;
                numUpDown.Value = this.m_vCollectionOfProps[iIdx].getDotSize(i);
                numUpDown.ValueChanged += new System.EventHandler(this.numUpDown_ValueChanged);
                this.m_vDotSize.Add(numUpDown);

                // Name boxes have no handler; typed names reach the collection only when
                // setTextBoxText is called, as the handlers and the close button do.
                TextBox textBox = new TextBox();
                textBox.Location = new Point(410, Y_OFFSET + Y_STEP * i);
                textBox.Size = new Size(190, 20);
                textBox.Text = this.m_vCollectionOfProps[iIdx].getTextBoxText(i);
                this.m_vTextBoxes.Add(textBox);

                this.m_panel.Controls.Add(sensorLabel);
                this.m_panel.Controls.Add(checkBox);
                this.m_panel.Controls.Add(radioButton0);
                this.m_panel.Controls.Add(radioButton1);
                this.m_panel.Controls.Add(panel);
                this.m_panel.Controls.Add(zedGraphControl);
                this.m_panel.Controls.Add(numUpDown);
                this.m_panel.Controls.Add(textBox);
            }

            // Only the caller's first display loads the file. Rebuilds started from the colour or
            // shape handlers pass false so that unsaved edits already in the collection are not
            // replaced by saved ones.
            if (bColorFromXml)
                this.combineWithSavedGrSet(iIdx, this.m_vCollectionOfProps, this.m_vRadioButtons, this.m_vRadioButtons1, this.m_vCheckBoxes, this.m_vTextBoxes, this.m_vPanels, this.m_vDotSize);

            // Copies the (possibly loaded) names back into the collection, trimmed, so the getters
            // return what the boxes show.
            this.m_vCollectionOfProps[iIdx].setTextBoxText(this.m_vTextBoxes);

            // Uses the last row's check box to size the form; a page with no rows is sized to the
            // header row.
            int yDelta = (checkBox != null ? checkBox.Location.Y + checkBox.Size.Height : Y_OFFSET) + this.m_botPanel.Size.Height + 40;
            this.Size = new Size(this.Size.Width, yDelta);

            this.Text = strTittle;
            this.Refresh();
        }

        /// <summary>
        /// ZedGraph treats a true return as handled and skips its own mouse-move processing; the
        /// cursor is set back to the default arrow.
        /// </summary>
        private bool zedGraphControl1_MouseMoveEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Default;
            return true;
        }

        #region Handlers

        private void numUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // Tag holds the row; the size is stored in the current page's collection.
            int iIdx = (int)((NumericUpDown)sender).Tag;
            this.m_vCollectionOfProps[this.m_iCurIdx].setDotSize(iIdx, (int)this.m_vDotSize[iIdx].Value);
        }

        private void zedGraph_Click(object sender, System.EventArgs e)
        {
            // The preview's only curve gives the current shape, so the dialog opens with it
            // selected.
            SymbolType curType = ((LineItem)((ZedGraphControl)sender).GraphPane.CurveList[0]).Symbol.Type;

            this.m_dotForms = new DotForm(curType);
            if (this.m_dotForms.ShowDialog() == DialogResult.OK)
            {
                int iIdx = (int)((Control)(ZedGraphControl)sender).Tag;
                this.m_vCollectionOfProps[this.m_iCurIdx].setSymbolType(iIdx, this.m_dotForms.getResult());
                // Names typed so far are stored before the rebuild, which redraws the preview with
                // the new shape and recreates the text boxes from the collection.
                this.m_vCollectionOfProps[this.m_iCurIdx].setTextBoxText(this.m_vTextBoxes);
                this.repaint(this.Text, this.m_iCurIdx, false);
            }
            // The dialog is disposed whether it ended with OK or not.
            this.m_dotForms.Dispose();
        }

        private void radioButton1_Click(object sender, System.EventArgs e)
        {
            // "Отдельная" button: checks itself, unchecks the row's "Общая" button found by the
            // same row index, and clears the common-axis flag.
            RadioButton from = (RadioButton)sender;
            from.Checked = true;
            int iIdx = (int)from.Tag;
            this.m_vRadioButtons[iIdx].Checked = false;
            this.m_vCollectionOfProps[this.m_iCurIdx].setAxisOneSelected(iIdx, false);
        }
        
        private void radioButton_Click(object sender, System.EventArgs e)
        {
            // "Общая" button: the mirror of radioButton1_Click; it checks itself, unchecks the
            // row's "Отдельная" button and sets the common-axis flag.
            RadioButton from = (RadioButton)sender;
            from.Checked = true;
            int iIdx = (int)from.Tag;
            this.m_vRadioButtons1[iIdx].Checked = false;
            this.m_vCollectionOfProps[this.m_iCurIdx].setAxisOneSelected(iIdx, true);
        }

        /// <summary>Вкл/выкл графика</summary>
        private void checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckBox from = (CheckBox)sender;
            // Tag gives the row; the new check state goes into the current page's collection.
            this.m_vCollectionOfProps[this.m_iCurIdx].setCheckBoxChecked((int)from.Tag, from.Checked);
        }

        private void panel_Click(object sender, System.EventArgs e)
        {
            if (this.m_colorDialog.ShowDialog() == DialogResult.OK)
            {
                int iIdx = (int)((Panel)sender).Tag;
                // The new colour goes into the collection, and the rebuild then repaints this
                // row's panel and preview from it. The names are stored first so the rebuild keeps
                // what was typed.
                this.m_vCollectionOfProps[this.m_iCurIdx].setColor(iIdx, this.m_colorDialog.Color);
                this.m_vCollectionOfProps[this.m_iCurIdx].setTextBoxText(this.m_vTextBoxes);
                this.repaint(this.Text, this.m_iCurIdx, false);
            }
        }

        private void m_btCloseAndRepaint_Click(object sender, System.EventArgs e)
        {
            // The form is hidden and the dialog ended with OK; a modal form is not disposed, so its
            // state stays available for the next page.
            this.Visible = false;
            this.DialogResult = DialogResult.OK;
            // Names are copied into the collection before the parent redraws, because the parent
            // reads them through getGraphName. The file is written before the parent is told to
            // redraw.
            this.m_vCollectionOfProps[this.m_iCurIdx].setTextBoxText(this.m_vTextBoxes);
            this.saveGrSet(this.m_iCurIdx);
            this.m_parent.repaint(this.m_iCurIdx);
        }
        #endregion

        /// <summary>Возвращает название графика</summary>
        /// <param name=" iIdx">Номер графика</param>
        public string getGraphName(int iCollectionIdx, int iIdx)
        {
            // Returns the editable name as last stored from the name boxes, trimmed, not the fixed
            // sensor label.
            return this.m_vCollectionOfProps[iCollectionIdx].getTextBoxText(iIdx);
        }

        private void MultiGraphPropsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form is always shown modally, so closing only ends the dialog and hides it; a
            // modal form is not disposed, so one instance lives as long as the parent and keeps
            // all pages' settings. Closing is cancelled only when it is not shown modally.
            this.Visible = false;
            e.Cancel = !this.Modal;
        }

        /// <summary>
        /// Устанавливает текущий индекс
        /// </summary>
        /// <param name="iIdx"></param>
        public void setCurIndex(int iIdx)
        {
            // Lets the parent choose which page the handlers and the close button act on without
            // rebuilding the rows.
            this.m_iCurIdx = iIdx;
        }

        /// <summary>
        /// Reads one node and then skips any end tags. It returns false when the stream ends,
        /// leaving the reader on the next start element or other node.
        /// </summary>
        private static bool MoveToNextElement(XmlTextReader xmlIn)
        {
            if (!xmlIn.Read())
            {
                return false;
            }
            while (xmlIn.NodeType == XmlNodeType.EndElement)
            {
                if (!xmlIn.Read())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ищет и подставляет в графики сохранённые значения из xml файла
        /// </summary>
        private void combineWithSavedGrSet(int iIdx, List<CollectionOfProps> vGraphProps, List<RadioButton> vRadioButtons, List<RadioButton> vRadioButtons1,
                                                                    List<CheckBox> vCheckBoxes, List<TextBox> vTextBoxes, List<Panel> vPanels, List<NumericUpDown> vDotSize)
        {
            // With no config folder or no file for the page, the defaults from fillData stay as
            // they are.
            if (!Directory.Exists(this.m_strConfigAppPath))
            {
                return;
            }

            // Page numbers are 1-based in file names: page index 0 uses GrSet1.xml.
            string strFilePath = this.m_strConfigAppPath + "GrSet" + (iIdx + 1) + ".xml";
            string strFullPathXMLControlFile = strFilePath;
            FileInfo finfo = new FileInfo(strFullPathXMLControlFile);
            if (!finfo.Exists)
            {
                return;
            }
            FileStream fs = new FileStream(strFullPathXMLControlFile, FileMode.Open, FileAccess.Read);
            try
            {
                XmlTextReader xmlTextReader = new XmlTextReader(fs);
                try
                {
                    // With no resolver, external resources referenced by the file are not fetched.
                    xmlTextReader.XmlResolver = null;
                    xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                    // MoveToContent skips the XML declaration and the leading comment written by
                    // saveToXml.
                    xmlTextReader.MoveToContent();
                    // Searches node by node for the root element and returns, leaving the
                    // defaults, if the file ends first.
                    while (!xmlTextReader.Name.Equals("GraphSetConfiguration"))
                    {
                        if (!MoveToNextElement(xmlTextReader))
                        {
                            return;
                        }
                    }
                    // A missing Title attribute gives null, which the text box shows as empty.
                    this.m_tbTitle.Text = xmlTextReader.GetAttribute("Title");
                    
                    
                    // Handles one G element per pass. The loop ends at the first element whose
                    // name does not start with "G", which includes the empty name the reader
                    // reports once the file ends.
                    while (true)
                    {
                        MoveToNextElement(xmlTextReader);
                        if (!xmlTextReader.Name.StartsWith("G"))
                        {
                            break;
                        }
                        int iPropIdx;
                        // The number after "G" is the 1-based row: "G3" is row 2. A name without a
                        // number is skipped.
                        if (!Int32.TryParse(xmlTextReader.Name.Substring(1), out iPropIdx))
                        {
                            continue;
                        }
                        --iPropIdx;
                        int iDotSize;
                        string strEnabled = xmlTextReader.GetAttribute("Enabled");
                        string strInitText = xmlTextReader.GetAttribute("InitText");
                        string strText = xmlTextReader.GetAttribute("Text");
                        string strAxis = xmlTextReader.GetAttribute("Axis");
                        string strInitColor = xmlTextReader.GetAttribute("InitColor");
                        string strColor = xmlTextReader.GetAttribute("Color");
                        string strDotType = xmlTextReader.GetAttribute("DotType");
                        string strDotSize = xmlTextReader.GetAttribute("DotSize");

                        // Only changes from the defaults are applied, since every row starts shown
                        // and on the common axis. A missing Enabled or Axis attribute counts as
                        // "not true" or "not Global".
                        if (strEnabled != "true")
                        {
                            vCheckBoxes[iPropIdx].Checked = false;
                            vGraphProps[iIdx].setCheckBoxChecked(iPropIdx, false);
                        }
                        if (strAxis != "Global")
                        {
                            vRadioButtons[iPropIdx].Checked = false;
                            vRadioButtons1[iPropIdx].Checked = true;
                            vGraphProps[iIdx].setAxisOneSelected(iPropIdx, false);
                        }
                        // A name is applied only when it differs from the initial sensor name.
                        // Otherwise the box keeps the name the collection already has.
                        if (strInitText != strText)
                        {
                            vTextBoxes[iPropIdx].Text = strText;
                        }
                        // Colours are stored as HTML colours (a name or #RRGGBB). A value that does
                        // not parse is logged and the default colour stays.
                        if (strInitColor != strColor)
                        {
                            try
                            {
                                Color initialColor = ColorTranslator.FromHtml(strColor);
                                
                                vPanels[iPropIdx].BackColor = initialColor;
                                vGraphProps[iIdx].setColor(iPropIdx, initialColor);

                            }
                            catch (Exception e)
                            {
                                RennoRen.DebugLogger.log(e.StackTrace);
                                Logger.log.Error(e.Message, e);
                                Logger.log.Error(e.StackTrace);
                            }
                        }
                        // The shape is stored as the SymbolType's integer value and cast back.
                        // Both the collection and the row's preview curve are updated.
                        if (strDotType != null)
                        {
                            if (Int32.TryParse(strDotType, out iDotSize))
                            {
                                vGraphProps[iIdx].setSymbolType(iPropIdx, (SymbolType)iDotSize);
                                // The preview shows the loaded shape, and saveToXml reads it back.
                                ((LineItem)this.m_vZedGraphs[iPropIdx].GraphPane.CurveList[0]).Symbol.Type = (SymbolType)iDotSize;
                            }
                        }
                        if (strDotSize != null)
                        {
                            if (Int32.TryParse(strDotSize, out iDotSize))
                            {
                                vGraphProps[iIdx].setDotSize(iPropIdx, iDotSize);
                                // Setting Value raises the size handler, which stores the same
                                // value for the current page.
                                vDotSize[iPropIdx].Value = iDotSize;
                            }
                        }
                    }
                }
                finally
                {
                    // Both finally blocks run on the early return too, closing the reader and then
                    // the file.
                    xmlTextReader.Close();
                }
            }
            finally
            {
                fs.Close();
            }  
        }

        private void saveGrSet(int iIdx)
        {
            // The folder is created on first save. FileMode.Create replaces an existing file for
            // the page.
            if (!Directory.Exists(this.m_strConfigAppPath))
            {
                Directory.CreateDirectory(this.m_strConfigAppPath);
            }

            string strFilePath = this.m_strConfigAppPath + "GrSet" + (iIdx + 1) + ".xml";

            FileStream fstr = new FileStream(strFilePath, FileMode.Create);
            CollectionOfProps props = this.m_vCollectionOfProps[iIdx];
            try
            {
                // Encoding.Unicode writes the file as UTF-16.
                this.saveToXml(fstr, Encoding.Unicode, props);
            }
            finally
            {
                fstr.Close();
            }
        }

        /// <summary>
        /// Enabled, Text, Axis, Color, DotType and DotSize come from the row controls, so they must
        /// be the controls that repaint built for the same page. InitText and InitColor come from
        /// the collection and give the loader its baseline. Example element: G1 with
        /// Enabled="true", Axis="Global", DotSize="1".
        /// </summary>
        private void saveToXml(Stream stream, Encoding encoding, CollectionOfProps props)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, encoding);

            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteComment("!!! AUTOMATICALLY GENERATED FILE. DO NOT MODIFY !!!");

            writer.WriteStartElement("GraphSetConfiguration");
            writer.WriteAttributeString("Title", this.m_tbTitle.Text.Trim());

            for (int i = 0;  i < props.getPropsCount();  i++)
            {
                writer.WriteStartElement("G" + (i + 1));

                // "true"/"false" and "Global"/"Separate" are the exact strings
                // combineWithSavedGrSet compares against.
                writer.WriteAttributeString("Enabled", this.m_vCheckBoxes[i].Checked ? "true" : "false");
                writer.WriteAttributeString("InitText", props.getInitTextBoxText(i));
                writer.WriteAttributeString("Text", this.m_vTextBoxes[i].Text.Trim());
                writer.WriteAttributeString("Axis", this.m_vRadioButtons[i].Checked ? "Global" : "Separate");
                // Colours are saved as HTML colours, which the loader parses back, so a custom
                // colour from the colour dialog comes back too.
                writer.WriteAttributeString("InitColor", ColorTranslator.ToHtml(props.getInitColor(i)));
                writer.WriteAttributeString("Color", ColorTranslator.ToHtml(this.m_vPanels[i].BackColor));
                writer.WriteAttributeString("DotType", ((int)((LineItem)this.m_vZedGraphs[i].GraphPane.CurveList[0]).Symbol.Type).ToString());
                writer.WriteAttributeString("DotSize", this.m_vDotSize[i].Value.ToString());

                writer.WriteEndElement();  // G1
            }

            writer.WriteEndDocument();
            writer.Close();
        }

        #region CollectionOfProps
        /// <summary>
        /// Holds one page's rows in three parallel lists that addProperty keeps the same length. A
        /// row's initial colour and name are never changed after it is added, so they serve as the
        /// baseline that the XML file is compared with.
        /// </summary>
        private class CollectionOfProps
        {
            private List<GraphProperty> m_vGraphProps = new List<GraphProperty>();
            private List<Color> m_vInitColor = new List<Color>();
            private List<string> m_vInitText = new List<string>();

            public CollectionOfProps()
            {
            }

            /// <summary>
            /// strName is both the fixed label and the recorded initial name; strFullName starts
            /// out as the editable name.
            /// </summary>
            public void addProperty(string strName, string strFullName, Color color, bool bCheckBoxChecked, bool bAxisOneSelected)
            {
                this.m_vGraphProps.Add(new GraphProperty(strName, strFullName, color, bCheckBoxChecked, bAxisOneSelected));
                this.m_vInitColor.Add(color);
                this.m_vInitText.Add(strName);
            }

            /// <summary>
            /// Возвращает текст лэйбла
            /// </summary>
            /// <param name="iIdx">Номер графика</param>
            public string getLabelText(int iIdx)
            {
                return this.m_vGraphProps[iIdx].getLabelText();
            }

            public string getInitTextBoxText(int iIdx)
            {
                return this.m_vInitText[iIdx];
            }

            public string getTextBoxText(int iIdx)
            {
                return this.m_vGraphProps[iIdx].getTextBoxText();
            }

            public bool isCheckBoxChecked(int iIdx)
            {
                return this.m_vGraphProps[iIdx].isCheckBoxesChecked();
            }

            public bool isAxisOneSelected(int iIdx)
            {
                return this.m_vGraphProps[iIdx].isAxisOneSelected();
            }

            public Color getInitColor(int iIdx)
            {
                return this.m_vInitColor[iIdx];
            }

            public Color getColor(int iIdx)
            {
                return this.m_vGraphProps[iIdx].getColor();
            }

            public int getPropsCount()
            {
                return this.m_vGraphProps.Count;
            }

            public int getEnabledPropsCount()
            {
                int iCount = 0;
                for (int i = 0; i < this.m_vGraphProps.Count; i++)
                {
                    if (this.m_vGraphProps[i].isCheckBoxesChecked())
                    {
                        iCount++;
                    }
                }
                return iCount;
            }

            public void setCheckBoxChecked(int iIdx, bool bValue)
            {
                this.m_vGraphProps[iIdx].setCheckBoxesChecked(bValue);
            }

            public void setAxisOneSelected(int iIdx, bool bValue)
            {
                this.m_vGraphProps[iIdx].setAxisOneSelected(bValue);
            }

            public  void setColor(int iIdx, Color color)
            {
                this.m_vGraphProps[iIdx].setColor(color);
            }

            /// <summary>
            /// Needs at least one text box per row, in row order, because box i becomes row i's
            /// trimmed name.
            /// </summary>
            public void setTextBoxText(List<TextBox> vTextBoxes)
            {
                for (int i = 0; i < this.m_vGraphProps.Count; i++)
                {
                    this.m_vGraphProps[i].setTextBoxText(vTextBoxes[i].Text.Trim());
                }
            }

            public SymbolType getSymbolType(int iIdx)
            {
                return this.m_vGraphProps[iIdx].getSymbolType();
            }

            public void setSymbolType(int iIdx, SymbolType value)
            {
                this.m_vGraphProps[iIdx].setSymbolType(value);
            }

            public int getDotSize(int iIdx)
            {
                return this.m_vGraphProps[iIdx].getDotSize();
            }

            public void setDotSize(int iIdx,int iValue)
            {
                this.m_vGraphProps[iIdx].setDotSize(iValue);
            }

            #region GraphProperty

            /// <summary>
            /// m_strName is the fixed sensor label and m_strFullName is the editable name. The
            /// point shape keeps the enum's zero value until set. The point size starts at 1, the
            /// lowest value the size box allows.
            /// </summary>
            private class GraphProperty
            {
                private string m_strName;
                private string m_strFullName;
                private Color m_color;
                private bool m_bCheckBoxChecked;
                private bool m_bAxisOneSelected;
                private SymbolType m_symbolType;
                private int m_iDotSize = 1;

                public GraphProperty(string strName, string strFullName, Color color, bool bCheckBoxChecked, bool bAxisOneSelected)
                {
                    this.m_strName = strName;
                    this.m_strFullName = strFullName;
                    this.m_color = color;
                    this.m_bCheckBoxChecked = bCheckBoxChecked;
                    this.m_bAxisOneSelected = bAxisOneSelected;
                }

                /// <summary>
                /// Возвращает текст лэйбла
                /// </summary>
                public string getLabelText()
                {
                    return this.m_strName;
                }

                /// <summary>
                /// Возвращает состояние чек бокса
                /// </summary>
                public bool isCheckBoxesChecked()
                {
                    return this.m_bCheckBoxChecked;
                }

                /// <summary>
                /// Возвращает состояние радио баттона
                /// </summary>
                public bool isAxisOneSelected()
                {
                    return this.m_bAxisOneSelected;
                }

                /// <summary>
                /// Возвращает цвет этого графика
                /// </summary>
                public Color getColor()
                {
                    return this.m_color;
                }

                /// <summary>
                /// Возвращает полное название графика
                /// </summary>
                public string getTextBoxText()
                {
                    return this.m_strFullName;
                }

                /// <summary>
                /// Устанавливает значение логического параметра в зависимости состояния чек бокса
                /// </summary>
                /// <param name="bValue">Значение</param>
                public void setCheckBoxesChecked(bool bValue)
                {
                    this.m_bCheckBoxChecked = bValue;
                }

                public void setAxisOneSelected(bool bValue)
                {
                    this.m_bAxisOneSelected = bValue;
                }

                /// <summary>
                /// Устанавливает цвет данного графика
                /// </summary>
                /// <param name="color">Цвет</param>
                public void setColor(Color color)
                {
                    this.m_color = color;
                }

                /// <summary>
                /// Устанавливает полное имя графика
                /// </summary>
                /// <param name="strValue">Имя графика</param>
                public void setTextBoxText(string strValue)
                {
                   this.m_strFullName = strValue;
                }

                public void setSymbolType(SymbolType type)
                {
                    this.m_symbolType = type;
                }

                public SymbolType getSymbolType()
                {
                    return this.m_symbolType;
                }

                public int getDotSize()
                {
                    return this.m_iDotSize;
                }

                public void setDotSize(int iValue)
                {
                    this.m_iDotSize = iValue;
                }

            }
            #endregion
        }
        #endregion

        /// <summary>Генерирует разные дефолтные цвета графиков</summary>
        private class ColorGenerator
        {
            /// <summary>
            /// Код последнего цвета
            /// </summary>
            private const int COLOR_MAX = 16777215;
            /// <summary>
            /// Shared cursor into the KnownColor enum. reset sets it, and each generate call
            /// returns the colour under it and then moves it on by m_iDeltaColor.
            /// </summary>
            private static KnownColor m_enumValue;
            private static int m_iDeltaColor;
            private static int m_iMaxColor;
            private static int m_r;
            private static int m_g;
            private static int m_b;

            /// <summary>
            /// Возвращает следующий цвет
            /// </summary>
            public static Color generate()
            {                
                // If the cursor lands on the dialog background colour, the colour half a step back
                // is used so that the curve stays visible. The cursor still advances by a full
                // step.
                Color ret = Color.FromKnownColor(m_enumValue);
                if (ret == SystemColors.Control)
                {
                    ret = Color.FromKnownColor(m_enumValue - m_iDeltaColor / 2);
                }
                m_enumValue = m_enumValue + m_iDeltaColor;
                return ret;
            }

            /// <summary>
            /// Начать заново
            /// </summary>
            public static void reset(int iMaxColor)
            {
                m_iMaxColor = iMaxColor;
                // This value is replaced two lines down. With no colours to give (no sensors) the
                // count is taken as one, so nothing divides by zero.
                m_iDeltaColor = COLOR_MAX / Math.Max(iMaxColor, 1);
                
                // The step spreads the requested count over the KnownColor entries from AliceBlue
                // to YellowGreen using integer division. If that span is 139 entries and the count
                // is 10, the step is 13, and the third call returns the entry 26 past AliceBlue.
                m_enumValue = KnownColor.AliceBlue;
                m_iDeltaColor = ((int)KnownColor.YellowGreen - (int)m_enumValue) / Math.Max(iMaxColor, 1);
            }

            /// <summary>
            /// Заполняет компоненты r, g, b
            /// </summary>
            private static void fillRGBdata(int iColor)
            {
                // Splits a 24-bit colour into its bytes. For example, 0x123456 gives r=0x12,
                // g=0x34 and b=0x56.
                m_b = iColor & 0xFF;
                m_g = (iColor >> 8) & 0xFF;
                m_r = (iColor >> 16) & 0xFF;
            }
        }
    }
}

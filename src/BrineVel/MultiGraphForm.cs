/*
 * Plots one of 40 selectable sets of curves from DeviceDataHolder data with ZedGraph. Each curve's
 * settings come from MultiGraphPropsForm: whether it is enabled, its name, colour, symbol, dot
 * size and whether it has its own axis. Nothing is drawn until setGrid supplies the grid. After
 * that, repaint rebuilds every curve from the full data arrays, and updateData appends only newer
 * points for the matching file, tracked by m_iCurPointNum and m_lastDT. Hovering shows the values
 * of all enabled curves and highlights their points, and closing the window only hides it.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using ZedGraph;
using SourceGrid.Cells;
using SourceGrid;
using RennoRen;
using BrineVel.Properties;
using System.Resources;

namespace BrineVel
{
    public partial class MultiGraphForm : Form
    {
        /// <summary>
        /// Used only to pick the combo box entry selected at construction.
        /// </summary>
        private int m_iCurrentIdx;
        private MultiGraphPropsForm m_multiGraphPropsForm;
        private bool m_bLegendVisible = true;
        private bool m_bDotVisible = true;
        private Grid m_grid;
        /// <summary>
        /// Index of the graph set last drawn by repaint. fillGraph, the hover handler and the
        /// legend and dot toggles all read it, so they act on the set on screen.
        /// </summary>
        private int m_iIdx;
        private String m_strFileName;
        /// <summary>
        /// Number of points already plotted, which is also the X value of the next appended point.
        /// repaint sets it from the grid's row count and fillGraph advances it.
        /// </summary>
        private int m_iCurPointNum;
        /// <summary>
        /// Timestamp of the newest data already plotted. It is passed to formMultiGraphData so that
        /// only later readings are fetched.
        /// </summary>
        private DateTime m_lastDT;
        /// <summary>
        /// m_times and m_dates run in parallel and are indexed by point number. The times become
        /// the X axis text labels, and both are shown on hover.
        /// </summary>
        private String[] m_times;
        private String[] m_dates;
        private ResourceManager m_resourceManager;

        public MultiGraphForm(String strFileName, bool bLegendVisible, bool bDotVisible)
        {
            InitializeComponent();

            m_resourceManager = new ResourceManager("BrineVel.GraphFormLocale", global::System.Reflection.Assembly.GetExecutingAssembly());

            m_strFileName = strFileName;
            m_bLegendVisible = bLegendVisible;
            m_bDotVisible = bDotVisible;
            ZedGraph.Fill fill = new ZedGraph.Fill(SystemColors.Control);
            m_zedGraph.GraphPane.Fill = fill;

            // The position of each entry in the list is the graph set index passed to the
            // properties form.
            for (int i = 1; i <= 40; i++)
            {
                m_comboBox.Items.Add("Набор графиков №" + i);
            }

            m_iCurrentIdx = 0;
            // Setting SelectedIndex raises SelectedIndexChanged here, but m_grid is still null, so
            // the handler does not call repaint. That matters because m_multiGraphPropsForm is
            // only created on the next line.
            m_comboBox.SelectedIndex = m_iCurrentIdx;
            m_multiGraphPropsForm = new MultiGraphPropsForm(this);

            Text = (String)m_comboBox.SelectedItem;
        }

        public bool isLegendVisible()
        {
            return m_bLegendVisible;
        }

        public bool isDotVisible()
        {
            return m_bDotVisible;
        }

        private void m_btProps_Click(object sender, EventArgs e)
        {
            // Refreshes the properties form for the current set before showing it. ShowDialog
            // throws if the form is already visible, so it is hidden first.
            m_multiGraphPropsForm.repaint((String)m_comboBox.SelectedItem, m_comboBox.SelectedIndex, true);
            m_multiGraphPropsForm.Visible = false;
            m_multiGraphPropsForm.ShowDialog();
        }

        private void fillGraphPropsForm()
        {
            m_multiGraphPropsForm.fillData(m_grid);
            m_multiGraphPropsForm.repaint((String)m_comboBox.SelectedItem, m_comboBox.SelectedIndex, true);
        }

        /// <summary>
        /// Column 0 of the grid gives the point count used by repaint. The grid is also handed to
        /// the properties form so it can fill its data.
        /// </summary>
        public void setGrid(Grid grid)
        {
            m_grid = grid;
            fillGraphPropsForm();
        }

        /// <summary>
        /// Rebuilds the pane for set iIdx from scratch: styling, X labels, then one curve per
        /// enabled graph, in graph order. fillGraph and the hover handler both rely on that curve
        /// order.
        /// </summary>
        public void repaint(int iIdx)
        {
            m_iIdx = iIdx;
            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();

            m_dates = dataHolder.getStringDateArray();
            m_times = dataHolder.getStringTimeArray();

            GraphPane myPane = m_zedGraph.GraphPane;
            myPane.XAxis.Scale.FontSpec.Size = 10;
            myPane.YAxis.Scale.FontSpec.Size = 10;
            myPane.Border.IsVisible = false;

            myPane.Title.Text = "";
            myPane.XAxis.Title.Text = "Время";
            myPane.YAxis.Title.Text = "";

            myPane.Chart.Fill = new Fill(SystemColors.Control);
            if (m_bLegendVisible)
            {
                myPane.Legend.Fill = myPane.Chart.Fill;
                myPane.Legend.Position = LegendPos.Top;
                myPane.Legend.IsVisible = true;
            }
            else
            {
                myPane.Legend.IsVisible = false;
            }

            myPane.XAxis.Type = AxisType.Text;
            myPane.XAxis.Scale.TextLabels = m_times;
            myPane.XAxis.MajorGrid.IsVisible = true;

            myPane.YAxis.MajorTic.IsOpposite = false;
            myPane.YAxis.MinorTic.IsOpposite = false;
            myPane.YAxis.MajorGrid.IsZeroLine = false;
            myPane.YAxis.Scale.Align = AlignP.Inside;
            myPane.YAxis.Scale.MinAuto = true;
            myPane.YAxis.Scale.MaxAuto = true;
            myPane.YAxis.MajorGrid.IsVisible = true;

            m_zedGraph.IsShowHScrollBar = true;
            m_zedGraph.IsShowVScrollBar = true;
            m_zedGraph.IsAutoScrollRange = true;

            // Removes curves and any extra Y axes added by an earlier repaint, keeping only the
            // first Y axis, so axes do not pile up across redraws.
            myPane.CurveList.Clear();
            YAxis y1Axis = myPane.YAxisList[0];
            myPane.YAxisList.Clear();
            myPane.YAxisList.Add(y1Axis);

            // The date column is there even when the process has no sensors.
            ICellVirtual[] cellsArr = m_grid.GetCellsAtColumn(0);
            // The first two cells of the column are not data points. For example, 12 cells give 10
            // points with X values 0 to 9, each read from data row j-2.
            m_iCurPointNum = cellsArr.Length - 2;
            m_lastDT = dataHolder.getLastFilledDT();

            float[,] arrData = dataHolder.getFloatDataArray();
            for (int i = 0; i < m_multiGraphPropsForm.getGraphCount(); i++)
            {
                if (m_multiGraphPropsForm.isGraphEnabled(iIdx, i))
                {
                    PointPairList data = new PointPairList();
                    for (int j = 2; j < cellsArr.Length; j++)
                    {
                        double dValueX = j - 2;
                        double dValueY = arrData[j - 2, i];
                        // float.MaxValue marks a missing reading. Setting both coordinates to
                        // double.MaxValue makes ZedGraph treat the point as missing and break the
                        // line there, and the hover text then shows "обрыв".
                        if (dValueY == float.MaxValue)
                        {
                            dValueX = double.MaxValue;
                            dValueY = double.MaxValue;
                        }
                        data.Add(dValueX, dValueY);
                    }
                    string strGraphName = m_multiGraphPropsForm.getGraphName(iIdx, i);
                    Color color = m_multiGraphPropsForm.getColor(iIdx, i);
                    SymbolType enumSymbol = m_multiGraphPropsForm.getSymbolType(iIdx, i);
                    LineItem curve;
                    if (m_bDotVisible)
                    {
                        curve = myPane.AddCurve(strGraphName, data, color, enumSymbol);
                        // Symbols are filled with the curve colour and sized by the per-graph dot
                        // size.
                        curve.Symbol.Size = (float)m_multiGraphPropsForm.getDotSize(iIdx, i);
                        curve.Symbol.Fill = new Fill(color);
                    }
                    else
                    {
                        curve = myPane.AddCurve(strGraphName, data, color, SymbolType.None);
                    }
                    if (m_multiGraphPropsForm.isSeparateAxis(iIdx, i))
                    {
                        // The new axis index is tied to the curve, and the axis title takes the
                        // curve's colour to show which curve it scales.
                        int axisIdx = myPane.AddYAxis(strGraphName);
                        curve.YAxisIndex = axisIdx;
                        myPane.YAxisList[axisIdx].Title.FontSpec.FontColor = color;
                        myPane.YAxisList[axisIdx].MajorGrid.IsZeroLine = false;
                    }
                }
            }

            m_zedGraph.IsShowPointValues = true;

            // Removing a handler before adding it keeps repeated repaint calls from attaching it
            // more than once.
            m_zedGraph.PointValueEvent -= MyPointValueHandler;
            m_zedGraph.PointValueEvent += MyPointValueHandler;

            m_zedGraph.ContextMenuBuilder -= MyContextMenuBuilder;
            m_zedGraph.ContextMenuBuilder += MyContextMenuBuilder;
            m_zedGraph.AxisChange();
            m_zedGraph.Invalidate();
        }

        /// <summary>
        /// Requests for other files are ignored. A null array means no newer data, and m_lastDT
        /// advances only when points were actually added.
        /// </summary>
        public void updateData(String strFileName)
        {
            if (m_strFileName == strFileName)
            {
                String[] arrstrTimes;
                String[] arrstrDates;
                DateTime dtLastTime;
                DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
                float[,] arrData = dataHolder.formMultiGraphData(strFileName, m_iCurPointNum, m_lastDT, out arrstrTimes, out arrstrDates, out dtLastTime);
                if (arrData != null)
                {
                    fillGraph(arrData, arrstrTimes, arrstrDates);
                    m_lastDT = dtLastTime;
                }
            }
        }

        /// <summary>
        /// Appends new rows to the existing curves without rebuilding them. Row j of arrfData holds
        /// the new reading for each graph column i.
        /// </summary>
        private void fillGraph(float[,] arrfData, String[] arrstrTimes, String[] arrstrDates)
        {
            GraphPane myPane = m_zedGraph.GraphPane;

            // Extends the label arrays so that the new labels keep the same indexes as the new
            // points.
            Array.Resize(ref m_times, m_times.Length + arrstrTimes.Length);
            Array.Copy(arrstrTimes, 0, m_times, m_times.Length - arrstrTimes.Length, arrstrTimes.Length);
            Array.Resize(ref m_dates, m_dates.Length + arrstrDates.Length);
            Array.Copy(arrstrDates, 0, m_dates, m_dates.Length - arrstrDates.Length, arrstrDates.Length);

            myPane.XAxis.Scale.TextLabels = m_times;

            double dX;
            double dY;
            int curveIdx = 0;
            CurveItem curve;
            int iAddLength = arrstrTimes.Length;
            for (int i = 0; i < m_multiGraphPropsForm.getGraphCount(); i++)
            {
                if (m_multiGraphPropsForm.isGraphEnabled(m_iIdx, i))
                {
                    // The first curves in the list are the enabled graphs, in the order repaint
                    // added them. Any hover highlight curves come after them, so curveIdx counts
                    // enabled graphs only.
                    curve = myPane.CurveList[curveIdx];
                    curveIdx++;

                    for (int j = 0; j < iAddLength; j++)
                    {
                        // For example, with m_iCurPointNum at 10 and 3 new rows, the points go to
                        // X 10, 11 and 12, and the counter becomes 13.
                        dX = j + m_iCurPointNum;
                        dY = arrfData[j, i];

                        if (dY == float.MaxValue)
                        {
                            dX = double.MaxValue;
                            dY = double.MaxValue;
                        }

                        curve.AddPoint(dX, dY);
                    }
                }
            }
            m_iCurPointNum += iAddLength;
            m_zedGraph.AxisChange();
            m_zedGraph.Invalidate();
        }

        /// <summary>
        /// Until setGrid has run this only updates the window title. After that it redraws the
        /// chosen set and tells the properties form which set is current.
        /// </summary>
        private void m_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Text = (String)m_comboBox.SelectedItem;

            if (m_grid != null)
            {
                repaint(m_comboBox.SelectedIndex);
                m_multiGraphPropsForm.setCurIndex(m_comboBox.SelectedIndex);
            }
        }

        /// <summary>
        /// Runs when the pointer is over point iPt. It returns the tooltip text and also writes the
        /// date and time to the status strip.
        /// </summary>
        private String MyPointValueHandler(ZedGraphControl control, GraphPane pane, CurveItem curve, int iPt)
        {
            String str = "";
            int iGraphCountToPaint = m_multiGraphPropsForm.getEnabledGraphCount(m_iIdx);
            // Highlight curves from the previous hover sit after the enabled curves. They are
            // dropped here so that only the current point is marked.
            int removeCount = pane.CurveList.Count - iGraphCountToPaint;
            if (removeCount < 0)
            {
                removeCount = 0;
            }
            pane.CurveList.RemoveRange(iGraphCountToPaint, removeCount);

            int iCurveNum = 0;
            for (int iGraphCount = 0; iGraphCount < m_multiGraphPropsForm.getGraphCount(); iGraphCount++)
            {
                if (m_multiGraphPropsForm.isGraphEnabled(m_iIdx, iGraphCount))
                {
                    str += m_multiGraphPropsForm.getGraphName(m_iIdx, iGraphCount) + ": ";
                    // The value is read from the enabled curve with the same rank, at the same
                    // point index as the hovered point.
                    PointPair pt = m_zedGraph.GraphPane.CurveList[iCurveNum][iPt];
                    iCurveNum++;
                    double dY = pt.Y;
                    if (dY == double.MaxValue)
                    {
                        str += "обрыв\n";
                    }
                    else
                    {
                        str += dY.ToString("f3") + "\n";
                    }

                    // Each highlight is an extra curve with its line hidden. Every index before
                    // pt.X holds a missing point, so only the point at pt.X is drawn.
                    if (pt.X != double.MaxValue)
                    {
                        PointPairList data = new PointPairList();
                        for (int i = 0; i < pt.X; i++)
                        {
                            data.Add(i, double.MaxValue);
                        }
                        data.Add(pt.X, pt.Y);
                        LineItem myCurve = pane.AddCurve("", data, Color.Blue, SymbolType.Circle);
                        ((Line)myCurve.Line).IsVisible = false;
                        myCurve.Symbol.Fill.Color = Color.Blue;
                        myCurve.Symbol.Fill.Type = FillType.Solid;
                        int iCurDotsSize = m_multiGraphPropsForm.getDotSize(m_iIdx, iGraphCount);
                        // The highlight is 1.5 times the curve's dot size, but never below 7.5. A
                        // dot size of 3 gives 7.5, and a size of 6 gives 9.
                        float fDotSize = iCurDotsSize * 1.5f;
                        if (fDotSize < 7.5f)
                        {
                            fDotSize = 7.5f;
                        }
                        myCurve.Symbol.Size = fDotSize;
                    }
                }
            }
            m_zedGraph.AxisChange();
            m_zedGraph.Invalidate();

            // Point indexes match the label arrays, because both fillGraph and repaint keep them
            // in step.
            String strDate = m_dates[iPt];
            String strTime = m_times[iPt];

            // The "date" and "time" labels are looked up in the localized resources.
            m_toolStripDataLabel.Text = m_resourceManager.GetString("date") + ": " + strDate;
            m_toolStripTimeLabel.Text = m_resourceManager.GetString("time") + ": " + strTime;

            m_statusStrip.Refresh();

            return m_resourceManager.GetString("date") + ": " + strDate + "\n" + m_resourceManager.GetString("time") + ": " + strTime + "\n" + str;
        }

        private void MyContextMenuBuilder(ZedGraphControl control, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            // This relies on the fourth item of the built-in ZedGraph menu being its print entry.
            // It is replaced by one that runs printGraph alone, so a single print dialog opens.
            ToolStripItem printItem = new ToolStripMenuItem(menuStrip.Items[3].Text, null, graphPrint_Click);
            menuStrip.Items.RemoveAt(3);
            menuStrip.Items.Insert(3, printItem);

            // A separator is followed by two check items whose state mirrors the current legend
            // and dot flags.
            ToolStripItem myItem = new ToolStripSeparator();
            menuStrip.Items.Add(myItem);

            myItem = new ToolStripMenuItem();
            if (m_bLegendVisible)
            {
                ((ToolStripMenuItem)myItem).Checked = true;
            }
            else
            {
                ((ToolStripMenuItem)myItem).Checked = false;
            }
            myItem.Text = "Показывать легенду";
            myItem.Click -= legendVisible_Click;
            myItem.Click += legendVisible_Click;
            menuStrip.Items.Add(myItem);

            myItem = new ToolStripMenuItem();
            if (m_bDotVisible)
            {
                ((ToolStripMenuItem)myItem).Checked = true;
            }
            else
            {
                ((ToolStripMenuItem)myItem).Checked = false;
            }

            myItem.Text = "Показывать точки";
            myItem.Click -= dotVisible_Click;
            myItem.Click += dotVisible_Click;
            menuStrip.Items.Add(myItem);

            return;
        }

        private void graphPrint_Click(object sender, EventArgs e) {
            printGraph();
        }

        /// <summary>
        /// Uses the ZedGraph control's own PrintDocument and prints only when the dialog returns
        /// OK.
        /// </summary>
        private void printGraph()
        {
            PrintDocument prntDoc = m_zedGraph.PrintDocument;
            if (prntDoc != null)
            {
                DialogResult res;
                PrintDialog dlg = new PrintDialog();
                dlg.Document = prntDoc;
                dlg.UseEXDialog = true;
                res = dlg.ShowDialog();
                if (res == DialogResult.OK)
                {
                    prntDoc.Print();
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Flips the flag and redraws the current set, since repaint reads the flag when building
        /// the pane.
        /// </summary>
        private void legendVisible_Click(object sender, EventArgs e)
        {
            m_bLegendVisible = !m_bLegendVisible;
            repaint(m_iIdx);
        }

        private void dotVisible_Click(object sender, EventArgs e)
        {
            m_bDotVisible = !m_bDotVisible;
            repaint(m_iIdx);
        }

        private void MultiGraphForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The close is cancelled whatever its reason, so the form and its plotted state
            // survive and the same instance can be shown again.
            e.Cancel = true;//это что бы избежать закрытия по Х(по кнопке закрытия)
            this.Visible = false;//скрываем текущую форму
        }
    }
}

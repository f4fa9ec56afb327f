/*
 * Plots one gauge of a process as a curve over text time labels and grows it as new records of the
 * same file arrive. The constructor takes a snapshot of the data array, labels, last filled time
 * and point count. updateData asks DeviceDataHolder for data after that count and time, appends
 * labels and points, and advances both. Closing calls the owner's delegate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace RennoRen
{
    /// <summary>
    /// График одного датчика показанного процесса
    /// </summary>
    public partial class GraphForm : Form
    {
        private String m_strFileName;
        private int m_iGauge;
        /// <summary>
        /// Points plotted so far, the X index of the next point and the start position passed to
        /// formGraphData.
        /// </summary>
        private int m_iCurPointNum;
        private DateTime m_lastDT;
        /// <summary>
        /// Own copy of the labels, which updateData grows and hands to the X axis.
        /// </summary>
        private String[] m_times;
        private removeGraphForm m_removeGraphForm;

        /// <param name="strFileName">файл процесса, заполненного в таблицу</param>
        /// <param name="iGauge">номер датчика в записи (столбец таблицы без даты и времени)</param>
        /// <param name="strName">название графика</param>
        /// <param name="removeMethod">вызывается при закрытии окна</param>
        public GraphForm(String strFileName, int iGauge, String strName, removeGraphForm removeMethod)
        {
            InitializeComponent();

            m_strFileName = strFileName;
            m_iGauge = iGauge;
            m_removeGraphForm = removeMethod;
            Text = strName;

            DeviceDataHolder dataHolder = DeviceDataHolder.getInstance();
            float[,] arrData = dataHolder.getFloatDataArray();
            m_times = (String[])dataHolder.getStringTimeArray().Clone();
            m_lastDT = dataHolder.getLastFilledDT();
            // Rows are points and columns gauges: 120 rows give X 0..119, and the next update
            // starts at 120.
            m_iCurPointNum = arrData.GetLength(0);

            PointPairList data = new PointPairList();
            for (int j = 0; j < m_iCurPointNum; j++)
            {
                addPoint(data, j, arrData[j, iGauge]);
            }

            GraphPane myPane = m_zedGraph.GraphPane;
            myPane.Fill = new Fill(SystemColors.Control);
            myPane.Chart.Fill = new Fill(SystemColors.Control);
            myPane.Title.Text = strName;
            myPane.XAxis.Title.Text = "Время";
            myPane.YAxis.Title.Text = "";
            myPane.Legend.IsVisible = false;
            myPane.XAxis.Type = AxisType.Text;
            myPane.XAxis.Scale.TextLabels = m_times;
            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MajorGrid.IsVisible = true;
            myPane.AddCurve(strName, data, Color.Blue, SymbolType.Circle).Symbol.Fill = new Fill(Color.Blue);

            m_zedGraph.IsShowPointValues = true;
            m_zedGraph.AxisChange();
        }

        // float.MaxValue - обрыв: точка остаётся в списке, но не рисуется
        private static void addPoint(PointPairList data, double dX, float fValue)
        {
            if (fValue == float.MaxValue)
            {
                data.Add(double.MaxValue, double.MaxValue);
            }
            else
            {
                data.Add(dX, fValue);
            }
        }

        /// <summary>
        /// Дописывает в график новые точки файла, считанные с регистратора
        /// </summary>
        public void updateData(String strFileName)
        {
            // Every open graph gets every updated file name, so graphs of other files ignore it.
            if (m_strFileName != strFileName)
            {
                return;
            }
            String[] arrstrTimes;
            String[] arrstrDates;
            DateTime dtLastTime;
            float[] arrData = DeviceDataHolder.getInstance().formGraphData(strFileName, m_iGauge, m_iCurPointNum,
                m_lastDT, out arrstrTimes, out arrstrDates, out dtLastTime);
            // A null array leaves the labels, points and counters untouched.
            if (arrData == null)
            {
                return;
            }
            // With 120 old labels and 5 new ones the array grows to 125, and the new labels fill
            // indices 120..124.
            Array.Resize(ref m_times, m_times.Length + arrstrTimes.Length);
            Array.Copy(arrstrTimes, 0, m_times, m_times.Length - arrstrTimes.Length, arrstrTimes.Length);
            // Array.Resize makes a new array, so the axis must be given it again.
            m_zedGraph.GraphPane.XAxis.Scale.TextLabels = m_times;

            // The single curve added by the constructor; its point list is extended in place.
            PointPairList data = (PointPairList)m_zedGraph.GraphPane.CurveList[0].Points;
            for (int j = 0; j < arrData.Length; j++)
            {
                addPoint(data, j + m_iCurPointNum, arrData[j]);
            }
            m_iCurPointNum += arrData.Length;
            m_lastDT = dtLastTime;
            m_zedGraph.AxisChange();
            m_zedGraph.Invalidate();
        }

        private void GraphForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_removeGraphForm(this);
        }
    }
}

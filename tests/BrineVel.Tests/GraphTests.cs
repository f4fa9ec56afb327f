/*
 * Drives the graph windows of MainForm against a StandIn process whose 100 rows arrive over two
 * downloads. The tests check the curves, how they grow, printing, the case with no sensors, and
 * page settings that are stored and read back. Each test creates the StandIn, then calls
 * shownProcess(), whose download reads from it and whose selection loads the first process. It
 * then opens the multi-graph or a single-sensor graph with button clicks and reads the ZedGraph
 * panes through Ui.field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RennoRen;
using SourceGrid;
using Xunit;
using ZedGraph;

namespace BrineVel.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// Row i holds i, 2i, -i and 3600+i. Column 2 is null at row 7, so every comparison of that
        /// curve also covers a missing point.
        /// </summary>
        private static readonly float?[][] ROWS = Enumerable.Range(0, 100).Select(i => new float?[] { i, 2 * i, i == 7 ? (float?)null : -i, 3600 + i }).ToArray();

        // процесс записывается: первая загрузка даёт 40 точек, вторая - остальные 60
        private static StandIn recording()
        {
            // Removing the Config folder under the startup path first means nothing an earlier
            // test left there, such as saved page settings, reaches this test.
            string strConfig = Application.StartupPath + @"\Config\";
            if (Directory.Exists(strConfig))
            {
                Directory.Delete(strConfig, true);
            }
            return new StandIn(StandIn.process("2015-06-02 10:00:00", Ui.ADAPTERS, Ui.rowsJson(ROWS), 40));
        }

        private static MainForm shownProcess()
        {
            // The download must come first because it fills the list box; selecting index 0 then
            // loads that process into the form.
            MainForm form = Ui.mainForm();
            Ui.download(form);
            Ui.field<ListBox>(form, "m_lbProcesses").SelectedIndex = 0;
            return form;
        }

        private static double[] ys(CurveItem curve)
        {
            // Copies the Y of every point in order, so an equality check also covers the count and
            // order of points.
            return Enumerable.Range(0, curve.Points.Count).Select(i => curve.Points[i].Y).ToArray();
        }

        private static double[] expected(int iColumn, int iCount)
        {
            // A missing value is expected as double.MaxValue in the curve. For column 2 and 40
            // rows that gives 0, -1, ..., -6, MaxValue, -8, ..., -39.
            return ROWS.Take(iCount).Select(row => row[iColumn].HasValue ? (double)row[iColumn].Value : double.MaxValue).ToArray();
        }

        [Fact]
        public void graphsDrawEachSensorAndGrowWithTheDownload()
        {
            using (StandIn standIn = recording())
            using (MainForm form = shownProcess())
            {
                Ui.click(form, "m_btGraphs");
                MultiGraphForm graphs = Ui.field<MultiGraphForm>(form, "m_multiGraphForm");
                GraphPane pane = Ui.field<ZedGraphControl>(graphs, "m_zedGraph").GraphPane;
                // There is one curve for each of the four sensor columns. Curve 2 is checked
                // because its column holds the null.
                Assert.Equal(4, pane.CurveList.Count);
                Assert.Equal(expected(2, 40), ys(pane.CurveList[2]));

                // The second download appends the other 60 rows. pumpUntil keeps the message loop
                // running until the open graph has caught up without being reopened.
                Ui.download(form);
                Ui.pumpUntil(() => pane.CurveList[0].Points.Count == 100);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(expected(i, 100), ys(pane.CurveList[i]));
                }
                // There is one X label for each point, so the labels grow with the curves.
                Assert.Equal(100, pane.XAxis.Scale.TextLabels.Length);

                // Печать из контекстного меню открывает один диалог печати
                ContextMenuStrip menu = Ui.field<ZedGraphControl>(graphs, "m_zedGraph").ContextMenuStrip;
                menu.Show(graphs, Point.Empty);
                int iDialogs = 0;
                // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the
                // message loop of a modal dialog that the click shows. Setting DialogResult closes
                // that dialog, so each dialog is counted only once.
                using (Timer timer = new Timer())
                {
                    timer.Interval = 100;
                    timer.Tick += (sender, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                        if (dialog != null)
                        {
                            iDialogs++;
                            dialog.DialogResult = DialogResult.Cancel;
                        }
                    };
                    timer.Start();
                    // The item is picked by position, so reordering the context menu changes which
                    // command this test runs.
                    menu.Items[3].PerformClick();
                }
                Assert.Equal(1, iDialogs);
            }
        }

        [Fact]
        public void aProcessWithNoSensorsOpensEmptyGraphs()
        {
            // All eight gauges of adapter 1 are 127 and both row lists are empty. The asserts
            // below show that this gives no curve and that the sensor-graph button opens no
            // window.
            string strAdapter = "{\"number\": 1, \"gauges\": [127, 127, 127, 127, 127, 127, 127, 127], \"disabled\": 0}";
            using (StandIn standIn = new StandIn(StandIn.process("2015-06-02 10:00:00", strAdapter, "[], []")))
            using (MainForm form = shownProcess())
            {
                Ui.click(form, "m_btGraphs");
                Ui.click(form, "m_btSensorGraph");
                Assert.Empty(Ui.field<ZedGraphControl>(Ui.field<MultiGraphForm>(form, "m_multiGraphForm"), "m_zedGraph").GraphPane.CurveList);
                Assert.Empty(Ui.field<List<GraphForm>>(form, "m_vGraphForms"));
            }
        }

        [Fact]
        public void sensorGraphShowsItsColumnAndGrowsWithTheDownload()
        {
            using (StandIn standIn = recording())
            using (MainForm form = shownProcess())
            {
                // Sensor 3 is the third sensor column: table column 4 and data column 2, titled
                // Адаптер 33, канал 1 as in the table test of MainFormTests.
                Ui.field<NumericUpDown>(form, "m_nudSensor").Value = 3;
                Ui.click(form, "m_btSensorGraph");
                List<GraphForm> graphForms = Ui.field<List<GraphForm>>(form, "m_vGraphForms");
                GraphForm graph = Assert.Single(graphForms);
                CurveItem curve = Ui.field<ZedGraphControl>(graph, "m_zedGraph").GraphPane.CurveList[0];
                Assert.Equal("Адаптер 33, канал 1", graph.Text);
                Assert.Equal(expected(2, 40), ys(curve));

                Ui.download(form);
                Ui.pumpUntil(() => curve.Points.Count == 100);
                Assert.Equal(expected(2, 100), ys(curve));

                // Closing the window takes it out of the form's list, which is seen here through
                // the same list instance fetched above.
                graph.Close();
                Assert.Empty(graphForms);
            }
        }

        [Fact]
        public void pageSettingsComeBackFromTheirFile()
        {
            using (StandIn standIn = recording())
            using (MainForm form = shownProcess())
            {
                Ui.click(form, "m_btGraphs");
                MultiGraphForm graphs = Ui.field<MultiGraphForm>(form, "m_multiGraphForm");
                MultiGraphPropsForm props = Ui.field<MultiGraphPropsForm>(graphs, "m_multiGraphPropsForm");
                Color custom = Color.FromArgb(0x12, 0x34, 0x56);

                // Unchecking the first check box turns graph 0 off. As a result the pane keeps
                // three curves and isGraphEnabled(0, 0) is later false.
                Ui.clickControl(Ui.field<List<CheckBox>>(props, "m_vCheckBoxes")[0]);
                // The second radio button of the first group puts graph 1 on its own axis, which
                // is the second Y axis counted below.
                Ui.clickControl(Ui.field<List<RadioButton>>(props, "m_vRadioButtons1")[1]);
                // The color is set and the answer is registered before the panel click, because
                // the click does not return until the dialog it opens is answered. Graph 2 then
                // gets this color.
                Ui.field<ColorDialog>(props, "m_colorDialog").Color = custom;
                Ui.answerDialog(dialog => dialog.DialogResult = DialogResult.OK);
                Ui.clickControl(Ui.field<List<Panel>>(props, "m_vPanels")[2]);
                // имя, набранное до выбора формы точек, переживает перестройку страницы
                Ui.field<List<TextBox>>(props, "m_vTextBoxes")[1].Text = "Воздух";
                // Clicking the preview of graph 3 opens the symbols dialog, answered here with
                // Diamond.
                Ui.answerDialog(dialog =>
                {
                    Ui.field<ListBox>(dialog, "m_lbSymbols").SelectedItem = SymbolType.Diamond;
                    dialog.DialogResult = DialogResult.OK;
                });
                Ui.clickControl(Ui.field<List<ZedGraphControl>>(props, "m_vZedGraphs")[3]);
                Ui.field<List<NumericUpDown>>(props, "m_vDotSize")[2].Value = 5;
                Ui.field<TextBox>(props, "m_tbTitle").Text = "Заголовок";
                // Closing stores the settings and repaints the multi-graph pane.
                Ui.click(props, "m_btCloseAndRepaint");

                GraphPane pane = Ui.field<ZedGraphControl>(graphs, "m_zedGraph").GraphPane;
                // Four sensors less the disabled one give 3 curves. The main axis plus the
                // separate axis of graph 1 give 2 Y axes.
                Assert.Equal(3, pane.CurveList.Count);
                Assert.Equal(2, pane.YAxisList.Count);

                // Свойства - модальный диалог: Закрыть и перестроить завершает его, окна снова доступны
                Ui.answerDialog(dialog => Ui.click(dialog, "m_btCloseAndRepaint"));
                // The handler registered just above clicks the close button inside the modal props
                // dialog. Enabled being true afterwards shows that the owner window is usable
                // again.
                Ui.click(graphs, "m_btProps");
                Assert.True(graphs.Enabled);

                // A new props form has none of the edits above in memory, so every value asserted
                // below was read back from the stored settings through fillData and repaint.
                MultiGraphPropsForm loaded = new MultiGraphPropsForm(graphs);
                loaded.fillData(Ui.field<Grid>(form, "m_grid"));
                loaded.repaint("", 0, true);
                Assert.False(loaded.isGraphEnabled(0, 0));
                Assert.True(loaded.isSeparateAxis(0, 1));
                Assert.False(loaded.isSeparateAxis(0, 2));
                Assert.Equal(custom.ToArgb(), loaded.getColor(0, 2).ToArgb());
                Assert.Equal("Воздух", loaded.getGraphName(0, 1));
                Assert.Equal(SymbolType.Diamond, loaded.getSymbolType(0, 3));
                Assert.Equal(5, loaded.getDotSize(0, 2));
                Assert.Equal("Заголовок", Ui.field<TextBox>(loaded, "m_tbTitle").Text);

                // сохранённая форма точек переживает повторное сохранение
                Ui.click(loaded, "m_btCloseAndRepaint");
                // Saving from a form that only loaded the settings must keep the symbol, so a
                // second fresh form still reads Diamond for graph 3.
                loaded = new MultiGraphPropsForm(graphs);
                loaded.fillData(Ui.field<Grid>(form, "m_grid"));
                loaded.repaint("", 0, true);
                Assert.Equal(SymbolType.Diamond, loaded.getSymbolType(0, 3));
            }
        }
    }
}

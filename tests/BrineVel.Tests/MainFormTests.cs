/*
 * Runs MainForm end to end against a StandIn device. The tests cover downloads over USB and GSM, a
 * break during a download, a missing device, a process still recording, the data table, joining
 * processes and deleting them. Each test builds the device's processes with StandIn.process and
 * Ui.rowsJson, presses the form's buttons through Ui, and checks the saved .trm41 files and the
 * list, grid and status bar. A file is named from the process start as yyMMdd_HHmmss, so
 * 2015-06-02 10:00:00 gives 150602_100000.trm41.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RennoRen;
using SourceGrid;
using SourceGrid.Cells;
using Xunit;

namespace BrineVel.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Three rows of four sensor columns. The null in row 1 shows as "..." in the table, and
        /// the last column, 3700, 3500 and 3400, sets the cell colors checked in
        /// theTableShowsTheSelectedProcess.
        /// </summary>
        private static readonly float?[][] ROWS =
        {
            new float?[] { 20.5f, 19.0f, 21.0f, 3700 },
            new float?[] { 20.6f, null, 21.1f, 3500 },
            new float?[] { 20.7f, 19.2f, 21.2f, 3400 }
        };

        // начат 2 июня 2015 10:00:00, каждые 5 минут
        private static string finished()
        {
            return StandIn.process("2015-06-02 10:00:00", Ui.ADAPTERS, Ui.rowsJson(ROWS));
        }

        private static float?[][] manyRows(int iCount)
        {
            // Row i holds i, i + 0.5, -i and 3600 + i, with no missing value.
            return Enumerable.Range(0, iCount).Select(i => new float?[] { i, i + 0.5f, -i, 3600 + i }).ToArray();
        }

        [Fact]
        public void downloadOverUsbSavesEachProcess()
        {
            float?[][] second = manyRows(40);
            // The second process ends at 08:49:30 in the list below, which is 39 steps of 30 s
            // after 08:30:00, unlike the 5-minute steps of the first.
            using (StandIn standIn = new StandIn(finished() + ", " + StandIn.process("2015-06-20 08:30:00", Ui.ADAPTERS, Ui.rowsJson(second), -1, "[0, 30]")))
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);

                // The last argument is true for a finished process; the recording test below
                // passes false.
                Ui.assertProcessFile("150602_100000.trm41", 1, ROWS, true);
                Ui.assertProcessFile("150620_083000.trm41", 3, second, true);
                // Each entry is start - end - length in days. Three rows 5 minutes apart end at
                // 10:10:00, and the 0.0 days are formatted with F1 in the current culture.
                Assert.Equal(new object[]
                {
                    "2 июня 2015, 10:00:00 - 2 июня 2015, 10:10:00 - " + (0.0).ToString("F1") + " сут.",
                    "20 июня 2015, 08:30:00 - 20 июня 2015, 08:49:30 - " + (0.0).ToString("F1") + " сут."
                }, Ui.field<ListBox>(form, "m_lbProcesses").Items.Cast<object>().ToArray());
                ToolStripProgressBar progress = Ui.field<ToolStripProgressBar>(form, "m_tsProgressBar");
                // The maximum is 512 for each process plus 16 for each row: 512 + 48 + 512 + 640 =
                // 1712. The bar is full at the end.
                Assert.Equal(512 + 3 * 16 + 512 + 40 * 16, progress.Maximum);
                Assert.Equal(progress.Maximum, progress.Value);
                Assert.Equal("Logger 2.1 15.06.01", Ui.field<ToolStripStatusLabel>(form, "m_tsVersionLabel").Text);
            }
        }

        [Fact]
        public void downloadOverGsmSavesTheSameFilesAndHangsUp()
        {
            using (StandIn standIn = new StandIn(finished(), strComPath: Path.Combine(Environment.CurrentDirectory, "COM1")))
            using (MainForm form = Ui.mainForm())
            {
                // The GSM button connects m_gsmModem, and the radio button then sends the download
                // through it.
                Ui.click(form, "m_btGSM");
                GSMModem modem = Ui.field<GSMModem>(form, "m_gsmModem");
                Assert.True(modem.isConnectedGSM(), modem.getErrorMessage());
                try
                {
                    Ui.field<RadioButton>(form, "m_rbGSM").Checked = true;
                    Ui.download(form);

                    Ui.assertProcessFile("150602_100000.trm41", 1, ROWS, true);
                    // The modem is still registered after the download, so the download ended the
                    // call without disconnecting the modem.
                    Assert.Equal(1, modem.registration());
                }
                finally
                {
                    // The second click on the GSM button disconnects. It sits in finally so that a
                    // failed assert still leaves the port closed.
                    Ui.click(form, "m_btGSM");
                }
            }
        }

        [Fact]
        public void breakEndsTheDownloadInCloseAndReleasesTheDevice()
        {
            using (StandIn standIn = new StandIn(finished()))
            using (MainForm form = Ui.mainForm())
            {
                // The second click on the same button breaks the download the first click started.
                // The caption returning to Считать данные shows the break has been handled.
                Ui.click(form, "m_btRead");
                Ui.click(form, "m_btRead");
                Ui.pumpUntil(() => Ui.field<Button>(form, "m_btRead").Text == "Считать данные");
                ToolStripStatusLabel status = Ui.field<ToolStripStatusLabel>(form, "m_tsStatusLabel");
                Assert.Equal("Прервано пользователем", status.Text);
                Assert.Equal(Color.Red, status.ForeColor);
                ListBox list = Ui.field<ListBox>(form, "m_lbProcesses");
                Assert.Empty(list.Items);

                // A full download after the break succeeds and lists the process, so the break
                // released the device.
                Ui.download(form);
                Assert.Single(list.Items);
            }
        }

        [Fact]
        public void breakInTheMiddleOfAProcessClosesItsFile()
        {
            using (StandIn standIn = new StandIn(finished()))
            using (MainForm form = Ui.mainForm())
            {
                // Прервать, пока рабочий поток ждёт показа "Чтение данных процесса...": он ещё
                // откроет файл процесса и прочтёт первую часть, затем перейдёт к закрытию
                ToolStripStatusLabel status = Ui.field<ToolStripStatusLabel>(form, "m_tsStatusLabel");
                status.TextChanged += (sender, e) =>
                {
                    if (status.Text == "Чтение данных процесса...")
                    {
                        Ui.click(form, "m_btRead");
                    }
                };
                Ui.download(form);

                Assert.Equal("Прервано пользователем", status.Text);
                // The process whose first part was read before the break is still listed.
                Assert.Single(Ui.field<ListBox>(form, "m_lbProcesses").Items);
            }
        }

        [Fact]
        public void aDownloadWithoutADeviceAsksToCheckTheConnection()
        {
            // With USB_DEVICE_ADDRESS unset and no StandIn, the download finds no device.
            Environment.SetEnvironmentVariable("USB_DEVICE_ADDRESS", null);
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);
                Assert.Equal("Проверьте подключение прибора", Ui.field<ToolStripStatusLabel>(form, "m_tsStatusLabel").Text);
            }
        }

        [Fact]
        public void aRecordingProcessGetsItsNewPagesAndIsClosedOnTheNextDownload()
        {
            float?[][] rows = manyRows(100);
            // 40 of the 100 rows are ready on the first download and the rest on the second.
            using (StandIn standIn = new StandIn(StandIn.process("2015-06-02 10:00:00", Ui.ADAPTERS, Ui.rowsJson(rows), 40)))
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);
                // false: the file of a process that is still recording is checked as not closed.
                Ui.assertProcessFile("150602_100000.trm41", 1, rows.Take(40).ToArray(), false);
                byte[] before = File.ReadAllBytes(DeviceDataHolder.getInstance().getDataAppPath() + "150602_100000.trm41");
                Ui.field<ListBox>(form, "m_lbProcesses").SelectedIndex = 0;
                Grid grid = Ui.field<Grid>(form, "m_grid");
                // The grid has two header rows, so data row 39 is grid row 41, at 10:00 + 39 × 5
                // min = 13:15.
                Assert.Equal("13:15", grid[2 + 39, 1].Value);

                Ui.download(form);
                // таблица показанного процесса дополнена без нового выбора
                Assert.Equal("18:15", grid[2 + 99, 1].Value);
                Ui.assertProcessFile("150602_100000.trm41", 1, rows, true);
                byte[] after = File.ReadAllBytes(DeviceDataHolder.getInstance().getDataAppPath() + "150602_100000.trm41");
                // Past the first 256 bytes, the old file is a prefix of the new one. The saved
                // rows are kept and new ones are appended; only the first 256 bytes may change.
                Assert.Equal(before.Skip(256).ToArray(), after.Skip(256).Take(before.Length - 256).ToArray());
                // последняя точка: 10:00:00 + 99 * 5 минут = 18:15:00
                Assert.Equal(new byte[] { 0, 15, 18, 2, 6, 15 }, after.Skip(18).Take(6).ToArray());
                // The list entry's end moves to 18:15:00 as well.
                Assert.StartsWith("2 июня 2015, 10:00:00 - 2 июня 2015, 18:15:00", (string)Ui.field<ListBox>(form, "m_lbProcesses").Items[0]);
            }
        }

        [Fact]
        public void theTableShowsTheSelectedProcess()
        {
            using (StandIn standIn = new StandIn(finished()))
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);
                Ui.field<ListBox>(form, "m_lbProcesses").SelectedIndex = 0;

                Grid grid = Ui.field<Grid>(form, "m_grid");
                // A date column and a time column, plus one column for each of the four sensors.
                Assert.Equal(6, grid.ColumnsCount);
                Assert.Equal(new object[] { "Дата", "Время", "Адаптер 01, канал 1", "Адаптер 01, канал 2", "Адаптер 33, канал 1", "Адаптер 33, канал 8" },
                    Enumerable.Range(0, 6).Select(c => grid[0, c].Value).ToArray());
                // Row 1 holds units: temperature for the first sensor column and voltage for the
                // last.
                Assert.Equal("Температура, °C", grid[1, 2].Value);
                Assert.Equal("Напряжение, В", grid[1, 5].Value);
                // Grid row 3 is data row 1 after the two header rows: 10:00 + 5 min = 10:05,
                // values with three decimals, and "..." for the missing value.
                Assert.Equal(new object[] { "2.6.2015", "10:05", 20.6f.ToString("F03"), "...", 21.1f.ToString("F03"), 3500f.ToString("F03") },
                    Enumerable.Range(0, 6).Select(c => grid[3, c].Value).ToArray());
                // The last column's cells go Control, Orange, Red as its value falls from 3700 to
                // 3500 to 3400. The temperature cell grid[4, 4] keeps Control.
                Assert.Equal(new[] { SystemColors.Control, Color.Orange, Color.Red }, Enumerable.Range(2, 3).Select(r => grid[r, 5].View.BackColor).ToArray());
                Assert.Equal(SystemColors.Control, grid[4, 4].View.BackColor);
                Assert.Equal("Адаптер 33: " + (180 * 5.0f / 255.0f).ToString("f02") + " В.\n\r", Ui.field<Label>(form, "m_lbBattery").Text);
            }
        }

        [Fact]
        public void joinAppendsTheLaterProcessToTheEarlier()
        {
            // StandIn lists the later process first, but the joined file still takes the start of
            // the earlier one.
            float?[][] later = manyRows(2);
            // первый кончается 1 января 2016 00:09:59, второй начат в 00:30:00
            using (StandIn standIn = new StandIn(StandIn.process("2016-01-01 00:30:00", Ui.ADAPTERS, Ui.rowsJson(later)) + ", "
                + StandIn.process("2015-12-31 23:59:59", Ui.ADAPTERS, Ui.rowsJson(ROWS))))
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);
                ListBox list = Ui.field<ListBox>(form, "m_lbProcesses");
                list.SetSelected(0, true);
                list.SetSelected(1, true);
                Ui.click(form, "m_btConcat");

                // The joined process is a third entry, next to the two it was built from.
                Assert.Equal(3, list.Items.Count);
                Ui.assertProcessFile("160101_000000.trm41", 3, ROWS.Concat(later).ToArray(), true);
                byte[] data = File.ReadAllBytes(DeviceDataHolder.getInstance().getDataAppPath() + "160101_000000.trm41");
                // начало - как у первого, конец - его конец плюс две точки по 5 минут
                Assert.Equal(new byte[] { 59, 59, 23, 31, 12, 15, 59, 19, 0, 1, 1, 16 }, data.Skip(12).Take(12).ToArray());
            }
        }

        [Fact]
        public void deleteRemovesTheSelectedFiles()
        {
            using (StandIn standIn = new StandIn(finished() + ", " + StandIn.process("2015-06-20 08:30:00", Ui.ADAPTERS, Ui.rowsJson(ROWS))))
            using (MainForm form = Ui.mainForm())
            {
                Ui.download(form);
                ListBox list = Ui.field<ListBox>(form, "m_lbProcesses");
                list.SetSelected(0, true);
                Ui.click(form, "m_btDelete");

                // Only the selected first file is removed. The second file stays and becomes entry
                // 0 of DeviceDataHolder's file list.
                Assert.False(File.Exists(DeviceDataHolder.getInstance().getDataAppPath() + "150602_100000.trm41"));
                Assert.True(File.Exists(DeviceDataHolder.getInstance().getDataAppPath() + "150620_083000.trm41"));
                Assert.Single(list.Items);
                Assert.Equal("150620_083000.trm41", DeviceDataHolder.getInstance().getProcFileName(0));
            }
        }
    }
}

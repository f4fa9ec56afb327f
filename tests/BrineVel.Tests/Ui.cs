using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RennoRen;
using Xunit;

namespace BrineVel.Tests
{
    /// <summary>
    /// Drives the windows as a user would: their buttons' Click handlers, the message loop pumped
    /// on the test's thread.
    /// </summary>
    static class Ui
    {
        // Adapter 01 with two thermometers; radio adapter 0x33 (AdNum 0xB3) with a thermometer and its charge in mV
        public const string ADAPTERS = "{\"number\": 1, \"gauges\": [0, 0, 127, 127, 127, 127, 127, 127], \"disabled\": 0},"
            + " {\"number\": 179, \"gauges\": [0, 127, 127, 127, 127, 127, 127, 84], \"disabled\": 0}";

        public static void pumpUntil(Func<bool> done, int iTimeoutMs = 120000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(iTimeoutMs);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T field<T>(object owner, string strName)
        {
            return (T)owner.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void click(object owner, string strButton)
        {
            clickControl(field<Control>(owner, strButton));
        }

        public static void clickControl(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Answers the next modal dialog that opens on this thread.
        /// </summary>
        public static void answerDialog(Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog != null)
                {
                    timer.Dispose();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// A main window, hidden, with an empty Data folder.
        /// </summary>
        public static MainForm mainForm()
        {
            string strData = DeviceDataHolder.getInstance().getDataAppPath();
            if (Directory.Exists(strData))
            {
                Directory.Delete(strData, true);
            }
            MainForm form = new MainForm();
            Assert.NotEqual(IntPtr.Zero, form.Handle);
            return form;
        }

        /// <summary>
        /// Считать данные, then wait until the download has ended.
        /// </summary>
        public static void download(MainForm form)
        {
            click(form, "m_btRead");
            pumpUntil(() => field<Button>(form, "m_btRead").Text == "Считать данные");
        }

        public static string rowsJson(float?[][] rows)
        {
            return string.Join(", ", rows.Select(row => "[" + string.Join(", ", row.Select(v =>
                v.HasValue ? v.Value.ToString("R", CultureInfo.InvariantCulture) : "null")) + "]"));
        }

        /// <summary>
        /// A saved process file: header page, the sensor types of ADAPTERS, the rows as floats.
        /// </summary>
        public static void assertProcessFile(string strFileName, int iHeaderPage, float?[][] rows, bool bFinished)
        {
            byte[] data = File.ReadAllBytes(DeviceDataHolder.getInstance().getDataAppPath() + strFileName);
            Assert.Equal(512 + rows.Length * rows[0].Length * 4, data.Length);
            Assert.Equal((uint)iHeaderPage, BitConverter.ToUInt32(data, 4));
            Assert.Equal(bFinished ? (uint)rows.Length : uint.MaxValue, BitConverter.ToUInt32(data, 8));
            Assert.Equal((ushort)rows[0].Length, BitConverter.ToUInt16(data, 24));
            Assert.Equal(new byte[] { 1, 0xB3, 0xFF }, data.Skip(29).Take(3).ToArray());
            Assert.Equal(new byte[] { 0, 0, 127, 127, 127, 127, 127, 127, 0, 127, 127, 127, 127, 127, 127, 84, 127 },
                data.Skip(256).Take(17).ToArray());
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    uint expected = rows[i][j].HasValue ? BitConverter.ToUInt32(BitConverter.GetBytes(rows[i][j].Value), 0) : uint.MaxValue;
                    Assert.Equal(expected, BitConverter.ToUInt32(data, 512 + (i * rows[i].Length + j) * 4));
                }
            }
        }
    }
}

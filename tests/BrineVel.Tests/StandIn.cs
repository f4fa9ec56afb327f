/*
 * Starts the Python logger stub against a JSON content file that the test builds, and points the
 * code under test at the stub's USB port through an environment variable. The constructor writes
 * the file, launches the stub and blocks until the stub's first output line reports the port.
 * Dispose undoes these steps in reverse: it clears the variable, stops the process and deletes
 * both files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BrineVel.Tests
{
    /// <summary>
    /// The logger stand-in (stubs/logger/logger.py) serving a content file of the test's own: USB
    /// through USB_DEVICE_ADDRESS, the GSM modem linked at ComPath.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        public const string PHONE = "89001234567";

        private readonly Process m_process;
        private readonly string m_strContentPath = Path.GetTempFileName();

        public string ComPath { get; private set; }

        public StandIn(string strProcesses, string strModem = "\"pin\": \"\", \"csq\": 23", string strComPath = null)
        {
            // The file must be written before the stub starts, because the stub gets only its
            // path. strModem is spliced inside the modem object, so it must be comma-separated
            // JSON members.
            File.WriteAllText(m_strContentPath, "{\"version\": \"Logger 2.1 15.06.01\", \"card_size\": 1048576, \"battery\": [204, 180],"
                + " \"modem\": {\"model\": \"SIMCOM_SIM600\", \"phone\": \"" + PHONE + "\", \"creg\": 1, \"balance\": \"Баланс: 150.20 р.\", "
                + strModem + "}, \"processes\": [" + strProcesses + "]}");
            // A fresh GUID gives each default path its own name.
            ComPath = strComPath ?? Path.Combine(Path.GetTempPath(), "COM-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(findRoot(), "stubs", "logger", "logger.py")
                + "\" \"" + m_strContentPath + "\" --com \"" + ComPath + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            m_process = Process.Start(info);
            // The stub's first output line must contain "usb=" and digits. If the stream ends
            // first, ReadLine's null becomes an empty string, so the match fails and the
            // constructor throws.
            Match ready = Regex.Match(m_process.StandardOutput.ReadLine() ?? "", @"usb=(\d+)");
            if (!ready.Success)
            {
                throw new InvalidOperationException("the logger stand-in did not start");
            }
            Environment.SetEnvironmentVariable("USB_DEVICE_ADDRESS", "127.0.0.1:" + ready.Groups[1].Value);
        }

        /// <summary>
        /// A process of the content file: adapters as JSON, rows as JSON, and "shown" when it still records.
        /// </summary>
        public static string process(string strStart, string strAdapters, string strRows, int iShown = -1, string strPeriod = "[1, 5]")
        {
            // With iShown 3 the object ends with , "shown": 3. The default of -1 leaves the key
            // out.
            return "{\"start\": \"" + strStart + "\", \"period\": " + strPeriod + ", \"adapters\": [" + strAdapters + "], \"rows\": ["
                + strRows + "]" + (iShown >= 0 ? ", \"shown\": " + iShown : "") + "}";
        }

        public static string findRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories from the test binary's folder until one holds
            // stubs/logger.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "logger")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("USB_DEVICE_ADDRESS", null);
            // The process may already have exited on its own, so it is killed only while still
            // running, then awaited before its files are removed.
            if (!m_process.HasExited)
            {
                m_process.Kill();
            }
            m_process.WaitForExit();
            File.Delete(m_strContentPath);
            File.Delete(ComPath);
        }
    }
}

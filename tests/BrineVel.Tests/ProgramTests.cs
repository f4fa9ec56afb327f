/*
 * Checks that Program.initLog sends Info messages to BrineVel\log.txt under the user's application
 * data and drops Debug messages. The GUID in each message keeps older lines of the same log from
 * matching. The assembly attribute below makes all test classes here run one at a time, because
 * they share singletons, static settings, files and the StandIn device.
 */
using System;
using System.IO;
using RennoRen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrineVel.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void startUpLogsToTheFileAtTheSettingsLevel()
        {
            Program.initLog();
            string strInfo = "info " + Guid.NewGuid();
            string strDebug = "debug " + Guid.NewGuid();
            Logger.log.Info(strInfo);
            Logger.log.Debug(strDebug);

            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BrineVel\\log.txt";
            // FileShare.ReadWrite lets the file be read while it is still open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string strLog = reader.ReadToEnd();
                Assert.Contains(strInfo, strLog);
                Assert.DoesNotContain(strDebug, strLog);
            }
        }
    }
}

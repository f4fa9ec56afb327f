/*
 * Checks GSMModem and GSMSerialHandler against a StandIn modem reached through its ComPath. The
 * tests cover PIN entry, registration and signal level, the balance text, a failed dial, header
 * reads with retries and a user break, and the CRC helpers. connect() configures and connects a
 * modem, asserting success with the modem's own error text. Each test disconnects with
 * connectGSMOff in finally, so this runs even when an assert fails. GSMSerialHandler is one shared
 * instance from getInstance, so each test calls initialize with its own modem before open.
 */
using System;
using System.IO.Ports;
using RennoRen;
using Xunit;

namespace BrineVel.Tests
{
    public class GsmTests
    {
        /// <summary>
        /// strPhone defaults to StandIn.PHONE. A different number makes the dial fail, as
        /// aWrongNumberFailsTheOpenWithNoCarrier shows.
        /// </summary>
        private static GSMModem connect(StandIn standIn, string strPhone = StandIn.PHONE)
        {
            GSMSettings settings = new GSMSettings();
            settings.strComNum = standIn.ComPath;
            settings.strComSpeed = "9600";
            settings.strModemName = "Novacom GNS-60iU";
            settings.strTelephoneNum = strPhone;
            settings.strBalanceCode = "*100#";
            GSMModem modem = new GSMModem(new SerialPort(), settings);
            modem.setPinCodeEnterCallback(() => "1234");
            modem.setConnectToZaldarexCallback(() => false);
            Assert.True(modem.connectGSM(), modem.getErrorMessage());
            return modem;
        }

        [Fact]
        public void connectAsksThePinThroughTheCallback()
        {
            using (StandIn standIn = new StandIn("", "\"pin\": \"1234\", \"csq\": 23"))
            {
                int iAsked = 0;
                GSMSettings settings = new GSMSettings();
                settings.strComNum = standIn.ComPath;
                settings.strComSpeed = "9600";
                settings.strModemName = "Novacom GNS-60iU";
                GSMModem modem = new GSMModem(new SerialPort(), settings);
                // The first call returns the wrong 0000 and later calls return 1234. An iAsked of
                // 2 therefore shows the modem asked again after the first PIN instead of failing.
                modem.setPinCodeEnterCallback(() => ++iAsked == 1 ? "0000" : "1234");
                try
                {
                    Assert.True(modem.connectGSM(), modem.getErrorMessage());
                    Assert.Equal(2, iAsked);
                    Assert.True(modem.isConnectedGSM());
                }
                finally
                {
                    modem.connectGSMOff();
                }
            }
        }

        [Theory]
        [InlineData(23, GSMModem.GSMState.CELL3)]
        [InlineData(7, GSMModem.GSMState.CELL1)]
        public void registrationAndSignalLevel(int iRssi, GSMModem.GSMState level)
        {
            using (StandIn standIn = new StandIn("", "\"pin\": \"\", \"csq\": " + iRssi))
            {
                GSMModem modem = connect(standIn);
                try
                {
                    // registration() gives 1 while connected, and checkGSMLevel maps csq 23 to
                    // CELL3 and csq 7 to CELL1.
                    Assert.Equal(1, modem.registration());
                    Assert.Equal(level, modem.checkGSMLevel());
                }
                finally
                {
                    modem.connectGSMOff();
                }
                // After connectGSMOff, the same modem's registration() gives -2.
                Assert.Equal(-2, modem.registration());
            }
        }

        [Fact]
        public void balanceIsDecodedFromUcs2()
        {
            using (StandIn standIn = new StandIn(""))
            {
                GSMModem modem = connect(standIn);
                try
                {
                    // The expected text is the decoded reply to the *100# balance code set in
                    // connect().
                    Assert.Equal("Баланс: 150.20 р.", modem.getBalance());
                }
                finally
                {
                    modem.connectGSMOff();
                }
            }
        }

        [Fact]
        public void aWrongNumberFailsTheOpenWithNoCarrier()
        {
            using (StandIn standIn = new StandIn(""))
            {
                GSMModem modem = connect(standIn, "89000000000");
                GSMSerialHandler handler = GSMSerialHandler.getInstance();
                handler.initialize(modem);
                handler.setBreakEventHandler(() => false);
                try
                {
                    SerialDriverException ex = Assert.Throws<SerialDriverException>(() => handler.open());
                    Assert.Equal("NO CARRIER", ex.Message);
                    Assert.True(ex.isInitDriverException());
                }
                finally
                {
                    modem.connectGSMOff();
                }
            }
        }

        [Fact]
        public void aShortHeaderReplyAndABreakEndInTheirOwnErrors()
        {
            using (StandIn standIn = new StandIn(StandIn.process("2015-06-02 10:00:00", Ui.ADAPTERS, "[1, 2, 3, 4]")))
            {
                GSMModem modem = connect(standIn);
                GSMSerialHandler handler = GSMSerialHandler.getInstance();
                handler.initialize(modem);
                bool bBreak = false;
                handler.setBreakEventHandler(() => bBreak);
                // MAX_ATTEMPT is static and shared by every handler, so it is saved here and
                // restored in finally. The value 2 limits the retries of the failing page-0 read.
                int iAttempts = GSMSerialHandler.MAX_ATTEMPT;
                GSMSerialHandler.MAX_ATTEMPT = 2;
                try
                {
                    Assert.Equal(SerialHandlerStatus.RdVersion, handler.open());
                    // на странице 0 процесса нет: ответ с размером 0 читается целиком вместе со
                    // страницей и не сбивает следующий
                    SerialDriverException ex = Assert.Throws<SerialDriverException>(() => handler.readProcHeader(0));
                    Assert.Equal("размер данных меньше 512 байт, а именно: 0", ex.Message);
                    // Page 1 reads normally right after the failure, and the value at offset 4 of
                    // the read buffer is 1.
                    Assert.Equal(SerialHandlerStatus.RdProcPart, handler.readProcHeader(1));
                    Assert.Equal(1u, NumericUtils.arrayToInt(handler.getReadedDataBuffer(), 4));

                    // The lambda reads bBreak each time it is asked, so setting it now makes the
                    // next call, readParams, stop with the break message.
                    bBreak = true;
                    ex = Assert.Throws<SerialDriverException>(() => handler.readParams(1));
                    Assert.Equal("Прерванно пользователем!", ex.Message);
                }
                finally
                {
                    GSMSerialHandler.MAX_ATTEMPT = iAttempts;
                    // The handler is closed before the modem is disconnected, and both steps run
                    // even after a throw.
                    handler.close();
                    modem.connectGSMOff();
                }
            }
        }

        [Fact]
        public void checkCRCRunsOverTheRequestThenTheReply()
        {
            // addCRC(buffer, n) writes the CRC of the first n bytes into the two bytes after them,
            // as the use of both[7] and both[8] below shows.
            byte[] request = { 0x17, 0xE8, 0, 0 };
            GSMModem.addCRC(request, 2);
            byte[] reply = { 1, 2, 3, 4, 5, 0, 0 };
            // both holds the two request bytes followed by the five reply bytes. Its CRC is
            // therefore the one checkCRC must find at the end of the reply.
            byte[] both = { 0x17, 0xE8, 1, 2, 3, 4, 5, 0, 0 };
            GSMModem.addCRC(both, 7);
            reply[5] = both[7];
            reply[6] = both[8];

            Assert.True(GSMModem.checkCRC(request, 2, reply, reply.Length));
            // Flipping one bit in the reply body must make the same check fail.
            reply[2] ^= 0x10;
            Assert.False(GSMModem.checkCRC(request, 2, reply, reply.Length));
        }
    }
}

/*
 * Drives a GSM modem over a serial port with text AT commands. It opens and configures the port,
 * resets and identifies the modem, and answers a SIM PIN request through a caller-supplied
 * callback. Once connected it can report network registration and signal level, dial a data call
 * and hang it up, and fetch a balance through a USSD request. Three flags gate the order of use:
 * connectGSM must succeed before registration or connectToZaldarex will act, and
 * disconnectZaldarex only hangs up after a successful dial. Two static routines compute and check
 * a 16-bit checksum for data frames.
 */
using System;
using System.IO.Ports;

namespace RennoRen
{
    /// <summary>
    /// Most replies are checked at fixed offsets from index 2, because with echo off (ATE0) the
    /// modem starts each answer with "\r\n".
    /// </summary>
    public class GSMModem
    {
        public enum GSMState
        {
            DISCONNECTED,
            CONNECTED,
            NOT_REGISTERED,
            MREGISTERED,
            SEARCHING_CELL,
            DENIDED,
            ROUMING,
            CELL1,
            CELL2,
            CELL3,
            CELL4
        }

        /// <summary>
        /// Both result codes are matched by substring search in connectToZaldarex. Their lengths, 7
        /// and 10, are the minimum reply lengths tested there.
        /// </summary>
        private const string CONNECT = "CONNECT";
        private const string NO_CONNECT = "NO CARRIER";

        /// <summary>
        /// Display names compared against m_settings.strModemName. They choose the flow-control
        /// command, the expected AT+CGMM reply and the PIN syntax.
        /// </summary>
        private const string TELEOFIS_MODEM_NAME = "TELEOFIS RX101-R4";
        private const string NOVACOM_MODEM_NAME = "Novacom GNS-60iU";

        private SerialPort m_serialPort;
        private GSMSettings m_settings;
        /// <summary>
        /// Last failure text for the UI, read through getErrorMessage. openComPort and
        /// checkTypeModem reset it to null; connectGSM and connectToZaldarex's callers rely on it
        /// after a false result.
        /// </summary>
        private string m_strErrorMesage;

        /// <summary>
        /// Assigned with '=' by the setters, so each setter replaces any earlier handler. Both are
        /// invoked without a null check, so they must be set before connectGSM asks for a PIN or
        /// connectToZaldarex starts dialling.
        /// </summary>
        private event CallbackEventHandler m_pinCodeEnter;
        private event IsBreakEventHandler m_isBreakConnect;

        /// <summary>
        /// Set by connectGSM and cleared by connectGSMOff. Required by registration,
        /// connectToZaldarex.
        /// </summary>
        private bool m_bConnectedGSM = false;
        /// <summary>
        /// m_bConnectedZaldarex is true between a CONNECT reply and a successful hang-up.
        /// m_bConnectingToZaldarex is true only while dialling; either one makes registration
        /// return -2, so no AT command is written into a live or pending data call.
        /// </summary>
        private bool m_bConnectedZaldarex = false;
        private bool m_bConnectingToZaldarex = false;

        /// <summary>
        /// Big-endian UTF-16 with byte-order-mark handling, used by getBalance to turn the
        /// hex-coded USSD payload back into text.
        /// </summary>
        private System.Text.UnicodeEncoding m_unicode = new System.Text.UnicodeEncoding(true, true);

        /// <summary>
        /// The port is kept as given and is not opened here; connectGSM opens it on first use.
        /// </summary>
        public GSMModem(SerialPort sp, GSMSettings settings)
        {
            m_serialPort = sp;
            m_settings = settings;
        }

        public bool isConnectedGSM()
        {
            return m_bConnectedGSM;
        }


        public void setSettings(GSMSettings settings)
        {
            m_settings = settings;
        }

        public void setPinCodeEnterCallback(CallbackEventHandler handler)
        {
            m_pinCodeEnter = handler;
        }

        public void setConnectToZaldarexCallback(IsBreakEventHandler handler)
        {
            m_isBreakConnect = handler;
        }

        /// <summary>
        /// Applies no parity and one stop bit, then the port name and speed from the settings, then
        /// opens. A non-numeric speed or a busy port throws; the exception is logged and its
        /// message kept for getErrorMessage, and false is returned.
        /// </summary>
        private bool openComPort()
        {
            bool bRet = true;
            m_strErrorMesage = null;

            try
            {
                m_serialPort.Parity = Parity.None;
                m_serialPort.StopBits = StopBits.One;
                m_serialPort.PortName = m_settings.strComNum;
                m_serialPort.BaudRate = Convert.ToInt32(m_settings.strComSpeed);
                m_serialPort.Open();
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                Logger.log.Error(ex.StackTrace);
                m_strErrorMesage = ex.Message;
                bRet = false;
            }
            return bRet;
        }

        public string getErrorMessage()
        {
            return m_strErrorMesage;
        }

        /// <summary>
        /// Common write-wait-read step for AT commands. Whatever was already waiting is read and
        /// discarded first, so the returned text only holds what arrived during the wait. The reply
        /// is returned raw, without parsing; each caller tests fixed offsets in it. A modem slower
        /// than 'wait' ms gives a partial or empty reply.
        /// </summary>
        public string sendATCommand(string command, int wait, bool bCRLF)
        {
            string strRet = m_serialPort.ReadExisting();  // clear port

            m_serialPort.Write(command);
            if (bCRLF)
            {
                m_serialPort.Write("\r\n");
            }
            
            DebugLogger.log("Отправлено:  " + command);
            Logger.log.Debug("Отправлено:  " + command);

            System.Threading.Thread.Sleep(wait);

            strRet = m_serialPort.ReadExisting();   // reply from modem

            string strLog = cutRNWrap(strRet);
            DebugLogger.log("Принято:  " + strLog);
            Logger.log.Debug("Принято:  " + strLog);

            return strRet;
        }

        /// <summary>
        /// Only used to make replies readable in the logs. Example: "\r\n+CSQ: 7,0\r\n\r\nOK\r\n"
        /// loses its outer CRLF pairs, and the inner pair becomes a space each, giving "+CSQ: 7,0
        /// OK".
        /// </summary>
        private string cutRNWrap(string strValue)
        {
            string strRet = (string)strValue.Clone();

            if (strRet.StartsWith("\r\n"))
            {
                strRet = strRet.Substring(2, strRet.Length - 2);
            }
            if (strRet.EndsWith("\r\n"))
            {
                strRet = strRet.Substring(0, strRet.Length - 2);
            }
            strRet = strRet.Replace("\r\n", " ");
            return strRet;
        }

        /// <summary>
        /// Sends AT+CGMM and compares the model text after the leading "\r\n" with the one expected
        /// for the configured modem name. For the Novacom setting it needs 13 characters at index
        /// 2, so the reply must be at least 15 long. An unknown modem name never passes; a message
        /// with the raw reply is set only when the modem answered something.
        /// </summary>
        private bool checkTypeModem()
        {  // this modem
            bool bRet = false;
            m_strErrorMesage = null;

            string strRet = sendATCommand("AT+CGMM", 500, true);
            switch (m_settings.strModemName)
            {
                case NOVACOM_MODEM_NAME:
                    if ((strRet.Length >= 15) && (strRet.Substring(2, 13) == "SIMCOM_SIM600"))
                    {
                        bRet = true;
                    }
                    break;

                case TELEOFIS_MODEM_NAME:
                    if ((strRet.Length >= 12) && (strRet.Substring(2, 10) == "GL868-DUAL"))
                    {
                        bRet = true;
                    }
                    break;

                default:
                    if (strRet.Length > 0)
                    {
                        m_strErrorMesage = "Неизвестный тип модема. Ответ от модема: " + strRet;
                    }
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Opens the port if needed. It then sends reset, echo-off and flow-control commands, with
        /// their replies ignored, and checks the model. It loops on AT+CPIN? until the SIM is
        /// ready. If a PIN is rejected, the loop asks again and the callback is called again, so
        /// the user can retry until they cancel with an empty string. Any failure after the port
        /// opens closes it and returns false. Only success sets m_bConnectedGSM.
        /// </summary>
        public bool connectGSM()
        {
            try
            {
                if (!m_serialPort.IsOpen)
                {
                    if (!openComPort())
                    {
                        m_bConnectedZaldarex = false;
                        return false;
                    }
                }

                // create connection to the modem and chech his
                sendATCommand("ATZ", 100, true);     //ATZ - общий сброс режимов и восстановление всех сохраненных настроек
                // Echo must be off before any reply is parsed, since the offset checks assume the
                // reply does not start with the echoed command.
                sendATCommand("ATE0", 100, true);    //ATE0 - интерактивный режим эхо отключен

                if ((m_settings.strModemName == NOVACOM_MODEM_NAME) || (m_settings.strModemName == TELEOFIS_MODEM_NAME))
                {
                    sendATCommand("AT+IFC=0,0", 100, true);      //AT+IFC - выбор режима управления потоком данных без управления потоком данных
                }
                else
                {
                    sendATCommand("AT\\Q0", 100, true);     // AT\Q0 - выбор режима управления потоком данных без управления потоком данных
                }
                // A null message after a failed check means the modem sent nothing or the wrong
                // model, so a generic "not found" text is supplied.
                if (!checkTypeModem())
                {
                    m_serialPort.Close();
                    if (m_strErrorMesage == null)
                    {
                        m_strErrorMesage = "GSM модем не найден";
                    }
                    return false;
                }

                while (true)
                {   // enter PIN-code
                    string strRet = sendATCommand("AT+CPIN?", 100, true);   //AT+CPIN - запрос PIN кода
                    // "\r\n+CPIN: SIM PIN" is 16 characters, hence the length guard before taking
                    // 14 characters from index 2.
                    if ((strRet.Length >= 16) && (strRet.Substring(2, 14) == "+CPIN: SIM PIN"))
                    {   // request PIN code

                        string strPIN = m_pinCodeEnter();
                        if (strPIN.Length == 0)
                        {   // user cancell enter
                            m_serialPort.Close();
                            m_strErrorMesage = "GSM is disconnected";
                            return false;
                        }

                        if (m_settings.strModemName == NOVACOM_MODEM_NAME)
                        {   // this modem
                            strRet = sendATCommand("AT+CPIN=\"" + strPIN + "\"", 2000, true);
                            // Success here means the whole block "+CPIN: READY\r\n\r\nOK" after
                            // the leading CRLF, 18 characters. The 2000 ms wait gives the SIM time
                            // to unlock.
                            if ((strRet.Length >= 20) && (strRet.Substring(2, 18) == "+CPIN: READY\r\n\r\nOK"))
                            {
                                break; // Ok PIN-code enter
                            }
                        }
                        else
                        {   // Teleofis's modem
                            // For the other modem the PIN is sent unquoted, and success is a reply
                            // that begins with "OK" at index 0, not after a CRLF.
                            strRet = sendATCommand("AT+CPIN=" + strPIN, 1000, true); //AT+CPIN - ввод PIN кода
                            if ((strRet.Length >= 2) && (strRet.Substring(0, 2) == "OK"))
                            {
                                break; // Ok PIN-code enter
                            }
                        }
                    }
                    else if ((strRet.Length >= 14) && (strRet.Substring(2, 12) == "+CPIN: READY"))
                    {   // Ok, PIN-code not require
                        break;
                    }
                    else
                    {   // unknonw error
                        m_strErrorMesage = "After request input PIN code the modem returned unknown reply.\n\n." + strRet + "\n\nThe connection is break.";
                        m_serialPort.Close();
                        return false;
                    }
                }
                m_bConnectedGSM = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                Logger.log.Error(ex.StackTrace);
                m_strErrorMesage = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Reports the registration status digit from AT+CREG?. Example: "\r\n+CREG: 0,1" has the
        /// "+CREG: " prefix at indices 2-8, '0' at 9, ',' at 10 and '1' at 11. Subtracting '0' from
        /// that character's code gives 1. Only one digit is read. -1 means an unrecognised reply.
        /// -2 means GSM is not connected or a data call is up or being dialled.
        /// </summary>
        public int registration()
        {
            if (m_bConnectedGSM && !m_bConnectedZaldarex && !m_bConnectingToZaldarex)
            {
                int iRegStatus = -1;
                string strRet = sendATCommand("AT+CREG?", 500, true);   // AT+CREG - проверка регистрации в сети
                if ((strRet.Length >= 9) && (strRet.Substring(2, 7) == "+CREG: "))
                {
                    iRegStatus = (Convert.ToInt32(strRet[11]) - '0');
                    return iRegStatus;
                }
                else
                {   // unknow error
                    return -1;
                }
            }
            else
            {   // try execute then GSM not connected
                return -2;
            }
        }

        // return {SEARCHING_CELL, CELL1, CELL2, CELL3, CELL4}

        public GSMState checkGSMLevel()
        {
            string strRet = sendATCommand("AT+CSQ", 500, true);  //AT+CSQ - запрос уровня сигнала
            if ((strRet.Length >= 8) && (strRet.Substring(2, 6) == "+CSQ: "))
            {
                // The RSSI runs from index 8 up to the comma, so "+CSQ: 7,0" gives 7 and
                // "+CSQ: 23,0" gives 23. 99 (unknown) falls into the > 31 branch.
                int iRSSI = Convert.ToInt32(strRet.Substring(8, strRet.IndexOf(',', 8) - 8));
                // RSSI 0-31 is the valid range: 26-31 gives CELL4, 20-25 CELL3, 14-19 CELL2, 5-13
                // CELL1, and 0-4 is treated as no usable cell. Any reply without the "+CSQ: "
                // prefix also yields SEARCHING_CELL.
                if (iRSSI > 31)
                {
                    return GSMState.SEARCHING_CELL;
                }
                else if (iRSSI >= 26)
                {
                    return GSMState.CELL4;
                }
                else if (iRSSI >= 20)
                {
                    return GSMState.CELL3;
                }
                else if (iRSSI >= 14)
                {
                    return GSMState.CELL2;
                }
                else if (iRSSI >= 5)
                {
                    return GSMState.CELL1;
                }
                else if (iRSSI <= 4)
                {
                    return GSMState.SEARCHING_CELL;
                }
            }
            return GSMState.SEARCHING_CELL;
        }

        /// <summary>
        /// Dials settings.strTelephoneNum and waits for the remote modem. Failures are reported
        /// through ex[0], so the caller must pass an array with at least one element. The
        /// connecting flag is set for the whole attempt and cleared on every exit path. On success
        /// m_bConnectedZaldarex becomes true and the port carries call data, not AT replies.
        /// </summary>
        public bool connectToZaldarex(SerialDriverException[] ex)
        {
            m_bConnectingToZaldarex = true;

            if (m_bConnectedGSM)
            {
                // Written directly instead of through sendATCommand, because the reply to ATD can
                // take many seconds and is polled below.
                string telCall = "ATD" + m_settings.strTelephoneNum + "\r\n";  // ATD - звонок

                string strClear = m_serialPort.ReadExisting(); // clear serial port - no write to log

                m_serialPort.Write(telCall);
                DebugLogger.log("Отправлено: " + telCall);
                Logger.log.Debug("Отправлено: " + telCall);

                int iCount = 0;
                // Up to 15 rounds of 100 × 50 ms, so 5 s each and at most 75 s in all. Input is
                // read only once per round. The break callback is polled every 50 ms, so a cancel
                // takes effect within about 50 ms and leaves the dial without sending ATH.
                while (iCount < 15)
                {
                    int i = 0;
                    while (i < 100)
                    {   // wait answer 5 sec
                        System.Threading.Thread.Sleep(50);
                        if (m_isBreakConnect())
                        {
                            m_bConnectingToZaldarex = false;
                            return false; // user cancell connect
                        }
                        i++;
                    }
                    string str = m_serialPort.ReadExisting();
                    DebugLogger.log("Принято: " + str);
                    Logger.log.Debug("Принято: " + str);

                    // CONNECT is searched first. Text from one read that has neither result code
                    // is dropped, and the next round reads fresh input.
                    if (str.Length >= 7)
                    {
                        if (str.IndexOf(CONNECT) != -1)
                        {   // if found CONNECT - exit
                            m_bConnectedZaldarex = true;
                            m_bConnectingToZaldarex = false;
                            ex = null;
                            return true;
                        }
                        else
                        {   // if NO_CONNECT - exit
                            if (str.Length >= 10)
                            {
                                if (str.IndexOf(NO_CONNECT) != -1)
                                {
                                    m_bConnectedZaldarex = false;
                                    m_bConnectingToZaldarex = false;
                                    ex[0] = new SerialDriverException(NO_CONNECT);
                                    return false;
                                }
                            }
                        }
                    }

                    iCount++;
                } // while connect

                // Sent after all 75 s pass with neither result. It cancels the pending call, then
                // waits up to 10 × 100 ms for "OK" after the leading CRLF; the error is set
                // whether or not OK arrives.
                m_serialPort.Write("ATH\r\n");  // fail connect - disconnect
                DebugLogger.log("Отправлено: ATH\r\n");
                Logger.log.Debug("Отправлено: ATH\r\n");                

                // wait "OK" answer
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    string str = m_serialPort.ReadExisting();
                    DebugLogger.log("Принято: " + str);
                    Logger.log.Debug("Принято: " + str);
                    if ((str.Length >= 4) && (str.Substring(2, 2) == "OK"))
                    {
                        break; // if found OK - exit
                    }
                }
                ex[0] = new SerialDriverException("The remote modem doesn't replay.");
            }
            else
            {
                ex[0] = new SerialDriverException("The modem is not connected.");
            }
            m_bConnectingToZaldarex = false;
            return false;
        }

        public SerialPort getSerialPort()
        {
            return m_serialPort;
        }
        
        /// <summary>
        /// Returns the index of the first byte equal to 'sim' in [startPos, size), or -1. Comparing
        /// a byte with a char compares their numeric codes.
        /// </summary>
        private static int findFisrtOf(byte[] buf, char sim, int size, int startPos)
        {
            for (int i = startPos; i < size; i++)
            {
                if (buf[i] == sim)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Parses two hex digits into one byte, for example "1F" to 31; values above FF do not fit
        /// and are truncated by the cast.
        /// </summary>
        private byte stringToByte(string strValue)
        {
            int iValue = Convert.ToInt32(strValue, 16);  // "HH"
            return (byte)iValue;
        }

        /// <summary>
        /// Sends a USSD request with the configured code and DCS 15, then reads raw bytes. If more
        /// than 4 bytes arrive within 1 s and begin with "\r\nOK", it waits 3 s more for the +CUSD
        /// line and decodes the text between its first two quotes as hex-coded UTF-16. Otherwise it
        /// waits 6 s and returns the quoted text as is. If no +CUSD reply is recognised, the
        /// default "doesn't answer" text is returned.
        /// </summary>
        public string getBalance()
        {
            string strRet = "Modem doesn't answer.";
            string strBalanceCode = m_settings.strBalanceCode;
            string cmd = "AT+CUSD=1,\"" + strBalanceCode + "\",15\r\n"; // 15 - DCS bits

            string strAnswer = "";

            // One 1024-byte buffer is reused for both reads. The string is decoded from the whole
            // buffer, so the byte offsets found by findFisrtOf match string offsets only while the
            // reply is single-byte text.
            byte[] buf = new byte[1024];

            string strClear = m_serialPort.ReadExisting();
            m_serialPort.Write(cmd);
            DebugLogger.log("Отправлено: " + cmd);
            Logger.log.Debug("Отправлено: " + cmd);

            System.Threading.Thread.Sleep(1000);

            int rx = m_serialPort.BytesToRead;
            
            int pos1; // (", )
            int pos2; // (")
            
            if (rx > 4)
            {
                DebugLogger.log("Принято: " + m_serialPort.BytesToRead + " bytes");
                Logger.log.Debug("Принято: " + m_serialPort.BytesToRead + " bytes");

                m_serialPort.Read(buf, 0, rx);
                strAnswer = new System.IO.StreamReader(new System.IO.MemoryStream(buf)).ReadToEnd();
                
                if (strAnswer.Substring(2, 2) == "OK")
                {
                    System.Threading.Thread.Sleep(3000);

                    rx = m_serialPort.BytesToRead;
                    m_serialPort.Read(buf, 0, rx);
                    strAnswer = new System.IO.StreamReader(new System.IO.MemoryStream(buf)).ReadToEnd();

                    if (rx > 8)
                    {
                        if (strAnswer.Substring(2, 6) == "+CUSD:")
                        {
                            // (", )
                            pos1 = findFisrtOf(buf, '"', rx, 0);

                            // (")
                            pos2 = findFisrtOf(buf, '"', rx, pos1 + 1);

                            // Each pair of hex digits becomes one byte. Example: "0041" gives
                            // bytes 0x00, 0x41, which big-endian UTF-16 decodes to "A". An odd
                            // final digit is dropped by the integer division.
                            string strUCS2 = strAnswer.Substring(pos1 + 1, pos2 - pos1 - 1);

                            int iLen = strUCS2.Length / 2;
                            byte[] bufEncodeMes = new byte[iLen];

                            for (int j = 0; j < iLen; j++)
                            {
                                bufEncodeMes[j] = Convert.ToByte(strUCS2.Substring(j * 2, 2),16);
                            }
                            strRet = m_unicode.GetString(bufEncodeMes, 0, bufEncodeMes.Length);

                            DebugLogger.log("Принято: " + strRet);
                            Logger.log.Debug("Принято: " + strRet);
                        }
                    }
                }                
            }
            else
            {
                // Without an early OK, the +CUSD line alone is awaited for 6 s. Its quoted text is
                // returned without hex decoding.
                System.Threading.Thread.Sleep(6000);
                rx = m_serialPort.BytesToRead;
                DebugLogger.log("Принято: " + m_serialPort.BytesToRead + " bytes");
                Logger.log.Debug("Принято: " + m_serialPort.BytesToRead + " bytes");
                if (rx > 8)
                {
                    m_serialPort.Read(buf, 0, rx);
                    strAnswer = new System.IO.StreamReader(new System.IO.MemoryStream(buf)).ReadToEnd();
                    if (strAnswer.Substring(2, 6) == "+CUSD:")
                    {
                        // (", )
                        pos1 = findFisrtOf(buf, '"', rx, 0);

                        // (")
                        pos2 = findFisrtOf(buf, '"', rx, pos1 + 1);

                        strRet = strAnswer.Substring(pos1 + 1, pos2 - pos1 - 1);

                        DebugLogger.log("Принято: " + strRet);
                        Logger.log.Debug("Принято: " + strRet);
                    }
                }
            }
            return strRet;
        }

        /// <summary>
        /// Returns true at once when no data call is up. Otherwise it sends the "+++" escape and
        /// then ATH. It returns true and clears the flag only if "OK" follows the hang-up within
        /// three 1-second reads; false leaves m_bConnectedZaldarex set.
        /// </summary>
        public bool disconnectZaldarex() 
        {
            if (m_bConnectedZaldarex)
            {
                string str;
                
                string esc = "+++";// escape to command mode

                // The escape sequence needs about 1 s of silence before and after "+++", hence the
                // sleeps around the write. A second try is made if the first gets no "OK" after
                // the leading CRLF. ATH is sent after two tries even without an OK.
                for (int j = 0; j < 2; j++)
                {   // two+3 count escape command

                    str = m_serialPort.ReadExisting();// clear input buffer
                    System.Threading.Thread.Sleep(1000);// not send 1 before sec and 1 after sec.


                    m_serialPort.Write(esc);
                    DebugLogger.log("Отправлено: +++");
                    Logger.log.Debug("Отправлено: +++");
                    System.Threading.Thread.Sleep(1000);// not send 1 before sec and 1 after sec.

                    str = m_serialPort.ReadExisting();
                    DebugLogger.log("Принято: " + str);
                    Logger.log.Debug("Принято: " + str);
                    if ((str.Length >= 4) && (str.Substring(2, 2) == "OK"))
                    {
                        break; // if found OK - exit
                    }
                }

                str = m_serialPort.ReadExisting();
                string strATH = "ATH\r\n";// disconnect modem command
                m_serialPort.Write(strATH);
                DebugLogger.log("Отправлено: " + strATH);
                Logger.log.Debug("Отправлено: " + strATH);
                for (int i = 0; i < 3; i++)
                {
                    // wait answer from modem - CARRIAGE RETURN, LINE FEED, "OK", CARRIAGE RETURN, LINE FEED
                    System.Threading.Thread.Sleep(1000);
                    str = m_serialPort.ReadExisting();
                    DebugLogger.log("Принято: " + str);
                    Logger.log.Debug("Принято: " + str);

                    if ((str.Length >= 4) && (str.Substring(2, 2) == "OK"))
                    {
                        m_bConnectedZaldarex = false;
                        return true;
                    }
                }
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Appends a 16-bit checksum of dataBuf[0..size) at dataBuf[size] (low byte) and
        /// dataBuf[size + 1] (high byte), so the buffer must hold at least size + 2 bytes. For each
        /// data byte, eight steps shift the register left. The new low bit is the sum, taken mod 2,
        /// of the data byte's current low bit and register bits 15, 11, 8 and 6. Data bits enter
        /// least significant first.
        /// </summary>
        public static void addCRC(byte[] dataBuf, int size)
        {
            const UInt16 poly = 0x5AA5;
            const UInt16 initreg = poly;

            UInt16 newcrc = initreg;

            for (int i = 0; i < size; i++)
            {
                UInt16 crc = newcrc;

                UInt16 count = 8;
                byte val = dataBuf[i];


                do
                {
                    UInt16 tempval = val;
                    val = (byte)(val >> 1);
                    // Each tap adds 1, and only bit 0 of tempval is kept below, so the sum acts as
                    // an XOR of the taps with the data bit.
                    if ((crc & 0x8000) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0800) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0100) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0040) != 0) tempval = (UInt16)(tempval + 1);
                    crc = (UInt16)((tempval & 1) + (crc << 1));
                }
                while (--count != 0);

                newcrc = crc;
            }
            dataBuf[size] = (byte)(newcrc);
            dataBuf[size + 1] = (byte)(newcrc >> 8);
        }

        /// <summary>
        /// Verifies a reply frame whose checksum covers the request bytes (dataOut) followed by the
        /// reply body. The last two bytes of dataIn are the expected value, low byte first, as
        /// addCRC writes them. Example: size 10 means the body is dataIn[0..8), with the checksum
        /// in dataIn[8] (low) and dataIn[9] (high). Frames shorter than 3 bytes are rejected.
        /// </summary>
        public static bool checkCRC(byte[] dataOut, int dataOutSize, byte[] dataIn, int size)
        {
            if (size < 3)
            {
                return false;
            }
            UInt32 transCrc = (byte)(dataIn[size - 1] & 0x00ff);
            transCrc = transCrc << 8;
            transCrc = transCrc + (byte)(dataIn[size - 2] & 0x00ff);

            size = size - 2;
            const UInt16 crcpoly = 0x5AA5;
            const UInt16 initregv = crcpoly;

            UInt16 newcrc = initregv;

            // The register is not reset between the two loops, so the request bytes seed the
            // checksum for the reply. A reply is valid only together with the exact request that
            // was sent.
            for (int i = 0; i < dataOutSize; i++)
            {
                UInt16 crc = newcrc;
                UInt16 count = 8;
                byte val = dataOut[i];
                do
                {
                    UInt16 tempval = val;
                    val = (byte)(val >> 1);
                    if ((crc & 0x8000) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0800) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0100) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0040) != 0) tempval = (UInt16)(tempval + 1);
                    crc = (UInt16)((tempval & 1) + (crc << 1));
                }
                while (--count != 0);
                newcrc = crc;
            }

            for (int i = 0; i < size; i++)
            {
                UInt16 crc = newcrc;
                UInt16 count = 8;
                byte val = dataIn[i];
                do
                {
                    UInt16 tempval = val;
                    val = (byte)(val >> 1);
                    if ((crc & 0x8000) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0800) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0100) != 0) tempval = (UInt16)(tempval + 1);
                    if ((crc & 0x0040) != 0) tempval = (UInt16)(tempval + 1);
                    crc = (UInt16)((tempval & 1) + (crc << 1));
                }
                while (--count != 0);
                newcrc = crc;
            }
            if (newcrc == transCrc)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the GSM flag before closing, so isConnectedGSM reports false even if Close
        /// throws. The exception is only logged.
        /// </summary>
        public void connectGSMOff()
        {
            m_bConnectedGSM = false;
            try
            {
                m_serialPort.Close();
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                Logger.log.Error(ex.StackTrace);
            }
        }
    }
}

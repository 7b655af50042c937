/*
 * Configures a device over a serial port with a text protocol. ReadConfig sends "#DE" to read the
 * whole configuration, or "#D5" plus a code to read one section. WriteConfig sends a stored
 * command string after putting Password in place of its "$$$$$$" placeholder. Analysis gathers the
 * replies, and the last request that reached the port sets Status and CommandID, which decide how
 * a finished reply is handled. In read mode the "ComdType:" sections of the reply become command
 * strings on the command entries; in write mode the reply is judged as success or failure. Every
 * result goes to the listener through OnReadConfig or OnWriteConfig, with null content when the
 * port write fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WXJ.SerialPort;
using System.Reflection;

namespace LoRa.Configure.Config.Protocol
{
    /// <summary>
    /// Implements the IConfigBase request and reply operations for this protocol. The constructor
    /// fills CommandList, and the parsers fetch and update entries through GetCommand.
    /// </summary>
    public class LoRa : IConfigBase
    {
        /// <summary>
        /// Port used for every outgoing request. The bool from its Write decides between two
        /// outcomes: Status and CommandID are updated, or the listener is told at once that the
        /// request failed.
        /// </summary>
        private SerialPortServer _SerialPort;

        /// <summary>
        /// Receives every read and write result. Each call site checks it for null first, so a null
        /// listener just means results are dropped.
        /// </summary>
        private IConfigListener _Listener;

        /// <summary>
        /// 0:未操作，1：正在读配置，2：正在写配置
        /// </summary>
        public int Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Code of the request in progress. It is "DE" after a full read, the given code after a
        /// single read, or the command's CommandID after a write. Analysis and AnalysisStatus both
        /// branch on it.
        /// </summary>
        public string CommandID
        {
            get;
            private set;
        }

        /// <summary>
        /// Collects serial text across Analysis calls until "CMD OK" arrives. It is cleared before
        /// each request and after each reply that reaches the end of Analysis. Analysis touches it
        /// inside lock(this).
        /// </summary>
        private StringBuilder _Buffer = new StringBuilder();

        /// <summary>
        /// Starts idle with Status 0 and builds the command table at once, so the parsers can find
        /// entries from the first reply on.
        /// </summary>
        public LoRa(SerialPortServer serialPort, IConfigListener listener)
        {
            _SerialPort = serialPort;
            _Listener = listener;
            Status = 0;
            LoadCommand();
        }

        /// <summary>
        /// Entry point for text from the serial port; lock(this) lets only one call run at a time.
        /// It appends the data to _Buffer and waits for "CMD OK". It then dispatches by Status: 1
        /// runs the read parsers chosen by CommandID, 2 runs AnalysisStatus, and any other value
        /// only clears the buffer. Status is not changed here, so the mode set by the last request
        /// stays in force.
        /// </summary>
        public override void Analysis(string data)
        {
            lock (this)
            {
                // A reply may arrive in pieces. For example, "ComdType:018\r\ntimeint" followed by
                // "erval:60\r\nCMD OK" is parsed once, on the second call, with both pieces
                // joined.
                _Buffer.Append(data);
                if (!_Buffer.ToString().Contains("CMD OK"))
                    return;
                // Read mode. After a single read, only the parser whose code equals CommandID
                // runs. After "DE", every parser below runs over the same buffer, and each one
                // that needs a section returns quietly when its "ComdType:" marker is missing.
                if (Status == 1)
                {
                    #region 读配置
                    // Code 001 is reported only after a full read, and its content does not depend
                    // on the reply.
                    if (CommandID == "DE")
                    {
                        Analysis_001();
                    }
                    if (CommandID == "003" || CommandID == "DE")
                    {
                        Analysis_003();
                    }
                    if (CommandID == "004" || CommandID == "DE")
                    {
                        Analysis_004();
                    }
                    if (CommandID == "008" || CommandID == "DE")
                    {
                        Analysis_008();
                    }
                    if (CommandID == "009" || CommandID == "DE")
                    {
                        Analysis_009();
                    }
                    if (CommandID == "011" || CommandID == "DE")
                    {
                        Analysis_011();
                    }
                    if (CommandID == "015" || CommandID == "DE")
                    {
                        Analysis_015();
                    }
                    if (CommandID == "016" || CommandID == "DE")
                    {
                        Analysis_016();
                    }
                    if (CommandID == "018" || CommandID == "DE")
                    {
                        Analysis_018();
                    }
                    if (CommandID == "019" || CommandID == "DE")
                    {
                        Analysis_019();
                    }
                    if (CommandID == "020" || CommandID == "DE")
                    {
                        Analysis_020();
                    }
                    if (CommandID == "030" || CommandID == "DE")
                    {
                        Analysis_030();
                    }
                    if (CommandID == "040" || CommandID == "DE")
                    {
                        Analysis_040();
                    }
                    if (CommandID == "041" || CommandID == "DE")
                    {
                        Analysis_041();
                    }
                    if (CommandID == "042" || CommandID == "DE")
                    {
                        Analysis_042();
                    }
                    if (CommandID == "043" || CommandID == "DE")
                    {
                        Analysis_043();
                    }
                    if (CommandID == "044" || CommandID == "DE")
                    {
                        Analysis_044();
                    }
                    if (CommandID == "127" || CommandID == "DE")
                    {
                        Analysis_127();
                    }
                    if (CommandID == "136" || CommandID == "DE")
                    {
                        Analysis_136();
                    }
                    if (CommandID == "142" || CommandID == "DE")
                    {
                        Analysis_142();
                    }
                    if (CommandID == "147" || CommandID == "DE")
                    {
                        Analysis_147();
                    }
                    if (CommandID == "148" || CommandID == "DE")
                    {
                        Analysis_148();
                    }
                    if (CommandID == "200" || CommandID == "DE")
                    {
                        Analysis_200();
                    }
                    if (CommandID == "201" || CommandID == "DE")
                    {
                        Analysis_201();
                    }
                    if (CommandID == "600" || CommandID == "DE")
                    {
                        Analysis_600();
                    }
                    // Codes 500, 990 and 991 also run only after a full read, and they report
                    // fixed content whatever the reply holds.
                    if (CommandID == "DE")
                    {
                        Analysis_500();
                    }
                    if (CommandID == "DE")
                    {
                        Analysis_801();
                    }
                    if (CommandID == "DE")
                    {
                        Analysis_990();
                    }
                    if (CommandID == "DE")
                    {
                        Analysis_991();
                    }
                    #endregion
                }
                else if (Status == 2)
                {
                    #region 写配置
                    // Write mode: the finished reply is judged once, and the buffer is cleared
                    // right after.
                    AnalysisStatus();
                    #endregion
                }
                // Cleared on every path that got past the "CMD OK" test, even when Status is 0 or
                // no parser matched. The next reply therefore starts from empty text and this one
                // is not parsed again.
                _Buffer.Clear();
            }
        }

        /// <summary>
        /// Requests the full configuration dump that the "DE" branch of Analysis parses section by
        /// section.
        /// </summary>
        public override void ReadConfig()
        {
            // Cleared before sending, so leftover text from an earlier exchange is not taken as
            // part of this reply.
            _Buffer.Clear();
            // Status and CommandID change only when the port accepts the write. On failure they
            // keep their old values and the listener gets null content for "DE".
            if (_SerialPort.Write("#DE"))
            {
                Status = 1;
                CommandID = "DE";
            }
            else
            {
                if (_Listener != null)
                {
                    _Listener.OnReadConfig("DE", null);
                }
            }
        }

        /// <summary>
        /// Requests one section. For example, the code "003" is sent as "#D5003", and the matching
        /// parser in Analysis runs when the reply ends with "CMD OK".
        /// </summary>
        public override void ReadConfig(string commandID)
        {
            // Cleared for the same reason as in the full read: old text must not mix with this
            // reply.
            _Buffer.Clear();
            if (_SerialPort.Write("#D5" + commandID))
            {
                Status = 1;
                CommandID = commandID;
            }
            else
            {
                // Write refused by the port: the listener gets this code with null content, and
                // the read state stays as it was.
                if (_Listener != null)
                {
                    _Listener.OnReadConfig(commandID, null);
                }
            }
        }

        /// <summary>
        /// Sends one stored command. What happens next depends on IsResponse: a command that
        /// expects a reply waits for Analysis in write mode, and any other is reported as written
        /// as soon as the port accepts it.
        /// </summary>
        public override void WriteConfig(Model.Command command)
        {
            _Buffer.Clear();
            // The stored content has "$$$$$$" where the password belongs, and every occurrence is
            // replaced by Password. So "*$$$$$$,018,60#" goes out as "*", then Password, then
            // ",018,60#". The read parsers build content in this same placeholder form, so a
            // read-back command can be sent again unchanged.
            if (_SerialPort.Write(command.CommandContent.Replace("$$$$$$", Password)))
            {
                // A command that awaits no reply sets Status to 0, so a later "CMD OK" reply
                // does not call AnalysisStatus and the listener is told only once.
                Status = command.IsResponse ? 2 : 0;
                // Recorded even when no reply is expected, so CommandID always names the last
                // command the port accepted.
                CommandID = command.CommandID;
                if (!command.IsResponse)
                {
                    if (_Listener != null)
                        _Listener.OnWriteConfig(command.CommandID, true, null);
                }
            }
            else
            {
                // Write refused by the port: reported as a failure at once, with Status and
                // CommandID untouched.
                if (_Listener != null)
                {
                    _Listener.OnWriteConfig(command.CommandID, false, null);
                }
            }
        }

        /// <summary>
        /// Replaces CommandList with 27 entries whose ID runs from 1 to 27 in the order they are
        /// added. The id counter sets ID, not the code, so "147", added after "600", gets ID 24.
        /// The entries start with no content; the parsers fill it in from read replies.
        /// </summary>
        private void LoadCommand()
        {
            CommandList = new List<Model.Command>();
            int id = 1;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "001", CommandName = "Modify Password" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "003", CommandName = "Set a preset SMS number" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "004", CommandName = "Set  low power alarm" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "008", CommandName = "Extend" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "011", CommandName = "APN" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "015", CommandName = "Set IP Address & port number" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "016", CommandName = "Enable/Disable GPRS function" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "018", CommandName = "Gprs Interval" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "019", CommandName = "TCP/UDP Model" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "020", CommandName = "Temperature & Humidity SMS Alarm" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "030", CommandName = "校正间隔时间" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "040", CommandName = "RS485串口参数设置" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "041", CommandName = "开启/禁用RS485串口功能" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "042", CommandName = "设置设备ID" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "043", CommandName = "设置空调库轮询间隔" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "044", CommandName = "设置RS485设备上报间隔" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "127", CommandName = "发送数据上报间隔时间" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "136", CommandName = "开启/禁用本地数据上报功能" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "142", CommandName = "IO开入模式下的自动化控制" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "148", CommandName = "设置离线后数据存储的时间" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "200", CommandName = "开启/禁用唤醒终端功能" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "201", CommandName = "UDP唤醒各个终端的IP和地址端口" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "600" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "147", CommandName = "白名单" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "500", CommandName = "Clear Queue" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "990", CommandName = "Initialization mechine" });
            id++;
            CommandList.Add(new Model.Command() { ID = id, CommandID = "991", CommandName = "Reboot by SMS command" });
            id++;
        }

        /// <summary>
        /// Ignores the buffer and sets the fixed content "*$$$$$$,001,000000#" on the 001 entry,
        /// then reports it whenever GetCommand finds that entry.
        /// </summary>
        private void Analysis_001()
        {
            try
            {
                Model.Command command = GetCommand("001");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,001,{0}#", "000000");
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception ends only this parser. It is logged with the declaring type, and
                // Analysis goes on to the next parser, so one bad section does not stop the rest
                // of a full read.
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }
        /// <summary>
        /// Sets the pattern the section parsers share. It returns quietly if the reply has no
        /// section for this code, cuts the text at the section header, and builds
        /// "*$$$$$$,code,values#" from the fields after it. It then stores that string on the entry
        /// and passes the entry to the listener.
        /// </summary>
        private void Analysis_003()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:003"))
                    return;

                string s = _Buffer.ToString();
                // Cutting at the header makes each field search start inside this section. In a
                // full "DE" dump, field names used by several sections, such as "state:", "Mode:"
                // or "Port:", are then looked up after this header and not in an earlier section.
                s = s.Substring(s.IndexOf("ComdType:003"));
                Model.Command command = GetCommand("003");
                if (command != null)
                {
                    // Suppose the header is followed by "SMSNumber:123\r\n" and Find returns the
                    // text between the marker and the line break. The content is then
                    // "*$$$$$$,003,123#".
                    string content = string.Format("*$$$$$$,003,{0}#",
                        StringUtil.Find(s, "SMSNumber:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Same steps as 003, with a single "Voltage:" field placed after the code.
        /// </summary>
        private void Analysis_004()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:004"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:004"));
                Model.Command command = GetCommand("004");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,004,{0}#",
                        StringUtil.Find(s, "Voltage:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Reads seven single-letter fields, "a:" to "g:", and puts them into one value.
        /// </summary>
        private void Analysis_008()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:008"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:008"));
                // Also drops the header itself, because "ComdType:" contains "e:". Without this
                // cut, the search for "e:" would land inside the header and miss the e line.
                s = s.Substring(("ComdType:008").Length);
                Model.Command command = GetCommand("008");
                if (command != null)
                {
                    // The seven values are joined with no separator, in order a to g. For example,
                    // values 1,0,1,1,0,0,1 give "*$$$$$$,008,1011001#".
                    string content = string.Format("*$$$$$$,008,{0}{1}{2}{3}{4}{5}{6}#",
                        StringUtil.Find(s, "a:", "\r\n", true),
                        StringUtil.Find(s, "b:", "\r\n", true),
                        StringUtil.Find(s, "c:", "\r\n", true),
                        StringUtil.Find(s, "d:", "\r\n", true),
                        StringUtil.Find(s, "e:", "\r\n", true),
                        StringUtil.Find(s, "f:", "\r\n", true),
                        StringUtil.Find(s, "g:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Same steps as 003, using the "state:" field with the extra true argument passed to Find.
        /// </summary>
        private void Analysis_009()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:009"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:009"));
                Model.Command command = GetCommand("009");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,009,{0}#",
                        StringUtil.Find(s, "state:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Three fields, comma separated, in the order APN, user name, password. For example,
        /// values a, b and c give "*$$$$$$,011,a,b,c#".
        /// </summary>
        private void Analysis_011()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:011"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:011"));
                Model.Command command = GetCommand("011");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,011,{0},{1},{2}#",
                        StringUtil.Find(s, "APNnumber:", "\r\n"),
                        StringUtil.Find(s, "Username:", "\r\n"),
                        StringUtil.Find(s, "Password:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        private void Analysis_014()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:014"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:014"));
                Model.Command command = GetCommand("014");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,014,{0},{1},{2}#",
                        StringUtil.Find(s, "state:", "\r\n", true),
                        StringUtil.Find(s, "DNS1:", "\r\n"),
                        StringUtil.Find(s, "DNS2:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Three fields: mode, host and port. "Port:" and "IP/Domain Name:" also appear in section
        /// 201, so the cut at this header keeps the search on this section's own lines.
        /// </summary>
        private void Analysis_015()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:015"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:015"));
                Model.Command command = GetCommand("015");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,015,{0},{1},{2}#",
                        StringUtil.Find(s, "Mode:", "\r\n", true),
                        StringUtil.Find(s, "IP/Domain Name:", "\r\n"),
                        StringUtil.Find(s, "Port:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "state:" field, laid out like 009.
        /// </summary>
        private void Analysis_016()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:016"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:016"));
                Model.Command command = GetCommand("016");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,016,{0}#",
                        StringUtil.Find(s, "state:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "timeinterval:" value; 127 reads a field of the same name from its own section.
        /// </summary>
        private void Analysis_018()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:018"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:018"));
                Model.Command command = GetCommand("018");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,018,{0}#",
                        StringUtil.Find(s, "timeinterval:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single field read from the "TCP:" line.
        /// </summary>
        private void Analysis_019()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:019"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:019"));
                Model.Command command = GetCommand("019");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,019,{0}#",
                        StringUtil.Find(s, "TCP:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "state:" field, laid out like 009.
        /// </summary>
        private void Analysis_020()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:020"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:020"));
                Model.Command command = GetCommand("020");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,020,{0}#",
                        StringUtil.Find(s, "state:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Same layout as 008, including dropping the header so that "e:" is not found inside
        /// "ComdType:".
        /// </summary>
        private void Analysis_030()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:030"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:030"));
                s = s.Substring(("ComdType:030").Length);
                Model.Command command = GetCommand("030");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,030,{0}{1}{2}{3}{4}{5}{6}#",
                        StringUtil.Find(s, "a:", "\r\n", true),
                        StringUtil.Find(s, "b:", "\r\n", true),
                        StringUtil.Find(s, "c:", "\r\n", true),
                        StringUtil.Find(s, "d:", "\r\n", true),
                        StringUtil.Find(s, "e:", "\r\n", true),
                        StringUtil.Find(s, "f:", "\r\n", true),
                        StringUtil.Find(s, "g:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Four fields in the order BaudRate, WordLength, StopBits, Parity. For example, 9600, 8, 1
        /// and 0 give "*$$$$$$,040,9600,8,1,0#".
        /// </summary>
        private void Analysis_040()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:040"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:040"));
                Model.Command command = GetCommand("040");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,040,{0},{1},{2},{3}#",
                        StringUtil.Find(s, "BaudRate:", "\r\n"),
                        StringUtil.Find(s, "WordLength:", "\r\n", true),
                        StringUtil.Find(s, "StopBits:", "\r\n", true),
                        StringUtil.Find(s, "Parity:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "state:" field, laid out like 009.
        /// </summary>
        private void Analysis_041()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:041"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:041"));
                Model.Command command = GetCommand("041");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,041,{0}#",
                        StringUtil.Find(s, "state:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single field read from the "Add:" line.
        /// </summary>
        private void Analysis_042()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:042"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:042"));
                Model.Command command = GetCommand("042");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,042,{0}#",
                        StringUtil.Find(s, "Add:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "time:" field; 044 and 148 read a field of the same name, each from its own
        /// section.
        /// </summary>
        private void Analysis_043()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:043"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:043"));
                Model.Command command = GetCommand("043");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,043,{0}#",
                        StringUtil.Find(s, "time:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "time:" field taken from the 044 section.
        /// </summary>
        private void Analysis_044()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:044"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:044"));
                Model.Command command = GetCommand("044");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,044,{0}#",
                        StringUtil.Find(s, "time:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "timeinterval:" field taken from the 127 section.
        /// </summary>
        private void Analysis_127()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:127"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:127"));
                Model.Command command = GetCommand("127");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,127,{0}#",
                        StringUtil.Find(s, "timeinterval:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "Mode:" field with the extra true argument to Find.
        /// </summary>
        private void Analysis_136()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:136"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:136"));
                Model.Command command = GetCommand("136");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,136,{0}#",
                        StringUtil.Find(s, "Mode:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        private void Analysis_138()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:138"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:138"));
                Model.Command command = GetCommand("138");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,138,{0}#",
                        StringUtil.Find(s, "Mode:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        private void Analysis_141()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:141"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:141"));
                Model.Command command = GetCommand("141");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,141,{0}#",
                        StringUtil.Find(s, "value:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Five fields in the order mode, TempH, TempL, RhH, RhL. For example, 1, 30, 10, 80 and 20
        /// give "*$$$$$$,142,1,30,10,80,20#".
        /// </summary>
        private void Analysis_142()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:142"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:142"));
                Model.Command command = GetCommand("142");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,142,{0},{1},{2},{3},{4}#",
                        StringUtil.Find(s, "Mode:", "\r\n", true),
                        StringUtil.Find(s, "TempH:", "\r\n"),
                        StringUtil.Find(s, "TempL:", "\r\n"),
                        StringUtil.Find(s, "RhH:", "\r\n"),
                        StringUtil.Find(s, "RhL:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Builds a channel list, one slot per channel, from a tag count and a set of channel
        /// lines.
        /// </summary>
        private void Analysis_147()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:147"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:147"));
                Model.Command command = GetCommand("147");
                if (command != null)
                {
                    // This prefix stands alone as the content when the count is zero or less.
                    string content = "*$$$$$$,147,1#";
                    // Convert.ToInt32 throws on text that is not a number. The catch below then
                    // logs it, and nothing is reported for 147.
                    int count = Convert.ToInt32(StringUtil.Find(s, "count:", "\r\n"));
                    // With a positive count, a "|" and then 100 slots follow, one for each channel
                    // from 1 to 100.
                    if (count > 0)
                    {
                        content += "|";
                        for (int i = 0; i < 100; i++)
                        {
                            // The trailing space keeps "Channel:1 " from matching "Channel:10" or
                            // "Channel:100".
                            if (s.Contains("Channel:" + (i + 1) + " "))
                            {
                                // Tag IDs are taken in the order they appear. After each one, s is
                                // moved past its "Tag ID:" marker so the next Find reaches the
                                // following tag. Tags therefore pair with channels only when the
                                // channel lines come in ascending order, each with its own tag.
                                content += StringUtil.Find(s, "Tag ID:", "\r\n") + ",";
                                s = s.Substring(s.IndexOf("Tag ID:") + "Tag ID:".Length);
                            }
                            else
                            {
                                // A missing channel keeps its slot as a single space, so a slot's
                                // position still equals its channel number.
                                content += " ,";
                            }
                        }
                        // Trim(',') removes only the final comma, because the text starts with
                        // "*". With tag A on channel 1 and tag B on channel 3, the list reads "|A,
                        // ,B, ," and so on, and ends with the lone space of slot 100.
                        content = content.Trim(',');
                    }
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "time:" field taken from the 148 section.
        /// </summary>
        private void Analysis_148()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:148"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:148"));
                Model.Command command = GetCommand("148");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,148,{0}#",
                        StringUtil.Find(s, "time:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Single "state:" field, laid out like 009.
        /// </summary>
        private void Analysis_200()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:200"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:200"));
                Model.Command command = GetCommand("200");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,200,{0}#",
                        StringUtil.Find(s, "state:", "\r\n", true));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Three fields: state, host and port, with the same field names as 015 but read after the
        /// 201 header.
        /// </summary>
        private void Analysis_201()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:201"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:201"));
                Model.Command command = GetCommand("201");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,201,{0},{1},{2}#",
                        StringUtil.Find(s, "state:", "\r\n", true),
                        StringUtil.Find(s, "IP/Domain Name:", "\r\n"),
                        StringUtil.Find(s, "Port:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Fixed content with no values, set and reported without looking at the buffer.
        /// </summary>
        private void Analysis_500()
        {
            try
            {
                Model.Command command = GetCommand("500");
                if (command != null)
                {
                    string content = "*$$$$$$,500#";
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Two fields, state and interval. For example, 1 and 60 give "*$$$$$$,600,1,60#".
        /// </summary>
        private void Analysis_600()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:600"))
                    return;

                string s = _Buffer.ToString();
                s = s.Substring(s.IndexOf("ComdType:600"));
                Model.Command command = GetCommand("600");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,600,{0},{1}#",
                        StringUtil.Find(s, "state:", "\r\n", true),
                        StringUtil.Find(s, "timeinterval:", "\r\n"));
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        private void Analysis_801()
        {
        }

        /// <summary>
        /// Ignores the buffer and sets the fixed content "*$$$$$$,990,099#".
        /// </summary>
        private void Analysis_990()
        {
            try
            {
                Model.Command command = GetCommand("990");
                if (command != null)
                {
                    string content = string.Format("*$$$$$$,990,{0}#", "099");
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Fixed content with no values, set and reported without looking at the buffer.
        /// </summary>
        private void Analysis_991()
        {
            try
            {
                Model.Command command = GetCommand("991");
                if (command != null)
                {
                    string content = "*$$$$$$,991#";
                    command.ModifyCommandContent(content);
                    if (_Listener != null)
                    {
                        _Listener.OnReadConfig(command.CommandID, command);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
        }

        /// <summary>
        /// Judges a finished write reply and calls OnWriteConfig at most once. It returns true when
        /// the listener step was reached and false when no rule matched or an exception was logged.
        /// </summary>
        private bool AnalysisStatus()
        {
            try
            {
                // Analysis calls this only after finding "CMD OK", so on that path this test
                // always passes.
                if (_Buffer.ToString().Contains("CMD OK"))
                {
                    // A write recorded as "DE" counts as success on "CMD OK" alone.
                    if (CommandID == "DE")
                    {
                        if (_Listener != null)
                        {
                            _Listener.OnWriteConfig(CommandID, true, null);
                        }
                        return true;
                    }
                    if (CommandID == "500" || CommandID == "990" || CommandID == "991")//清空消息队列,复位服务器，恢复出厂设置
                    {
                        if (_Listener != null)
                        {
                            _Listener.OnWriteConfig(CommandID, true, null);
                        }
                        return true;
                    }
                    // For any other code, the reply must echo "ComdType:" with the command's code.
                    // Within such a reply, any of the three error phrases means failure, and
                    // anything else means success. ToLower makes the phrase match ignore case.
                    if (!string.IsNullOrEmpty(CommandID) && _Buffer.ToString().Contains("ComdType:" + CommandID))
                    {
                        if (_Buffer.ToString().ToLower().Contains("the element of command is error!")
                            || _Buffer.ToString().ToLower().Contains("the command formart is error!")
                            || _Buffer.ToString().ToLower().Contains("command resolution failure!"))
                        {
                            if (_Listener != null)
                            {
                                _Listener.OnWriteConfig(CommandID, false, null);
                            }
                            return true;
                        }
                        else
                        {
                            if (_Listener != null)
                            {
                                _Listener.OnWriteConfig(CommandID, true, null);
                            }
                            return true;
                        }
                    }

                    // Reached only when the reply has no echoed section for the command; then the
                    // password error phrase means failure.
                    if (!string.IsNullOrEmpty(CommandID) && _Buffer.ToString().ToLower().Contains("the password is error!"))
                    {
                        if (_Listener != null)
                        {
                            _Listener.OnWriteConfig(CommandID, false, null);
                        }
                        return true;
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, MethodBase.GetCurrentMethod().DeclaringType, exp.StackTrace + exp.Message);
            }
            // No rule matched, or an exception was logged. The listener is not called for this
            // reply, and false is returned.
            return false;
        }
    }
}

/*
 * Runs a WPF window that opens a serial link to a gateway, checks a password, reads every
 * configuration command into CommandList, shows the values in the controls and writes edited
 * values back. Received text goes from the SerialPortServer events into _SerialPort_OnRevData,
 * which echoes it to the raw data window and hands it to the protocol object in _Config. Replies
 * that reach OnReadConfig and OnWriteConfig update CommandList and end the current wait. The UI
 * thread and background tasks share a set of public boolean flags: an operation sets IsExecute and
 * a mode flag before sending, a reply sets IsExecuteSucceed or clears the mode flag, and a waiting
 * task polls them until its time runs out. Connecting runs Run, then VerifyPassword, then
 * ReadAllConfig, and the write buttons other than the raw command call UpdateAllConfig first so
 * the commands carry the control values.
 */
using LoRa.Configure.Config;
using LoRa.Configure.Model;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using WXJ.SerialPort;

namespace LoRa.Configure
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow, IConfigListener
    {
        /// <summary>
        /// Working copy of the device commands, filled in Run from _Config.CommandList. Lookups go
        /// by CommandID and take the first match, except in MultipleWrite, which walks the list by
        /// position, so the order of entries decides what a full write sends.
        /// </summary>
        public List<Command> CommandList { get; set; }
        /// <summary>
        /// Set in Run and set to null in _SerialPort_OnClosed, so Stop disposes only a port that
        /// has not already reported its own closing.
        /// </summary>
        private SerialPortServer _SerialPort;
        /// <summary>
        /// Becomes true only through the OnRunning event, not directly in Run, and false only in
        /// _SerialPort_OnClosed. btnOpen_Click uses it to choose between connecting and
        /// disconnecting, and received data is dropped while it is false.
        /// </summary>
        public bool IsRunning = false;
        /// <summary>
        /// True while ReadAllConfig's task runs; it blocks the write buttons, and in OnReadConfig
        /// it makes a reply to 600 count as the end of the full read.
        /// </summary>
        public bool IsAllReading = false;
        /// <summary>
        /// Set by btnMulWrite_Click before MultipleWrite starts; the write loop runs only while it
        /// stays true, so clearing it, as Stop does, ends a full write early.
        /// </summary>
        public bool IsAllWriting = false;
        /// <summary>
        /// Single-command modes: the read and write buttons set them before sending, OnReadConfig
        /// or OnWriteConfig clears them once the answer has been shown, and the waiting task clears
        /// them again when its time runs out. The write waits stop early as soon as the write flag
        /// goes false.
        /// </summary>
        public bool IsReadingCommand = false;
        public bool IsWritingCommand = false;
        /// <summary>
        /// Gate for replies: OnReadConfig and OnWriteConfig ignore everything while it is false. It
        /// also keeps btnOpen_Click from disconnecting and btnCommand_Click from sending while an
        /// operation is waiting.
        /// </summary>
        public bool IsExecute = false;
        /// <summary>
        /// Result flag that a reply sets and a background task polls; each operation clears it
        /// before sending so an earlier success is not taken for the new one.
        /// </summary>
        public bool IsExecuteSucceed = false;
        /// <summary>
        /// Protocol object for the current connection, built in Run from the port and this window.
        /// </summary>
        private IConfigBase _Config;
        /// <summary>
        /// Raw data window; it is null until btnPutLog_Click opens it, and InputLog writes only
        /// while it is set.
        /// </summary>
        private SerialInputData _SerialInputData;
        /// <summary>
        /// Lets the receive handler pass InputLog, with its string argument, to Dispatcher.Invoke.
        /// </summary>
        delegate void AppendTextDelegate(string str);

        #region MainWindow 事件
        public MainWindow()
        {
            InitializeComponent();
            this.Title = string.Format("BELROVEL LORA GATEWAY CONFIG TOOL v:{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
            try
            { this.Init(); }
            catch (Exception ex)
            { MessageBox.Show("initialization failed!", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 关闭软件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Yes stops the connection and ends the process with Environment.Exit, which also ends
            // any background waits still running; No cancels the close, so the window stays open.
            MessageBoxResult result = MessageBox.Show("Do you want to exit?", "Message", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (MessageBoxResult.Yes == result)
            {
                // Stop runs first so the serial port is disposed before the process ends.
                this.Stop();
                e.Cancel = false;
                System.Environment.Exit(0);
            }
            if (MessageBoxResult.No == result)
            { e.Cancel = true; }
        }
        #endregion

        #region 初始化
        /// <summary>
        /// Called once from the constructor. The read and write buttons and the command area stay
        /// disabled until Run enables them. The item lists below also define wire values, because
        /// UpdateAllConfig and ShowAllConfig turn selections into numbers and back by position or
        /// by text.
        /// </summary>
        public void Init()
        {
            this.LoadCOM();
            this.cbbCom.DropDownOpened += cbbCom_DropDownOpened;
            this.btnRead.IsEnabled = false;
            this.btnMulWrite.IsEnabled = false;
            this.CanvasCommands.IsEnabled = false;
            this.CommandList = new List<Command>();
            // ShowAllConfig matches the baud list by text, mapping 1200 to index 0 up to 115200 at
            // index 5 and falling back to index 1 for any other value; UpdateAllConfig sends the
            // selected text itself, so the entries must stay plain numbers.
            cbb_040_BaudRate.ItemsSource = new string[] { "1200", "9600", "19200", "38400", "57600", "115200" };
            cbb_040_BaudRate.SelectedIndex = 1;
            // For data bits, stop bits and parity the selected index is what UpdateAllConfig sends
            // and what ShowAllConfig reads back with Convert.ToInt32, so moving an entry changes
            // its code: Even parity at index 1 is sent as 1.
            cbb_040_Data.ItemsSource = new string[] { "8bit", "9bit" };
            cbb_040_Data.SelectedIndex = 0;
            cbb_040_Number.ItemsSource = new string[] { "0.5bit", "1bit", "1.5bit", "2bit" };
            cbb_040_Number.SelectedIndex = 1;
            cbb_040_Parity.ItemsSource = new string[] { "No", "Even parity", "Odd parity" };
            cbb_040_Parity.SelectedIndex = 0;
            // The channel list holds the texts 1 to 100, so index 0 is channel 1.
            // cbb_147_ChannelID_SelectionChanged uses the index to pick a tag field, while the add
            // and delete buttons send the text: choosing channel 3 reads field 2 but sends 3.
            string[] OneToHundred = new string[100];
            for (int i = 0; i < OneToHundred.Length; i++)
            { OneToHundred[i] = (i + 1) + ""; }
            cbb_147_ChannelID.ItemsSource = OneToHundred;
            // The type index, 0 or 1, is what the 144 and 145 frames carry.
            cbb_147_Type.ItemsSource = new string[] { "LoRa Sensor", "Pressure Sensor" };
        }
        #endregion

        #region 连接设备
        /// <summary>
        /// 加载串口
        /// </summary>
        public void LoadCOM()
        {
            // Errors while listing ports are only logged, and the drop-down keeps its previous
            // items.
            try
            {
                string[] ArrayPortNames = System.IO.Ports.SerialPort.GetPortNames();
                // Reverses the order GetPortNames returned, so the last port in that list becomes
                // the first item and the default choice.
                Array.Reverse(ArrayPortNames);
                this.cbbCom.ItemsSource = ArrayPortNames;
                this.cbbCom.SelectedIndex = 0;
            }
            catch (Exception ex)
            { WXJ.SerialPort.LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, "Can't get a serial port information,error:" + ex.Message.ToString()); }
        }


        /// <summary>
        /// Lists the ports again each time the drop-down opens so ports attached since the last
        /// look show up; LoadCOM also moves the selection back to the first item.
        /// </summary>
        private void cbbCom_DropDownOpened(object sender, EventArgs e)
        { this.LoadCOM(); }

        /// <summary>
        /// 运行
        /// </summary>
        public void Run()
        {
            // Any failure below is logged and reported as a connection error.
            try
            {
                // A null SelectedValue, as with an empty port list, throws here and goes to the
                // catch.
                string SerialPortName = cbbCom.SelectedValue.ToString();
                // The link always opens at 9600 baud, whatever cbb_040_BaudRate shows.
                int PortRate = 9600;
                string Password = txtPassword.Text.ToString();
                // Switches the controls to the connected look before the port is opened; Stop
                // switches them back.
                this.Dispatcher.Invoke(() =>
                {
                    cbbCom.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                    BitmapImage powerimage = new BitmapImage(new Uri("/Resources/Images/Power_ShutDown.png", UriKind.Relative));
                    imgPowerON.Source = powerimage;
                    btnOpen.ToolTip = "Close";
                    btnRead.IsEnabled = true;
                    btnMulWrite.IsEnabled = true;
                    CanvasCommands.IsEnabled = true;
                });
                _SerialPort = new SerialPortServer(SerialPortName, PortRate);
                // Handlers are attached before Run so that events raised while the port opens,
                // such as OnRunning, are not missed.
                _SerialPort.OnRunning += _SerialPort_OnRunning;
                _SerialPort.OnRevData += _SerialPort_OnRevData;
                _SerialPort.OnClosed += _SerialPort_OnClosed;
                _SerialPort.Run();
                // The protocol object is created after the port runs, and received data reaches it
                // through _SerialPort_OnRevData.
                _Config = new LoRa.Configure.Config.Protocol.LoRa(_SerialPort, this);
                _Config.Password = Password;
                // CommandList is refilled only when the protocol object supplies a list; otherwise
                // it keeps the entries it had before.
                if (_Config.CommandList != null)
                {
                    CommandList.Clear();
                    foreach (Command com in _Config.CommandList)
                    { CommandList.Add(com); }
                }
                // VerifyPassword acts only if IsRunning is already true, which needs OnRunning to
                // have been raised during _SerialPort.Run; it returns at once and does its waiting
                // on a task.
                this.VerifyPassword();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString());
                MessageBox.Show("Connection device error!", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// 服务打开
        /// </summary>
        private void _SerialPort_OnRunning()
        { IsRunning = true; }
        /// <summary>
        /// 收到数据
        /// </summary>
        /// <param name="obj"></param>
        private void _SerialPort_OnRevData(string obj)
        {
            try
            {
                // Data arriving before OnRunning or after the close is dropped.
                if (IsRunning)
                {
                    // Invoke runs InputLog on the UI thread and blocks this receiving thread until
                    // it returns; Analysis then runs on the receiving thread, so whatever it
                    // reaches that touches controls has to go through the Dispatcher, as
                    // OnReadConfig and OnWriteConfig do.
                    this.Dispatcher.Invoke(new AppendTextDelegate(this.InputLog), obj);
                    _Config.Analysis(obj);
                }
            }
            catch (Exception ex)
            { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
        }
        /// <summary>
        /// 服务关闭
        /// </summary>
        /// <param name="obj"></param>
        private void _SerialPort_OnClosed(string obj)
        {
            // The field is cleared before Stop so Stop does not dispose the port a second time.
            this.IsRunning = false;
            this._SerialPort = null;
            // An empty or null reason is treated as a plain close and shows no message.
            if (!string.IsNullOrEmpty(obj)) { MessageBox.Show(obj, "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
            this.Stop();
        }
        /// <summary>
        /// 断开服务
        /// </summary>
        public void Stop()
        {
            // Clears the mode flags but leaves IsExecute and IsExecuteSucceed as they are; a task
            // still waiting ends through its own checks and clears IsExecute itself. IsRunning is
            // not reset here; only _SerialPort_OnClosed does that.
            if (_SerialPort != null)
            { _SerialPort.Dispose(""); }
            this.IsAllReading = false;
            this.IsAllWriting = false;
            this.IsReadingCommand = false;
            this.IsWritingCommand = false;
            // The controls are reset through the Dispatcher because Stop is also reached from the
            // port's close event and from background tasks.
            this.Dispatcher.Invoke(() =>
            {
                cbbCom.IsEnabled = true;
                txtPassword.IsEnabled = true;

                BitmapImage powerimage = new BitmapImage(new Uri("/Resources/Images/Power_ON.png", UriKind.Relative));
                imgPowerON.Source = powerimage;
                btnOpen.ToolTip = "Connect";
                btnRead.IsEnabled = false;
                btnMulWrite.IsEnabled = false;
                CanvasCommands.IsEnabled = false;
            });
        }
        #endregion

        #region 配置参数操作
        /// <summary>
        /// 设备读数据
        /// </summary>
        /// <param name="commandID"></param>
        public void OnReadConfig(string commandID, Command command)
        {
            // Replies are processed only while an operation has set IsExecute. Unsolicited frames,
            // and late replies after a timeout, leave the stored commands untouched. A null
            // command means the request could not be sent, so the read's own wait reports it.
            if (!this.IsExecute || command == null) { return; }
            // During a full read the reply to 600 ends the read: ReadAllConfig sees
            // IsExecuteSucceed at its next check and sends no second request, and the values are
            // then shown from CommandList as it stands.
            if (IsAllReading && commandID == "600")
            {
                IsExecuteSucceed = true;
                this.ShowAllConfig();
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The reply's content replaces the stored content of the first command with the same
            // ID, on the UI thread; an ID not in CommandList changes nothing.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (Command c in CommandList)
                    {
                        if (c.CommandID == commandID)
                        {
                            c.ModifyCommandContent(command.CommandContent);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
            });
            // In single-read mode the first processed reply ends the wait in btnReadCommand's
            // task, enables the command area again and redraws every control from CommandList.
            if (this.IsReadingCommand)
            {
                IsExecuteSucceed = true;
                this.IsReadingCommand = false;
                this.Dispatcher.Invoke(() =>
                {
                    this.CanvasCommands.IsEnabled = true;
                });
                this.ShowAllConfig();
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Ready";
                });
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 设备写数据
        /// </summary>
        /// <param name="commandID"></param>
        public void OnWriteConfig(string commandID, bool status, string data)
        {
            if (!this.IsExecute) { return; }
            // Marks the matching command Succeed or Failed; MultipleWrite_Command waits for this
            // status to leave Executing.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (Command c in CommandList)
                    {
                        if (c.CommandID == commandID)
                        {
                            if (status) { c.ModifyStatus((int)ConfigStatus.Succeed); }
                            else { c.ModifyStatus((int)ConfigStatus.Failed); }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
            });
            // After 001 is written successfully in single or full write mode, the password typed
            // in txt_001_Password becomes the one _Config uses and the one shown in the login box,
            // so the following frames and the next VerifyPassword use it.
            if (this.IsWritingCommand || this.IsAllWriting)
            {
                //如果修改了001的密码，需要修更新到内存中
                if (commandID == "001")
                {
                    if (status)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            string newPassword = this.txt_001_Password.Text;
                            this._Config.Password = newPassword;
                            this.txtPassword.Text = newPassword;
                        });
                    }
                }
            }
            // Single write: the reported status is the result, the mode flag is cleared so the
            // waiting task in the button handler ends without a second message, and the command
            // area is enabled again.
            if (this.IsWritingCommand)
            {
                this.IsExecuteSucceed = status;
                this.IsWritingCommand = false;
                this.Dispatcher.Invoke(() =>
                {
                    this.CanvasCommands.IsEnabled = true;
                });
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Ready";
                });
                if (status) { MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk); }
                else { MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
            }
            else
            {
                // Reached during the password check and during a full write, and only 001 matters
                // here. Its status becomes IsExecuteSucceed, which VerifyPassword polls; in a full
                // write MultipleWrite sets the flag to true again if it runs through all commands.
                if (commandID == "001")
                {
                    this.IsExecuteSucceed = status;
                    if (!status)
                    { MessageBox.Show("Password is error or read failed !", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                }
            }
        }
        #endregion

        #region 配置多条写方法
        /// <summary>
        /// Shared between MultipleWrite's loop and the MultipleWrite_Command tasks: the position of
        /// the next command to send and whether the previous write has finished its wait.
        /// </summary>
        private int MultipleWrite_Index = 0;
        private bool MultipleWrite_IsNext = true;
        private bool MultipleWrite_IsExit = false;
        /// <summary>
        /// Sends the commands one after another from a background task, starting each only after
        /// the previous MultipleWrite_Command has finished waiting for its answer.
        /// </summary>
        public void MultipleWrite()
        {
            MultipleWrite_Index = 0;
            MultipleWrite_IsNext = true;
            MultipleWrite_IsExit = false;
            this.IsExecute = true;
            this.IsExecuteSucceed = false;
            // With 30 commands allCount is 25, so positions 0 to 25 are written and the last four
            // entries are skipped. With fewer than five commands allCount is negative and the loop
            // reports success without sending anything.
            int allCount = CommandList.Count - 5;
            Task task = new Task(() =>
            {
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Write the configuration, please wait!";
                });
                while (IsAllWriting)
                {
                    if (MultipleWrite_IsExit) { break; }
                    // The index goes past allCount once the last write has been started, and
                    // MultipleWrite_IsNext is set again once that write has finished. Reaching
                    // this point counts as overall success, whatever the status of each single
                    // command.
                    if (MultipleWrite_Index > allCount && MultipleWrite_IsNext)
                    {
                        IsExecuteSucceed = true;
                        break;
                    }
                    // Clearing IsNext before starting a command keeps one write in flight;
                    // MultipleWrite_Command sets it again after its wait, whatever the outcome.
                    if (MultipleWrite_IsNext)
                    {
                        MultipleWrite_IsNext = false;
                        MultipleWrite_Command(MultipleWrite_Index);
                        MultipleWrite_Index++;
                    }
                    // The loop looks once a second, so a command answered at once still takes
                    // about a second, and one with no answer about five to six: up to five seconds
                    // in MultipleWrite_Command plus this pause.
                    System.Threading.Thread.Sleep(1000);
                }
                // Reached on success or when IsAllWriting was cleared elsewhere; in the second
                // case IsExecuteSucceed holds whatever the replies left in it, false unless a 001
                // reply set it.
                this.IsAllWriting = false;
                this.IsExecute = false;
                // The message box is shown inside the synchronous Invoke, so the label turns to
                // Ready only after the user closes it.
                this.btnMulWrite.Dispatcher.Invoke(() =>
                {
                    this.btnMulWrite.IsEnabled = true;
                    if (this.IsExecuteSucceed)
                    { MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk); }
                    else { MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                });
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Ready";
                });
            });
            task.Start();
        }
        /// <summary>
        /// Writes one command on its own task and waits up to five seconds for OnWriteConfig to
        /// move its status away from Executing.
        /// </summary>
        public void MultipleWrite_Command(int i)
        {
            Task task = new Task(() =>
            {
                try
                {
                    Command command = this.CommandList[i];
                    // A command with no content is marked Failed at once; it is still passed to
                    // WriteConfig, but the wait below is skipped because its status is not
                    // Executing.
                    if (String.IsNullOrEmpty(command.CommandContent))
                    { command.ModifyStatus((int)ConfigStatus.Failed); }
                    else
                    { command.ModifyStatus((int)ConfigStatus.Executing); }
                    this.Dispatcher.Invoke(() => { });
                    this._Config.WriteConfig(command);
                    //等待执行;最多执行5S
                    for (int j = 0; (command.Status == (int)ConfigStatus.Executing && j < 5); j++)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // The comparison follows the numeric order of ConfigStatus, so a status that
                    // still counts below Succeed after the wait ends as Failed; changing that
                    // enum's numbering changes this outcome.
                    if (command.Status < (int)ConfigStatus.Succeed)
                    {
                        command.ModifyStatus((int)ConfigStatus.Failed);
                        this.Dispatcher.Invoke(() => { });
                    }
                    // Set for failed commands too, so one command without an answer does not stop
                    // the rest of the full write.
                    this.MultipleWrite_IsNext = true;
                }
                catch (Exception ex)
                { }
            });
            task.Start();
        }
        #endregion

        #region 显示所有配置参数
        /// <summary>
        /// Copies every value from CommandList into the controls in one Invoke on the UI thread.
        /// GetCommandContent gives an empty string for anything it cannot find, so text boxes go
        /// blank and boxes are unticked, except where noted below. An exception in the lambda
        /// passes out of Invoke to the catch below, and the controls after the failing line keep
        /// their previous values.
        /// </summary>
        public void ShowAllConfig()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Fields are numbered from the first value after the ID: for *$$$$$$,018,60#
                    // index 0 gives 60.
                    txt_001_Password.Text = this.GetCommandContent("001", 0);
                    txt_003_SMSNumber.Text = this.GetCommandContent("003", 0);
                    txt_004_LowVoltage.Text = this.GetCommandContent("004", 0);
                    ccb_008_SensorACK.IsChecked = false;
                    // 008 and 030 hold a row of digits; for *$$$$$$,008,1001000# positions 0, 3
                    // and 6 give 1, 1 and 0, the same positions UpdateAllConfig fills from these
                    // three boxes.
                    if (this.GetCommandContent("008", 0) == "1") { ccb_008_SensorACK.IsChecked = true; }
                    ccb_008_Status.IsChecked = false;
                    if (this.GetCommandContent("008", 3) == "1") { ccb_008_Status.IsChecked = true; }
                    ccb_008_ACK.IsChecked = false;
                    if (this.GetCommandContent("008", 6) == "1") { ccb_008_ACK.IsChecked = true; }
                    txt_011_APN.Text = this.GetCommandContent("011", 0);
                    txt_011_UserName.Text = this.GetCommandContent("011", 1);
                    txt_011_Password.Text = this.GetCommandContent("011", 2);
                    rb_015_Model_1.IsChecked = false;
                    rb_015_Model_2.IsChecked = false;
                    // Only 1 selects the second option; 0, any other value or an empty field
                    // selects the first.
                    if (this.GetCommandContent("015", 0) == "1") { rb_015_Model_2.IsChecked = true; }
                    else { rb_015_Model_1.IsChecked = true; }
                    txt_015_IP.Text = this.GetCommandContent("015", 1);
                    txt_015_Port.Text = this.GetCommandContent("015", 2);
                    ccb_016_Status.IsChecked = false;
                    if (this.GetCommandContent("016", 0) == "1") { ccb_016_Status.IsChecked = true; }
                    txt_018_Interval.Text = this.GetCommandContent("018", 0);
                    rb_019_Mode_1.IsChecked = false;
                    rb_019_Mode_2.IsChecked = false;
                    if (this.GetCommandContent("019", 0) == "1") { rb_019_Mode_2.IsChecked = true; }
                    else { rb_019_Mode_1.IsChecked = true; }
                    ccb_020_Status.IsChecked = false;
                    if (this.GetCommandContent("020", 0) == "1") { ccb_020_Status.IsChecked = true; }
                    ccb_030_1.IsChecked = false;
                    ccb_030_2.IsChecked = false;
                    ccb_030_3.IsChecked = false;
                    if (this.GetCommandContent("030", 0) == "1") { ccb_030_1.IsChecked = true; }
                    if (this.GetCommandContent("030", 1) == "1") { ccb_030_2.IsChecked = true; }
                    if (this.GetCommandContent("030", 2) == "1") { ccb_030_3.IsChecked = true; }
                    // Unknown or empty baud text falls back to index 1, the 9600 entry.
                    if (this.GetCommandContent("040", 0) == "1200")
                    { cbb_040_BaudRate.SelectedIndex = 0; }
                    else if (this.GetCommandContent("040", 0) == "9600")
                    { cbb_040_BaudRate.SelectedIndex = 1; }
                    else if (this.GetCommandContent("040", 0) == "19200")
                    { cbb_040_BaudRate.SelectedIndex = 2; }
                    else if (this.GetCommandContent("040", 0) == "38400")
                    { cbb_040_BaudRate.SelectedIndex = 3; }
                    else if (this.GetCommandContent("040", 0) == "57600")
                    { cbb_040_BaudRate.SelectedIndex = 4; }
                    else if (this.GetCommandContent("040", 0) == "115200")
                    { cbb_040_BaudRate.SelectedIndex = 5; }
                    else { cbb_040_BaudRate.SelectedIndex = 1; }
                    // An empty 040 field makes Convert.ToInt32 throw, which ends the whole update
                    // at this line; otherwise the number is used directly as the list index.
                    cbb_040_Data.SelectedIndex = Convert.ToInt32(this.GetCommandContent("040", 1));
                    cbb_040_Number.SelectedIndex = Convert.ToInt32(this.GetCommandContent("040", 2));
                    cbb_040_Parity.SelectedIndex = Convert.ToInt32(this.GetCommandContent("040", 3));
                    ccb_041_1.IsChecked = false;
                    ccb_041_2.IsChecked = false;
                    if (this.GetCommandContent("041", 0) == "1") { ccb_041_2.IsChecked = true; }
                    else { ccb_041_1.IsChecked = true; }
                    txt_042_address.Text = this.GetCommandContent("042", 0);
                    txt_043_Time.Text = this.GetCommandContent("043", 0);
                    txt_044_Time.Text = this.GetCommandContent("044", 0);
                    ccb_127_Status.IsChecked = false;
                    // Any value other than 0, an empty one included, ticks the box, and the same
                    // text goes into the time box; UpdateAllConfig sends 0 when the box is
                    // unticked.
                    if (this.GetCommandContent("127", 0) != "0") { ccb_127_Status.IsChecked = true; }
                    txt_127_Time.Text = this.GetCommandContent("127", 0);
                    ccb_136_Status.IsChecked = false;
                    if (this.GetCommandContent("136", 0) == "1") { ccb_136_Status.IsChecked = true; }
                    // A mode outside 0 to 4 leaves the radio buttons as they were.
                    if (this.GetCommandContent("142", 0) == "0")
                    { rbtn_142_Mode_0.IsChecked = true; }
                    else if (this.GetCommandContent("142", 0) == "1")
                    { rbtn_142_Mode_1.IsChecked = true; }
                    else if (this.GetCommandContent("142", 0) == "2")
                    { rbtn_142_Mode_2.IsChecked = true; }
                    else if (this.GetCommandContent("142", 0) == "3")
                    { rbtn_142_Mode_3.IsChecked = true; }
                    else if (this.GetCommandContent("142", 0) == "4")
                    { rbtn_142_Mode_4.IsChecked = true; }
                    // The 142 fields come as mode, high temperature, low temperature, high
                    // humidity and low humidity, the order UpdateAllConfig writes them.
                    txt_142_LT.Text = this.GetCommandContent("142", 2);
                    txt_142_HT.Text = this.GetCommandContent("142", 1);
                    txt_142_LH.Text = this.GetCommandContent("142", 4);
                    txt_142_HH.Text = this.GetCommandContent("142", 3);
                    // Channel and type go back to their first entries, and the tag box shows the
                    // first channel's tag, read with index 0.
                    cbb_147_ChannelID.SelectedIndex = 0;
                    cbb_147_Type.SelectedIndex = 0;
                    // 147 is parsed apart from the others: GetCommandContent takes the text after
                    // the first | and counts comma fields from 0.
                    txt_147_TagID.Text = this.GetCommandContent("147", 0);
                    txt_148_Time.Text = this.GetCommandContent("148", 0);
                    // Values other than 0 or 1 leave the 200 options unchanged.
                    if (this.GetCommandContent("200", 0) == "0")
                    { rb_200_Model_1.IsChecked = true; }
                    else if (this.GetCommandContent("200", 0) == "1")
                    { rb_200_Model_2.IsChecked = true; }
                    ccb_201_Mode.IsChecked = false;
                    if (this.GetCommandContent("201", 0) == "1") { ccb_201_Mode.IsChecked = true; }
                    txt_201_IP.Text = this.GetCommandContent("201", 1);
                    txt_201_Port.Text = this.GetCommandContent("201", 2);
                    ccb_600_Mode.IsChecked = false;
                    if (this.GetCommandContent("600", 0) == "1") { ccb_600_Mode.IsChecked = true; }
                    txt_600_Interval.Text = this.GetCommandContent("600", 1);
                });
            }
            catch (Exception ex)
            { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }

        }

        /// <summary>
        /// 根据CommandID获取命令内容
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns></returns>
        public string GetCommandContent(String commandID, int index)
        {
            // Any failure, whether no command with that ID (First throws), null content, too few
            // fields or a position past the end, returns an empty string.
            try
            {
                String str = this.CommandList.First(a => a.CommandID == commandID).CommandContent;
                if (commandID == "008")
                {
                    // 008 and 030 return one character of the third comma field after its # is
                    // trimmed: for *$$$$$$,030,1100000# index 1 gives 1.
                    string values = str.Split(',')[2].ToString().TrimEnd('#').ToString();
                    return values.Substring(index, 1);
                }
                if (commandID=="030")
                {
                    string values = str.Split(',')[2].ToString().TrimEnd('#').ToString();
                    return values.Substring(index, 1);
                }
                if (commandID=="147")
                {
                    // 147 has no offset of two: index counts the comma fields after the first |,
                    // so channel index 0 gives the first field there.
                    string commandContent = str.Split('|')[1].ToString();
                    return commandContent.Split(',')[index].ToString();
                }
                // Fields 0 and 1 are the prefix and the ID, so index 0 maps to field 2; for
                // *$$$$$$,142,2,40,5,90,10# index 1 gives 40 and index 4 gives 10 once the # is
                // trimmed.
                return str.Split(',')[index + 2].ToString().TrimEnd('#');
            }
            catch (Exception ex)
            { return ""; }
        }

        /// <summary>
        /// 检查参数有效性
        /// </summary>
        /// <returns></returns>
        public bool CheckCommand()
        {
            // Checks the fields in a fixed order and stops at the first bad one with its own
            // message. Both the single write and the full write call it, so a bad value in any
            // field blocks writing even an unrelated command. A numeric box that is empty or not a
            // whole number makes Convert.ToInt32 throw, which leads to the general message at the
            // end.
            try
            {
                //6位数字
                if (!System.Text.RegularExpressions.Regex.IsMatch(txt_001_Password.Text.ToString(), "^[0-9]{6}$"))
                {
                    MessageBox.Show("001 : Password is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }

                // Up to 25 digits; an empty number passes.
                if (!System.Text.RegularExpressions.Regex.IsMatch(txt_003_SMSNumber.Text.ToString(), "^[0-9]{0,25}$"))
                {
                    MessageBox.Show("003 : SMS Number is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // The voltage must be above 100, so 100 itself fails and 101 passes.
                if (Convert.ToInt32(txt_004_LowVoltage.Text) <= 100)
                {
                    MessageBox.Show("004 : low power alarm voltage is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // Each of the three texts may have at most 27 characters.
                if (txt_011_APN.Text.ToString().Length >= 28 || txt_011_UserName.Text.ToString().Length >= 28 || txt_011_Password.Text.ToString().Length >= 28)
                {
                    MessageBox.Show("011 : APN , username , password  is error (must < 28 chars)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                if (Convert.ToInt32(txt_015_Port.Text.ToString()) > 65535)
                {
                    MessageBox.Show("015 : Port is error [1,65535]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // 0 passes; any other interval must lie in 10 to 6000, so 5 fails and 10 passes.
                if (Convert.ToInt32(txt_018_Interval.Text.ToString()) != 0)
                {
                    if (Convert.ToInt32(txt_018_Interval.Text.ToString()) < 10 || Convert.ToInt32(txt_018_Interval.Text.ToString()) > 6000)
                    {
                        MessageBox.Show("018 : time interval  is error [10,6000]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                        return false;
                    }
                }

                // Exactly two hex digits in either case, such as 0a or 1F; 00 is turned away by
                // the next check.
                if (!System.Text.RegularExpressions.Regex.IsMatch(txt_042_address.Text.ToString(), "^[0-9a-fA-F]{2}$"))
                {
                    MessageBox.Show("042 : address is error [0-F] (2 chars)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                if (txt_042_address.Text.ToString() == "00")
                {
                    MessageBox.Show("042 : address is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // Both bounds are allowed: 0 and 3600 pass, 3601 fails.
                if (Convert.ToInt32(txt_043_Time.Text.ToString()) < 0 || Convert.ToInt32(txt_043_Time.Text.ToString()) > 3600)
                {
                    MessageBox.Show("043 : time is error [0,3600]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                if (Convert.ToInt32(txt_044_Time.Text.ToString()) < 0 || Convert.ToInt32(txt_044_Time.Text.ToString()) > 86400)
                {
                    MessageBox.Show("044 : time is error [0,86400]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // 0 is accepted; any other value must lie in 10 to 6000.
                if (Convert.ToInt32(txt_127_Time.Text.ToString()) != 0)
                {
                    if (Convert.ToInt32(txt_127_Time.Text.ToString()) < 10 || Convert.ToInt32(txt_127_Time.Text.ToString()) > 6000)
                    {
                        MessageBox.Show("127 : time interval is error [10,6000]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                        return false;
                    }
                }
                // Equal low and high limits pass; only a low value above the high one fails.
                if (Convert.ToInt32(txt_142_LT.Text.ToString()) > Convert.ToInt32(txt_142_HT.Text.ToString()))
                {
                    MessageBox.Show("142 : Low temperature can not be higher than high temperature", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                if (Convert.ToInt32(txt_142_LH.Text.ToString()) > Convert.ToInt32(txt_142_HH.Text.ToString()))
                {
                    MessageBox.Show("142 : Low humidity can not be higher than high humidity", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                if ((Convert.ToInt32(txt_148_Time.Text) < 1 || Convert.ToInt32(txt_148_Time.Text) > 1440))
                {
                    MessageBox.Show("148 : time is error [1,1440]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // An empty 201 port is allowed and skips the conversion.
                if (!string.IsNullOrEmpty(txt_201_Port.Text.ToString()) && (Convert.ToInt32(txt_201_Port.Text.ToString()) > 65535))
                {
                    MessageBox.Show("201 : Port is error [1,65535]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                // Both ends are included: 10 and 9999 pass.
                if ((Convert.ToInt32(txt_600_Interval.Text) < 10 || Convert.ToInt32(txt_600_Interval.Text) > 9999))
                {
                    MessageBox.Show("600 : time is error [10,9999]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
            // Reached only through the catch, since every check either returns false or falls
            // through to return true.
            MessageBox.Show("Please check the parameters are wrong!", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No);
            return false;
        }


        /// <summary>
        /// 更新内存中的配置参数
        /// </summary>
        public void UpdateAllConfig()
        {
            // Rebuilds the content of each known command from the controls as *$$$$$$, the ID, the
            // values and a closing #. Commands with other IDs keep their content. Only CommandList
            // changes here; the caller does the sending afterwards. An exception, such as a
            // non-numeric 127 time with its box ticked, ends the loop and leaves the later
            // commands as they were.
            try
            {
                foreach (Command command in CommandList)
                {
                    if (command.CommandID == "001")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,001,{0}#", txt_001_Password.Text.ToString()));
                    }
                    else if (command.CommandID == "003")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,003,{0}#", txt_003_SMSNumber.Text.ToString()));
                    }
                    else if (command.CommandID == "004")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,004,{0}#", txt_004_LowVoltage.Text.ToString()));
                    }
                    else if (command.CommandID == "008")
                    {
                        // Seven digits with the three boxes at positions 0, 3 and 6: SensorACK and
                        // ACK ticked with Status clear gives *$$$$$$,008,1000001#.
                        command.ModifyCommandContent(string.Format("*$$$$$$,008,{0}{1}{2}{3}{4}{5}{6}#",
                             ccb_008_SensorACK.IsChecked == true ? 1 : 0, 0, 0,
                             ccb_008_Status.IsChecked == true ? 1 : 0, 0, 0,
                             ccb_008_ACK.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "011")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,011,{0},{1},{2}#",
                           txt_011_APN.Text, txt_011_UserName.Text, txt_011_Password.Text));
                    }
                    else if (command.CommandID == "015")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,015,{0},{1},{2}#",
                           rb_015_Model_2.IsChecked == true ? 1 : 0, txt_015_IP.Text, txt_015_Port.Text));
                    }
                    else if (command.CommandID == "016")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,016,{0}#",
                           ccb_016_Status.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "018")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,018,{0}#",
                           txt_018_Interval.Text));
                    }
                    else if (command.CommandID == "019")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,019,{0}#",
                           rb_019_Mode_2.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "020")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,020,{0}#",
                           ccb_020_Status.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "030")
                    {
                        // Seven digits again, the three boxes first and four zeros after: only the
                        // first box ticked gives 1000000.
                        command.ModifyCommandContent(string.Format("*$$$$$$,030,{0}{1}{2}{3}{4}{5}{6}#",
                           ccb_030_1.IsChecked == true ? 1 : 0,
                           ccb_030_2.IsChecked == true ? 1 : 0,
                           ccb_030_3.IsChecked == true ? 1 : 0,
                           0,
                           0,
                           0,
                           0));
                    }
                    else if (command.CommandID == "040")
                    {
                        // The baud rate goes as its text and the other three as list indices:
                        // 9600, 8bit, 1bit and No give *$$$$$$,040,9600,0,1,0#.
                        command.ModifyCommandContent(string.Format("*$$$$$$,040,{0},{1},{2},{3}#",
                           cbb_040_BaudRate.SelectedValue,
                           cbb_040_Data.SelectedIndex,
                           cbb_040_Number.SelectedIndex,
                           cbb_040_Parity.SelectedIndex));
                    }
                    else if (command.CommandID == "041")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,041,{0}#",
                          ccb_041_2.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "042")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,042,{0}#",
                          this.txt_042_address.Text));
                    }
                    else if (command.CommandID == "043")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,043,{0}#",
                          this.txt_043_Time.Text));
                    }
                    else if (command.CommandID == "044")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,044,{0}#",
                          this.txt_044_Time.Text));
                    }
                    else if (command.CommandID == "127")
                    {
                        // The time is sent only when the box is ticked; otherwise 0 goes out,
                        // which ShowAllConfig shows as an unticked box.
                        int time = 0;
                        if (ccb_127_Status.IsChecked == true)
                        { time = Convert.ToInt32(txt_127_Time.Text); }
                        command.ModifyCommandContent(string.Format("*$$$$$$,127,{0}#", time));
                    }
                    else if (command.CommandID == "136")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,136,{0}#",
                          ccb_136_Status.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "142")
                    {
                        // Mode 0 is used when Mode_0 or no option is ticked.
                        int mode = 0;
                        if (rbtn_142_Mode_1.IsChecked == true)
                        { mode = 1; }
                        else if (rbtn_142_Mode_2.IsChecked == true)
                        { mode = 2; }
                        else if (rbtn_142_Mode_3.IsChecked == true)
                        { mode = 3; }
                        else if (rbtn_142_Mode_4.IsChecked == true)
                        { mode = 4; }
                        // High values come before low ones: mode 2 with temperatures 5 to 40 and
                        // humidity 10 to 90 gives *$$$$$$,142,2,40,5,90,10#.
                        command.ModifyCommandContent(string.Format("*$$$$$$,142,{0},{1},{2},{3},{4}#",
                         mode, txt_142_HT.Text, txt_142_LT.Text, txt_142_HH.Text, txt_142_LH.Text));
                    }
                    else if (command.CommandID == "147")
                    {
                        // 147 always gets a fixed 1 here; tags are sent by the 147 buttons in
                        // their own 144, 145 and 146 frames.
                        command.ModifyCommandContent(string.Format("*$$$$$$,147,{0}#", 1));
                    }
                    else if (command.CommandID == "148")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,148,{0}#",
                          this.txt_148_Time.Text));
                    }
                    else if (command.CommandID == "200")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,200,{0}#",
                          rb_200_Model_2.IsChecked == true ? 1 : 0));
                    }
                    else if (command.CommandID == "201")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,201,{0},{1},{2}#",
                          ccb_201_Mode.IsChecked == true ? 1 : 0, txt_201_IP.Text, txt_201_Port.Text));
                    }
                    else if (command.CommandID == "600")
                    {
                        command.ModifyCommandContent(string.Format("*$$$$$$,600,{0},{1}#",
                          ccb_600_Mode.IsChecked == true ? 1 : 0, txt_600_Interval.Text));
                    }
                }
            }
            catch (Exception ex)
            { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
        }
        #endregion

        #region 按钮事件
        #region 1.btn连接设备串口
        /// <summary>
        /// Connects when not running; otherwise disconnects, unless an operation is still waiting
        /// for its answer.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsRunning)
            { this.Run(); }
            else
            {
                if (this.IsExecute)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                this.Stop();
            }
        }
        #endregion

        #region 3.btn0005 IC 卡配置
        private void cbb_147_ChannelID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the tag stored for the chosen channel: the selected index picks the field
            // after the | in the 147 content.
            try { this.txt_147_TagID.Text = GetCommandContent("147", this.cbb_147_ChannelID.SelectedIndex); }
            catch (Exception)
            { }
        }
        #endregion

        #region 4.定义密码
        /// <summary>
        /// 简要说明:验证密码，然后读取所有配置参数并显示出来。
        /// </summary>
        public void VerifyPassword()
        {
            // Does nothing unless the port is running. The password is read here on the calling
            // thread, because the task below cannot touch controls directly.
            if (IsRunning)
            {
                string password = txtPassword.Text.ToString();

                // IsExecute has to be set before sending so OnWriteConfig accepts the 001 answer;
                // its else branch puts that answer's status into IsExecuteSucceed.
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                Task task = new Task(() =>
                {
                    try
                    {
                        Command command001 = null;
                        foreach (Command c in this.CommandList)
                        {
                            if (c.CommandID == "001")
                            {
                                command001 = c;
                                // The password fills both places in the frame: 123456 gives
                                // *123456,001,123456#. The changed content stays in CommandList
                                // until UpdateAllConfig rebuilds 001.
                                command001.ModifyCommandContent(string.Format("*{0},001,{0}#", password));
                                break;
                            }
                        }
                        this._Config.WriteConfig(command001);
                        bool executeStatus = false;
                        //等待执行;最多执行5S
                        for (int i = 0; i < 5; i++)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (this.IsExecuteSucceed)
                            {
                                executeStatus = true;
                                break;
                            }
                        }
                        // IsExecute is cleared before ReadAllConfig, which sets it again for its
                        // own wait.
                        this.IsExecute = false;
                        if (this.IsExecuteSucceed)
                        {
                            this.IsExecuteSucceed = false;
                            this.ReadAllConfig();
                        }
                        else
                        {
                            if (!executeStatus)
                            { MessageBox.Show("Password is error or read failed!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                            // A wrong password or no answer closes the connection.
                            this.Stop();
                        }
                    }
                    catch (Exception ex)
                    { }
                });
                task.Start();
            }
        }
        #endregion

        #region 5.读取所有配置
        /// <summary>
        /// 读取所有配置参数
        /// </summary>
        public void ReadAllConfig()
        {
            try
            {
                // Runs only while connected. Sends the full read request at most twice, and
                // OnReadConfig sets IsExecuteSucceed when the 600 reply arrives. The flag is
                // checked only before each attempt and each attempt sleeps ten seconds, so a read
                // that succeeds at once still takes ten seconds, and one with no answer takes
                // twenty before the failure message.
                if (IsRunning)
                {
                    this.IsAllReading = true;
                    this.Dispatcher.Invoke(() =>
                    {
                        btnRead.IsEnabled = false;
                    });
                    this.IsExecute = true;
                    this.IsExecuteSucceed = false;
                    Task task = new Task(() =>
                    {
                        try
                        {
                            for (int readCount = 0; readCount < 2; readCount++)
                            {
                                if (this.IsExecuteSucceed)
                                { break; }
                                this.labState.Dispatcher.Invoke(() =>
                                {
                                    this.labState.Content = "Reading the configuration, please wait!";
                                });
                                _Config.ReadConfig();
                                System.Threading.Thread.Sleep(10 * 1000);
                            }
                            this.IsExecute = false;
                            if (!IsExecuteSucceed)
                            { MessageBox.Show("Read all config failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                            this.btnRead.Dispatcher.Invoke(() =>
                            {
                                // IsAllReading is cleared on the UI thread together with
                                // re-enabling the read button, so the write buttons stay blocked
                                // until the button is usable again.
                                this.IsAllReading = false;
                                btnRead.IsEnabled = true;
                            });
                            this.labState.Dispatcher.Invoke(() =>
                            {
                                this.labState.Content = "Ready";
                            });
                        }
                        catch (Exception ex)
                        { }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            { MessageBox.Show("Read all config failed", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Refused during a full write. Reading again goes through VerifyPassword, which checks
            // the password before ReadAllConfig runs.
            if (this.IsAllWriting)
            {
                MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                btnRead.IsEnabled = false;
            });
            this.VerifyPassword();
        }
        #endregion

        #region 配置一键保存按钮
        private void btnMulWrite_Click(object sender, RoutedEventArgs e)
        {
            // Validates the controls, copies them into CommandList and then starts the full write;
            // nothing happens when not connected.
            try
            {
                if (this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (IsRunning)
                {
                    if (!this.CheckCommand())
                    { return; }
                    this.UpdateAllConfig();
                    // IsAllWriting must be true before MultipleWrite starts, because its loop runs
                    // only while the flag is set and would otherwise end at once.
                    this.IsAllWriting = true;
                    btnMulWrite.IsEnabled = false;
                    this.MultipleWrite();
                }
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion

        #region 连接设备串口原始数据显示窗口
        private void btnPutLog_Click(object sender, RoutedEventArgs e)
        {
            // The same button opens the raw data window or closes it and drops the reference.
            if (this._SerialInputData == null)
            {
                _SerialInputData = new SerialInputData();
                _SerialInputData.Show();
            }
            else
            {
                _SerialInputData.Close();
                _SerialInputData = null;
            }
        }

        /// <summary>
        /// 显示串口原始数据
        /// </summary>
        /// <param name="str"></param>
        private void InputLog(string str)
        {
            // Runs on the UI thread through the receive handler and writes only while the raw data
            // window is open.
            if (this._SerialInputData != null)
            {
                // Once the document holds more than 1000 blocks it is emptied and a marker line is
                // written, which keeps the box from growing without bound.
                if (_SerialInputData.rtxtCOM.Document.Blocks.Count > 1000)
                {
                    _SerialInputData.rtxtCOM.Document.Blocks.Clear();
                    _SerialInputData.rtxtCOM.AppendText("\n ********************* \n Clear Input Data \n ********************* \n ");
                }
                _SerialInputData.rtxtCOM.AppendText(str);
                // While the window is paused the text is still added, but the view does not follow
                // it.
                if (!_SerialInputData.IsPause)
                { _SerialInputData.rtxtCOM.ScrollToEnd(); }
            }
        }
        #endregion

        #region 读命令
        private void btnReadCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads one command, whose ID comes from the button's Tag; refused during a full
                // read or write.
                if (this.IsAllWriting || this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
                string commandID = button.Tag.ToString();
                // The flags are set before the request goes out so OnReadConfig, which ignores
                // replies while IsExecute is false, can accept a quick answer.
                this.IsReadingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Reading the configuration, please wait!";
                });
                _Config.ReadConfig(commandID);
                Task task = new Task(() =>
                {
                    // Waits up to five seconds, looking once a second; on success OnReadConfig has
                    // already shown the result and re-enabled the command area.
                    for (int i = 0; i < 5; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (this.IsExecuteSucceed)
                        { break; }
                    }
                    this.IsExecute = false;
                    if (!this.IsExecuteSucceed)
                    {
                        MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        });
                        this.labState.Dispatcher.Invoke(() =>
                        {
                            this.labState.Content = "Ready";
                        });
                    }
                    // Cleared in every case so the next operation starts without the single-read
                    // mode.
                    this.IsReadingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            { MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion

        #region 写命令
        private void btnWriteCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes one command chosen by the button's Tag, after validating every field and
                // rebuilding CommandList from the controls.
                if (this.IsAllWriting || this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!this.CheckCommand())
                { return; }
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
                string commandID = button.Tag.ToString();
                this.UpdateAllConfig();//先把内存中的配置参数更改了;配置参数用于设置的时候使用
                this.IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Write the configuration, please wait!";
                });
                Command command = null;
                foreach (Command c in this.CommandList)
                {
                    if (c.CommandID == commandID)
                    {
                        command = c;
                        break;
                    }
                }
                // If no command has the Tag's ID, null is passed to WriteConfig.
                _Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    // Wait time in seconds: 10 by default, 20 for 990, 991 and 500, and 600, ten
                    // minutes, for 999.
                    int count = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        count = 20;
                    }
                    else if (commandID == "999")
                    {
                        count = 600;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (this.IsExecuteSucceed || !this.IsWritingCommand)
                        { break; }
                    }
                    this.IsExecute = false;
                    // OnWriteConfig clears IsWritingCommand once it has shown the device's answer.
                    if (!this.IsExecuteSucceed && this.IsWritingCommand)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        });
                        this.labState.Dispatcher.Invoke(() =>
                        {
                            this.labState.Content = "Ready";
                        });
                    }
                    this.IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion

        #region 透传
        private void btnCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the text of txtCommand as it is, with an empty ID and IsResponse false.
                // IsExecute stays false, so OnReadConfig and OnWriteConfig ignore any answer,
                // which can still be seen in the raw data window.
                if (this.IsExecute)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                Command command = new Command();
                command.CommandID = "";
                command.ModifyCommandContent(txtCommand.Text.ToString());
                command.IsResponse = false;
                _Config.WriteConfig(command);
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion

        #region btn0005 IC 卡配置
        private void btnAdd_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Adds a tag for one channel with a 144 frame: type Pressure Sensor at index 1,
                // channel 3 and tag ABCD1234 give *$$$$$$,144,1,3,ABCD1234#. The tag must be
                // exactly eight characters after trimming.
                if (this.IsAllWriting || this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (this.txt_147_TagID.Text.ToString().Trim().Length != 8)
                {
                    MessageBox.Show("147 : tagid is error (8 character)", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                string commandID = "147";
                this.UpdateAllConfig();//先把内存中的配置参数更改了;配置参数用于写的时候使用
                this.IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Write the configuration, please wait!";
                });
                // The Command object is new and carries ID 147 while its frame text uses 144, so
                // the 147 entry in CommandList keeps its content.
                Command command = new Command();
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,144," + this.cbb_147_Type.SelectedIndex.ToString() + "," + this.cbb_147_ChannelID.SelectedValue.ToString() + "," + this.txt_147_TagID.Text.ToString().Trim() + "#");
                _Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    // Five seconds per attempt, so up to ten seconds including the second send.
                    int count = 5;
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (this.IsExecuteSucceed || !this.IsWritingCommand)
                        { break; }
                    }
                    if (!this.IsExecuteSucceed && this.IsWritingCommand)
                    {
                        // If there is no reply, the frame is sent again without the type field, and
                        // its answer is awaited as long.
                        this.Dispatcher.Invoke(() =>
                        {
                            // The second frame reads the controls again, which has to happen on
                            // the UI thread: channel 3 and tag ABCD1234 give
                            // *$$$$$$,144,3,ABCD1234#.
                            command.ModifyCommandContent("*$$$$$$,144," + this.cbb_147_ChannelID.SelectedValue.ToString() + "," + this.txt_147_TagID.Text.ToString().Trim() + "#");
                            _Config.WriteConfig(command);
                        });
                        for (int i = 0; i < count; i++)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (this.IsExecuteSucceed || !this.IsWritingCommand)
                            { break; }
                        }
                    }
                    this.IsExecute = false;
                    // OnWriteConfig clears IsWritingCommand once it has shown the device's answer.
                    if (!this.IsExecuteSucceed && this.IsWritingCommand)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        });
                        this.labState.Dispatcher.Invoke(() =>
                        {
                            this.labState.Content = "Ready";
                        });
                    }
                    this.IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void btnDelete_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the tag of the chosen channel with a 145 frame of type index and channel
                // text: type 0 and channel 3 give *$$$$$$,145,0,3#.
                if (this.IsAllWriting || this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (this.txt_147_TagID.Text.ToString().Trim().Length != 8)
                {
                    MessageBox.Show("147 : tagid is error (8 character)", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                string commandID = "147";
                this.UpdateAllConfig();//先把内存中的配置参数更改了;配置参数用于写的时候使用
                this.IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Write the configuration, please wait!";
                });
                Command command = new Command();
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,145," + this.cbb_147_Type.SelectedIndex.ToString() + "," + this.cbb_147_ChannelID.SelectedValue.ToString() + "#");
                _Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    // commandID is 147 here, so the wait is ten seconds.
                    int count = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        count = 20;
                    }
                    else if (commandID == "999")
                    {
                        count = 600;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (this.IsExecuteSucceed || !this.IsWritingCommand)
                        { break; }
                    }
                    this.IsExecute = false;
                    // OnWriteConfig clears IsWritingCommand once it has shown the device's answer.
                    if (!this.IsExecuteSucceed && this.IsWritingCommand)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        });
                        this.labState.Dispatcher.Invoke(() =>
                        {
                            this.labState.Content = "Ready";
                        });
                    }
                    this.IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void btnDeleteAll_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the fixed 146 frame, which carries no tag or channel, and waits up to ten
                // seconds for the answer like the other 147 buttons.
                if (this.IsAllWriting || this.IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string commandID = "147";
                this.UpdateAllConfig();//先把内存中的配置参数更改了;配置参数用于写的时候使用
                this.IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                this.IsExecute = true;
                this.IsExecuteSucceed = false;
                this.labState.Dispatcher.Invoke(() =>
                {
                    this.labState.Content = "Write the configuration, please wait!";
                });
                Command command = new Command();
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,146,1#");
                _Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    int count = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        count = 20;
                    }
                    else if (commandID == "999")
                    {
                        count = 600;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (this.IsExecuteSucceed || !this.IsWritingCommand)
                        { break; }
                    }
                    this.IsExecute = false;
                    // OnWriteConfig clears IsWritingCommand once it has shown the device's answer.
                    if (!this.IsExecuteSucceed && this.IsWritingCommand)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        });
                        this.labState.Dispatcher.Invoke(() =>
                        {
                            this.labState.Content = "Ready";
                        });
                    }
                    this.IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion
        #endregion

        #region 是否保存数据
        /// <summary>
        /// 将数据保存到用户选择的文件
        /// </summary>
        /// <param name="data"></param>
        public void SaveData(string data)
        {
            // Asks for a file name, proposing Log_ with the current time as yyyyMMdd_HHmmss and
            // .txt, and writes the text only if the user confirms. Errors are logged with their
            // stack trace.
            try
            {
                //<===创建SaveFileDialog对象
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

                saveFileDialog.Title = "Save File";

                //<===创建一个过滤器（可选操作）
                saveFileDialog.Filter = "File（.txt）|*.txt|All File|*.*";

                //<===另存时用时间定义文件名文件默认名
                saveFileDialog.FileName = "Log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

                //<===打开对话框
                if (saveFileDialog.ShowDialog() == true) //打开对话框
                {   //Create a StreamWriter object
                    // false overwrites an existing file instead of appending to it.
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(saveFileDialog.FileName, false)) //Pass to the StreamWriter constructor
                    {
                        // Two threads calling SaveData cannot convert and write in this block at
                        // the same time.
                        lock (this)
                        {
                            // Converts line ends, bare line feeds or already CRLF, to the platform
                            // line break so the saved text shows its lines in common Windows editors.
                            data = data.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                            outputFile.Write(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            { LogHelper.WriteLog(LogFile.Debug, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
                }
        }
        #endregion
    }
}

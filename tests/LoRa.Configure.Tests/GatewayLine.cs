/*
 * Runs the program's serial protocol end to end over a virtual line. socat links two
 * pseudo-terminals in a fresh temp folder; the program's SerialPortServer opens one, and a plain
 * SerialPort playing the gateway opens the other. Received text reaches Config.Analysis only while
 * the server reports running, and the analysed characters are counted so Reply can wait until the
 * program has taken in the whole reply. RecordingListener queues what the protocol reports. Every
 * wait polls each 10 ms and throws TimeoutException after five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using LoRa.Configure.Config;
using LoRa.Configure.Model;
using WXJ.SerialPort;

namespace LoRa.Configure.Tests
{
    /// <summary>
    /// Records what the protocol tells its listener; it stands where MainWindow stands.
    /// </summary>
    public class RecordingListener : IConfigListener
    {
        /// <summary>
        /// Concurrent queues, because Analysis runs on the port's receive thread while the test
        /// thread reads them.
        /// </summary>
        public ConcurrentQueue<(string CommandID, string Content)> Reads = new ConcurrentQueue<(string, string)>();

        public ConcurrentQueue<(string CommandID, bool Status)> Writes = new ConcurrentQueue<(string, bool)>();

        public void OnReadConfig(string commandID, Command command)
        {
            // A failed read passes a null command, so Content is null then.
            Reads.Enqueue((commandID, command?.CommandContent));
        }

        public void OnWriteConfig(string commandID, bool status, string data)
        {
            Writes.Enqueue((commandID, status));
        }
    }

    /// <summary>
    /// A serial pty pair made by socat. The program's end is a real SerialPortServer joined to
    /// Protocol.LoRa as MainWindow.Run joins them; the test plays the gateway on the other end.
    /// </summary>
    public class GatewayLine : IDisposable
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);

        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "lora-" + Guid.NewGuid().ToString("N"));

        private readonly Process _Socat;

        private readonly System.IO.Ports.SerialPort _Gateway;

        private readonly StringBuilder _Received = new StringBuilder();

        private bool _IsRunning;

        private int _Sent;

        /// <summary>
        /// Added to with Interlocked on the port's thread; _Sent is changed only on the test
        /// thread.
        /// </summary>
        private int _Analysed;

        public SerialPortServer Server { get; }

        public Config.Protocol.LoRa Config { get; }

        public RecordingListener Listener { get; } = new RecordingListener();

        public GatewayLine(string password)
        {
            Directory.CreateDirectory(_Folder);
            string program = Path.Combine(_Folder, "A");
            string gateway = Path.Combine(_Folder, "B");
            _Socat = Process.Start("socat", new[] { "pty,raw,echo=0,link=" + program, "pty,raw,echo=0,link=" + gateway });
            // socat creates the links after it starts, so both must exist before either port is
            // opened.
            WaitFor(() => File.Exists(program) && File.Exists(gateway));

            _Gateway = new System.IO.Ports.SerialPort(gateway, 9600);
            _Gateway.Open();

            Server = new SerialPortServer(program, 9600);
            Server.OnRunning += () => _IsRunning = true;
            Server.OnClosed += message => _IsRunning = false;
            Server.OnRevData += data =>
            {
                // Text that arrives while the server is not running is neither analysed nor
                // counted, so a Reply made then times out.
                if (_IsRunning)
                {
                    Config.Analysis(data);
                    Interlocked.Add(ref _Analysed, data.Length);
                }
            };
            Server.Run();
            Config = new Config.Protocol.LoRa(Server, Listener);
            Config.Password = password;
        }

        /// <summary>
        /// Reads what the program sent until it holds length characters, and returns them.
        /// </summary>
        public string Receive(int length)
        {
            WaitFor(() =>
            {
                _Received.Append(_Gateway.ReadExisting());
                return _Received.Length >= length;
            });
            // Exactly length characters are taken and any surplus is kept: with 12 buffered,
            // Receive(8) returns the first 8 and leaves 4 for the next call.
            string text = _Received.ToString(0, length);
            _Received.Remove(0, length);
            return text;
        }

        /// <summary>
        /// Writes the gateway's reply and returns once the program has analysed all of it.
        /// </summary>
        public void Reply(string text)
        {
            _Sent += text.Length;
            _Gateway.Write(text);
            // The counts are running totals: after 5 characters analysed, a 10-character reply
            // sets _Sent to 15 and waits for _Analysed to reach 15.
            WaitFor(() => Volatile.Read(ref _Analysed) >= _Sent);
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > Bound)
                    throw new TimeoutException("Nothing came within " + Bound);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // The folder holding the links is deleted only after both ports are closed and socat
            // has exited.
            Server.Dispose("");
            _Gateway.Close();
            _Socat.Kill();
            _Socat.WaitForExit();
            Directory.Delete(_Folder, true);
        }
    }
}

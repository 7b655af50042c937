/*
 * Tests the LoRa protocol over a serial line, with the test acting as the gateway. Each test sends
 * a read or write through line.Config and takes the frame the gateway got with line.Receive. It
 * then answers with line.Reply, written as device text: "ComdType:" sections that close with "CMD
 * OK". Last, it checks the results that line.Listener recorded, in order, as (commandID, command
 * or frame) reads and (commandID, status) writes. A reply goes out only after the frame has been
 * received, so each answer meets a write that is waiting for it.
 */
using System;
using System.Linq;
using LoRa.Configure.Config;
using LoRa.Configure.Model;
using Xunit;

namespace LoRa.Configure.Tests
{
    /// <summary>
    /// Each job of the protocol, driven through a real serial line with the test as the gateway.
    /// </summary>
    public class LoRaTests
    {
        /// <summary>
        /// Only the ID and content are set, so IsResponse keeps its default of true and the command
        /// waits for a reply.
        /// </summary>
        private static Command Frame(string commandID, string content)
        {
            Command command = new Command() { CommandID = commandID };
            command.ModifyCommandContent(content);
            return command;
        }

        /// <summary>
        /// Writes the command as the window does, answers it with reply once the gateway has it,
        /// and returns the frame that the gateway received.
        /// </summary>
        private static string WriteAndReply(GatewayLine line, Command command, string reply)
        {
            line.Config.WriteConfig(command);
            // The gateway gets the frame with the password in place of "$$$$$$", so the count is
            // taken after that swap: "*$$$$$$,018,60#" with "654321" becomes "*654321,018,60#", 15
            // characters.
            string frame = line.Receive(command.CommandContent.Replace("$$$$$$", line.Config.Password).Length);
            line.Reply(reply);
            return frame;
        }

        [Fact]
        public void Unlock_ReportsThePasswordCheck()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                // As VerifyPassword builds it.
                Command command001 = line.Config.GetCommand("001");
                // Here the password is already written into the frame, so it has no placeholder to
                // replace.
                command001.ModifyCommandContent("*123456,001,123456#");

                // The unlock waits for the device: a success reported at once would stand first.
                Assert.Equal("*123456,001,123456#",
                    WriteAndReply(line, command001, "ComdType:001\r\nPassword:123456\r\nCMD OK\r\n"));
                // The same frame, answered with the wrong-password text, must be reported as a
                // failed write.
                WriteAndReply(line, command001, "The password is error!\r\nCMD OK\r\n");

                Assert.Equal(new[] { ("001", true), ("001", false) }, line.Listener.Writes);
            }
        }

        [Fact]
        public void ReadAll_ReportsEachSectionOnceTheReplyIsComplete()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                line.Config.ReadConfig();
                // A full read starts by sending the three characters "#DE".
                Assert.Equal("#DE", line.Receive(3));

                line.Reply("ComdType:003\r\nSMSNumber:13800000000\r\n"
                    + "ComdType:008\r\na:1\r\nb:0\r\nc:1\r\nd:1\r\ne:0\r\nf:0\r\ng:1\r\n"
                    + "ComdType:015\r\nMode:1 (domain)\r\nIP/Domain Name:example.org\r\nPort:9000\r\n");
                // This first part has no "CMD OK", so no read may be reported yet.
                Assert.Empty(line.Listener.Reads);
                line.Reply("ComdType:040\r\nBaudRate:9600\r\nWordLength:8\r\nStopBits:1\r\nParity:0\r\n"
                    + "ComdType:142\r\nMode:2\r\nTempH:30\r\nTempL:10\r\nRhH:80\r\nRhL:20\r\n"
                    + "ComdType:147\r\ncount:2\r\nChannel:3 Tag ID:AAAA0003\r\nChannel:10 Tag ID:AAAA0010\r\n"
                    + "ComdType:600\r\nstate:1\r\ntimeinterval:60\r\n"
                    + "CMD OK\r\n");

                // Tags on channels 3 and 10 take slots 3 and 10; "Channel:1 " matches neither.
                string[] tags = Enumerable.Repeat(" ", 100).ToArray();
                // Each slot index is the channel minus one, and empty slots hold " ".
                tags[2] = "AAAA0003";
                tags[9] = "AAAA0010";
                // The frames are rebuilt from the reply fields. The a to g flags 1,0,1,1,0,0,1
                // become "1011001", and "Mode:1 (domain)" becomes 1. Sections the reply lacks
                // (001, 500, 990, 991) still appear, with fixed frames, in this order.
                Assert.Equal(new[]
                {
                    ("001", "*$$$$$$,001,000000#"),
                    ("003", "*$$$$$$,003,13800000000#"),
                    ("008", "*$$$$$$,008,1011001#"),
                    ("015", "*$$$$$$,015,1,example.org,9000#"),
                    ("040", "*$$$$$$,040,9600,8,1,0#"),
                    ("142", "*$$$$$$,142,2,30,10,80,20#"),
                    ("147", "*$$$$$$,147,1#|" + string.Join(",", tags)),
                    ("600", "*$$$$$$,600,1,60#"),
                    ("500", "*$$$$$$,500#"),
                    ("990", "*$$$$$$,990,099#"),
                    ("991", "*$$$$$$,991#"),
                }, line.Listener.Reads);
            }
        }

        [Fact]
        public void ReadOne_ReportsOnlyTheAskedSection()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                line.Config.ReadConfig("015");
                // Reading one section sends "#D5" followed by its ID, six characters for "015".
                Assert.Equal("#D5015", line.Receive(6));
                line.Reply("ComdType:015\r\nMode:0\r\nIP/Domain Name:example.net\r\nPort:5000\r\n"
                    + "ComdType:016\r\nstate:1\r\nCMD OK\r\n");

                // The 016 section in the same reply is ignored, because only 015 was asked for.
                Assert.Equal(new[] { ("015", "*$$$$$$,015,0,example.net,5000#") }, line.Listener.Reads);
            }
        }

        [Fact]
        public void WriteOne_SendsThePasswordAndReportsTheDevicesVerdict()
        {
            using (GatewayLine line = new GatewayLine("654321"))
            {
                Command command = Frame("018", "*$$$$$$,018,60#");

                Assert.Equal("*654321,018,60#",
                    WriteAndReply(line, command, "ComdType:018\r\ntimeinterval:60\r\nCMD OK\r\n"));
                // Error text under the same ComdType turns the second write into a failure.
                WriteAndReply(line, command, "ComdType:018\r\nThe command formart is error!\r\nCMD OK\r\n");

                Assert.Equal(new[] { ("018", true), ("018", false) }, line.Listener.Writes);
            }
        }

        [Fact]
        public void RawFrame_IsReportedWithoutAReply()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                // As btnCommand_Click sends the typed frame.
                Command command = Frame("", "*123456,991#");
                // With no reply expected, the write is reported at once with the empty ID. That is
                // why the check on Writes comes before Receive.
                command.IsResponse = false;

                line.Config.WriteConfig(command);

                Assert.Equal(new[] { ("", true) }, line.Listener.Writes);
                // "*123456,991#" is 12 characters, sent exactly as typed.
                Assert.Equal("*123456,991#", line.Receive(12));
            }
        }

        [Fact]
        public void QueueResetAndReboot_SucceedOnAnyCmdOk()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                // These three are reported as successes even though each reply carries error text
                // before "CMD OK".
                foreach (string commandID in new[] { "500", "990", "991" })
                {
                    WriteAndReply(line, Frame(commandID, "*$$$$$$," + commandID + "#"),
                        "The command formart is error!\r\nCMD OK\r\n");
                }

                Assert.Equal(new[] { ("500", true), ("990", true), ("991", true) }, line.Listener.Writes);
            }
        }

        [Fact]
        public void ClosedPort_ReportsFailureAtOnce()
        {
            using (GatewayLine line = new GatewayLine("123456"))
            {
                // Closing the port first makes the read and the write fail without any reply.
                line.Server.Dispose("");

                line.Config.ReadConfig();
                line.Config.WriteConfig(Frame("018", "*$$$$$$,018,60#"));

                // A failed full read is reported under "DE" with a null command.
                Assert.Equal(new[] { ("DE", (string)null) }, line.Listener.Reads);
                Assert.Equal(new[] { ("018", false) }, line.Listener.Writes);
            }
        }

        [Fact]
        public void ConfigFactory_KnowsOnlyLoRa()
        {
            Assert.IsType<Config.Protocol.LoRa>(ConfigFactory.GetConfigInstantiation("LoRa", null, null));
            // The name match is case-sensitive, so "lora" gets null.
            Assert.Null(ConfigFactory.GetConfigInstantiation("lora", null, null));
            Assert.Null(ConfigFactory.GetConfigInstantiation("Other", null, null));
        }
    }
}

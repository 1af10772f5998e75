/*
 * Checks how connections are kept and dropped. A '0' packet from a PPC closes only that PPC, and
 * only after a delay. A peer from an address the fixture did not configure is refused, and its
 * packet sets no flag. UtMessageControl used directly passes connects and packets to
 * SocketCallbackEvent and sends back to the right peer, and a second connection from the same
 * address replaces the first. UtLog writes only once it has a file name. The direct
 * UtMessageControl tests listen on F.Port + 1 and + 2, apart from the fixture's own listener.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoRo;
using ObvoRo.CommonDefine;
using ObvoRo.MessageCenter;
using Xunit;

namespace PG2_ALL.Tests
{
    [Collection("Cpc")]
    public class ConnectionTests : CpcTest
    {
        public ConnectionTests(CpcFixture fixture) : base(fixture)
        {
        }

        private static TcpClient Client(string from, int port)
        {
            TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0));
            client.Connect("127.0.0.5", port);
            return client;
        }

        [Fact]
        public void DisconnectPacketClosesThePpcConnection()
        {
            CpcFixture.Send(F.Ppc[3], '0', new byte[1]);
            // One second later the PPC still counts as connected; the close comes later, and the
            // test waits up to 20 seconds for it.
            Thread.Sleep(1000);
            Assert.True(Lix.GetPpcIsConnect(3));
            CpcFixture.WaitFor(() => !Lix.GetPpcIsConnect(3), 20);
            Assert.True(Lix.GetPpcIsConnect(2));
            Assert.True(Lix.GetInMaterialIsConnect());

            // Reconnected so that later tests on the shared fixture find all four PPCs again.
            F.ConnectPpc(3);
            CpcFixture.WaitFor(() => Lix.GetPpcIsConnect(3));
        }

        [Fact]
        public void UnknownAddressIsRefused()
        {
            Lix.SetLoadFile("Refused");
            F.ReceiveAll('I');
            using (TcpClient stranger = Client("127.0.0.10", F.Port))
            {
                CpcFixture.Send(stranger, 'i', new byte[1]);
                CpcFixture.WaitFor(() => CpcFixture.LogText().Contains("Visitor IP:127.0.0.10"));
                CpcFixture.WaitFor(() => CpcFixture.LogText().Contains("UnKnowed Visitor IP, Connect Cancel!"));
                Thread.Sleep(200);
                // A load-file command is pending, yet no flag is set, so the stranger's 'i' was
                // not taken as an answer.
                for (int i = 0; i < 4; i++)
                    Assert.False(Lix.ReadLoadFileOKFlag(i));
            }
        }

        [Fact]
        public void MessageCenterExchangesPacketsWithPpcAndLocalPeer()
        {
            int port = F.Port + 1;
            List<string> received = new List<string>();
            UtMessageControl control = new UtMessageControl("Test", 2);
            control.SocketCallbackEvent += (index, info, kind) =>
            {
                lock (received)
                    received.Add(index + ":" + (char)info.cType + ":" + kind + ":" + info.nLen + ":" + info.pDataBuf[0]);
            };
            Assert.False(control.SetPpcIp(2, "127.0.0.7"));
            Assert.True(control.SetPpcIp(1, "127.0.0.7"));
            Assert.True(control.Connect("127.0.0.5", port));

            using (TcpClient ppc = Client("127.0.0.7", port))
            using (TcpClient local = Client("127.0.0.1", port))
            {
                CpcFixture.WaitFor(() => control.PPC_Connecting[1] && control.Local_Connecting);
                CpcFixture.Send(ppc, 'F', new byte[] { 9, 0 });
                CpcFixture.WaitFor(() => received.Count == 3);
                CpcFixture.Send(local, '4', new byte[] { 8 });
                CpcFixture.WaitFor(() => received.Count == 4);
                byte[] packet = CpcFixture.Packet('G', new byte[] { 7 });
                // The packet is written in two parts 200 ms apart, and the callback still gets a
                // single 'G' packet with the right length and byte.
                ppc.GetStream().Write(packet, 0, 3);
                Thread.Sleep(200);
                ppc.GetStream().Write(packet, 3, packet.Length - 3);
                CpcFixture.WaitFor(() => received.Count == 5);
                Assert.Equal(new[] { "1:1:0:0:0", "10:1:1:0:0", "1:F:0:2:9", "10:4:1:1:8", "1:G:0:1:7" }, received);

                byte[] data;
                control.SendData(1, 'I', new byte[] { 65, 66 }, 2);
                Assert.Equal('I', CpcFixture.Receive(ppc, out data));
                // The byte after the two sent bytes is zero.
                Assert.Equal(new byte[] { 65, 66, 0 }, new[] { data[0], data[1], data[2] });
                control.SendDataLocal(0, '3', new byte[] { 67 }, 1);
                Assert.Equal('3', CpcFixture.Receive(local, out data));
                Assert.Equal(67, data[0]);
            }
            CpcFixture.WaitFor(() => !control.PPC_Connecting[1] && !control.Local_Connecting);
        }

        [Fact]
        public void ReconnectFromTheSameAddressReplacesTheOldConnection()
        {
            int port = F.Port + 2;
            int connects = 0;
            UtMessageControl control = new UtMessageControl("Test", 2);
            control.SocketCallbackEvent += (index, info, kind) =>
            {
                if (info.cType == '1')
                    Interlocked.Increment(ref connects);
            };
            Assert.True(control.SetPpcIp(1, "127.0.0.7"));
            Assert.True(control.Connect("127.0.0.5", port));

            foreach (string from in new[] { "127.0.0.7", "127.0.0.1" })
            {
                connects = 0;
                using (TcpClient old = Client(from, port))
                using (TcpClient again = Client(from, port))
                {
                    old.ReceiveTimeout = 5000;
                    // A read of 0 bytes means the CPC side closed the older connection; the
                    // 5-second timeout makes a hang fail instead of blocking.
                    Assert.Equal(0, old.GetStream().Read(new byte[1], 0, 1));
                    CpcFixture.WaitFor(() => connects == 2);
                    Thread.Sleep(200);
                    Assert.True(from == "127.0.0.1" ? control.Local_Connecting : control.PPC_Connecting[1]);
                    byte[] data;
                    control.SendData(1, 'I', new byte[1], 1);
                    control.SendDataLocal(0, 'I', new byte[1], 1);
                    // Sends go to both the PPC slot and the local slot, and the newer client of
                    // this address reads one packet, so the slot now holds the newer connection.
                    Assert.Equal('I', CpcFixture.Receive(again, out data));
                }
            }
        }

        [Fact]
        public void LogAddWritesTypeNamesAndMessage()
        {
            File.Delete("own.log");
            UtLog log = new UtLog();
            // Logged before a file name is set; the asserts below show that it never reaches the
            // file.
            log.Add(LogType.LogAlarm, "Dropped", "", "before the file name");
            log.SetLogFileName("own.log");
            Thread.Sleep(100);
            log.Add(LogType.LogAlarm, "Cls", "Method", "text");
            CpcFixture.WaitFor(() => CpcFixture.LogText("own.log").Contains("   Cls   Method  text"));
            // A line starts with the type name and a bar, followed by class, method and text
            // spaced as in the string checked above.
            Assert.StartsWith("Alarm|", CpcFixture.LogText("own.log"));
            Assert.DoesNotContain("Dropped", CpcFixture.LogText("own.log"));

            // A log line is added while another stream holds the file with FileShare.None. The
            // test asserts only that a line added after the lock is released still reaches the
            // file.
            using (new FileStream("own.log", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                log.Add(LogType.LogAlarm, "Locked", "", "");
                Thread.Sleep(200);
            }
            log.Add(LogType.LogAlarm, "After", "", "");
            CpcFixture.WaitFor(() => CpcFixture.LogText("own.log").Contains("After"));
        }
    }
}

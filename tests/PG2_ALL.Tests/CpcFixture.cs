using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoRo;
using Xunit;

namespace PG2_ALL.Tests
{
    /// <summary>
    /// Does what the CPC program does: writes Communication.ini, calls Initial() once,
    /// and plays the four PPCs (bound to 127.0.0.6..9) and the in-material peer (127.0.0.1).
    /// </summary>
    public class CpcFixture
    {
        /// <summary>
        /// This is the path the DLL reads the address list and port from.
        /// </summary>
        public const string SettingsFile = "D:\\\\AOI\\\\Communication.ini";
        public const string LogFile = "cpc.log";
        public readonly WelreLix Lix = new WelreLix();
        public readonly TcpClient[] Ppc = new TcpClient[4];
        public readonly TcpClient Local;
        public readonly int Port;
        public int RunOnceSide = -1;

        public CpcFixture()
        {
            // Port 0 makes the system pick a free port. The probe is stopped again so the CPC can
            // listen on that port.
            TcpListener probe = new TcpListener(IPAddress.Parse("127.0.0.5"), 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // PPC i is at 127.0.0.(6 + i), which matches ConnectPpc.
            File.WriteAllText(SettingsFile, "[Setting]\nbUserDefIP=True\nCONTROL_PC=127.0.0.5\nPROCESS_PC1=127.0.0.6\n" +
                "PROCESS_PC2=127.0.0.7\nPROCESS_PC3=127.0.0.8\nPROCESS_PC4=127.0.0.9\nCpcPort=" + Port + "\n");

            // The log is deleted so LogText holds only this run.
            File.Delete(LogFile);
            // The name is set before Initial, because entries added before a file name is set are
            // dropped.
            Lix.SetLogFileName(LogFile);
            Lix.OnRunOnce = side => RunOnceSide = side;
            Lix.Initial();

            for (int i = 0; i < Ppc.Length; i++)
                ConnectPpc(i);
            Local = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Local.Connect("127.0.0.1", Port);
            // This waits only for the last PPC and the local peer.
            WaitFor(() => Lix.GetPpcIsConnect(3) && Lix.GetInMaterialIsConnect());
        }

        public void ConnectPpc(int id)
        {
            Ppc[id] = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0." + (6 + id)), 0));
            Ppc[id].Connect("127.0.0.5", Port);
        }

        /// <summary>
        /// This polls every 20 ms and fails the test with "timed out" once the time is over.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 15)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>One 4103-byte packet: '*', type, length, 4096 data bytes, 13.</summary>
        public static byte[] Packet(char type, byte[] data)
        {
            // Data longer than 4096 bytes throws in CopyTo.
            byte[] packet = new byte[4103];
            packet[0] = 42;
            packet[1] = (byte)type;
            BitConverter.GetBytes(data.Length).CopyTo(packet, 2);
            data.CopyTo(packet, 6);
            packet[4102] = 13;
            return packet;
        }

        public static void Send(TcpClient client, char type, byte[] data)
        {
            byte[] packet = Packet(type, data);
            client.GetStream().Write(packet, 0, packet.Length);
        }

        /// <summary>Reads one packet; returns its type, and its data bytes in data.</summary>
        public static char Receive(TcpClient client, out byte[] data)
        {
            byte[] packet = new byte[4103];
            // A packet that never comes fails after 5 s instead of hanging the run.
            client.ReceiveTimeout = 5000;
            for (int n = 0; n < packet.Length;)
            {
                int got = client.GetStream().Read(packet, n, packet.Length - n);
                // Read returns 0 once the peer has closed the connection.
                Assert.True(got > 0, "connection closed");
                n += got;
            }
            data = new byte[4096];
            Array.Copy(packet, 6, data, 0, 4096);
            return (char)packet[1];
        }

        /// <summary>Every PPC gets one packet of this type; returns their data.</summary>
        public byte[][] ReceiveAll(char type)
        {
            byte[][] data = new byte[Ppc.Length][];
            // The PPCs are read in order, and each may block up to 5 s.
            for (int i = 0; i < Ppc.Length; i++)
                Assert.Equal(type, Receive(Ppc[i], out data[i]));
            return data;
        }

        /// <summary>The log file as it is now.</summary>
        public static string LogText(string file = LogFile)
        {
            // ReadWrite sharing lets this read while the DLL keeps the file open. OpenOrCreate
            // gives an empty text before the first entry.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        private float ParamCount = 0;

        /// <summary>
        /// Sends PPC ID a 'C' packet: views line views of perLine views at pitch 2.5, start points
        /// 10/20 (C side) and 30/40 (S side); multiScan, if given, is the side's [ScanInfo] section.
        /// </summary>
        public void SendParam(int id, int views, int perLine = 4, string multiScan = null)
        {
            // Even IDs use the C-side file and odd IDs use the S-side file. It is deleted first so
            // an earlier test's multi-scan settings do not carry over.
            string file = id % 2 == 0 ? "D:\\AOI\\CMultiScan.ini" : "D:\\AOI\\SMultiScan.ini";
            File.Delete(file);
            if (multiScan != null)
                File.WriteAllText(file, "[ScanInfo]\n" + multiScan);
            WelreLix.ParamStru param = new WelreLix.ParamStru();
            param.nVView = views;
            param.nHNum = perLine;
            param.fUnitHPitch = 2.5f;
            param.fTable2StartPoint = 10;
            param.fCCD2StartPoint = 20;
            param.fTableStartPoint = 30;
            param.fCCDStartPoint = 40;
            // This rises on each call, so the wait below sees this packet applied. For example,
            // the third call waits for a Z height of 3.
            param.fSubstrateHeight = ++ParamCount;
            Send(Ppc[id], 'C', ObvoRo.MessageCenter.Constant.StructToBytes(param));
            WaitFor(() => Lix.GetMontionZHeight(id) == ParamCount);
        }

        /// <summary>Throws away what earlier tests left unread.</summary>
        public void Drain()
        {
            // This lets packets still in flight arrive before they are thrown away.
            Thread.Sleep(50);
            foreach (TcpClient client in new[] { Ppc[0], Ppc[1], Ppc[2], Ppc[3], Local })
                while (client.Available > 0)
                    client.GetStream().Read(new byte[client.Available], 0, client.Available);
        }
    }

    /// <summary>A test of the shared CPC; it starts with nothing left unread.</summary>
    public abstract class CpcTest
    {
        /// <summary>
        /// xUnit runs the tests of one collection one after another, so this shared fixture is not
        /// used by two tests at once.
        /// </summary>
        protected readonly CpcFixture F;
        protected readonly WelreLix Lix;

        protected CpcTest(CpcFixture fixture)
        {
            F = fixture;
            Lix = fixture.Lix;
            F.Drain();
        }
    }

    [CollectionDefinition("Cpc")]
    public class CpcCollection : ICollectionFixture<CpcFixture>
    {
    }
}

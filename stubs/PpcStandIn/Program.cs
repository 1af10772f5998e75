// Stand-in for the process PCs (PPCs) and the in/out-material program: other machines' programs that the CPC's
// DLL talks to. It is not those programs; it only speaks their packet and answers the DLL's commands, so that
// the DLL can be run and tried on one machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PpcStandIn
{
    class Program
    {
        const int Troughs = 4;
        const int TroughSubRegions = 4;

        static readonly Dictionary<char, char> Answers = new Dictionary<char, char>
        {
            { 'I', 'i' }, { 'H', 'h' }, { 'J', 'j' }, { 'L', 'l' }, { 'D', 'd' }, { '\x82', '\x83' }, { '\x96', '\x97' }
        };

        static TcpClient[] Ppc;

        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: mono PpcStandIn.exe <cpc ip> <port> <ppc ip>...");
                return;
            }
            int port = int.Parse(args[1]);
            Ppc = new TcpClient[args.Length - 2];
            for (int i = 0; i < Ppc.Length; i++)
                Start(Ppc[i] = Connect(args[i + 2], args[0], port), "PPC" + (i + 1));
            Start(Connect("127.0.0.1", "127.0.0.1", port), "InMaterial");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine("not sent: " + e.Message);
                }
            }
        }

        static TcpClient Connect(string from, string to, int port)
        {
            while (true)
            {
                TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0));
                try
                {
                    client.Connect(to, port);
                    Console.WriteLine(from + " connected to " + to + ":" + port);
                    return client;
                }
                catch (SocketException)
                {
                    client.Close();
                    Thread.Sleep(1000);
                }
            }
        }

        static void Start(TcpClient client, string name)
        {
            Thread thread = new Thread(() => Receive(client, name));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Prints every packet that the CPC sends and answers it as the PPC or the in-material program does.</summary>
        static void Receive(TcpClient client, string name)
        {
            byte[] packet = new byte[4103];
            while (true)
            {
                for (int n = 0; n < packet.Length;)
                {
                    int got = client.GetStream().Read(packet, n, packet.Length - n);
                    if (got == 0)
                    {
                        Console.WriteLine(name + " closed by the CPC");
                        return;
                    }
                    n += got;
                }
                char type = (char)packet[1];
                string text = Encoding.ASCII.GetString(packet, 6, 40).TrimEnd('\0');
                string payload = "IHJK3\x96".IndexOf(type) >= 0 ? " " + text + " (cDoJob " + packet[46] + ")"
                    : type == 'Y' ? " total " + BitConverter.ToInt32(packet, 6) : "";
                Console.WriteLine(name + " got " + (type > 126 ? "0x" + ((int)type).ToString("X2") : type.ToString()) + payload);

                if (type == '3')
                    Send(client, '4', InMaterial(text));
                else if (Answers.ContainsKey(type))
                    Send(client, Answers[type], new byte[1]);
            }
        }

        /// <summary>InMaterialDataSocket for the mode's name; trough 0 is the lowest.</summary>
        static byte[] InMaterial(string mode)
        {
            byte[] data = new byte[408];
            if (mode == "None")
                return data;
            BitConverter.GetBytes(Troughs).CopyTo(data, 0);
            BitConverter.GetBytes(TroughSubRegions).CopyTo(data, 4);
            for (int i = 0; i < Troughs; i++)
            {
                bool have = mode == "TestAllHave" || (mode == "LowPosition" && i < Troughs / 2)
                    || (mode == "UpPosition" && i >= Troughs / 2);
                data[8 + i * 4] = (byte)(have ? 1 : 0);
                for (int j = 0; j < TroughSubRegions; j++)
                    data[88 + (i * TroughSubRegions + j) * 4] = (byte)(have ? 1 : 0);
            }
            return data;
        }

        /// <summary>A typed line: &lt;ppc&gt; C|F|X|E|9|0 [values], the PPC numbered from 1.</summary>
        static void Command(string[] words)
        {
            TcpClient ppc = Ppc[int.Parse(words[0]) - 1];
            char type = words[1][0];
            byte[] data = new byte[1];
            switch (type)
            {
                case 'C':
                    // ParamStru: 4 Int32, 10 float, 3 Int32 and a 4-byte bool (0 or 1)
                    data = new byte[72];
                    for (int i = 0; i < 18; i++)
                        (i >= 4 && i < 14 ? BitConverter.GetBytes(float.Parse(words[i + 2], CultureInfo.InvariantCulture))
                            : BitConverter.GetBytes(int.Parse(words[i + 2]))).CopyTo(data, i * 4);
                    break;
                case 'F':
                    data = new byte[7];
                    data[6] = byte.Parse(words[2]);
                    break;
                case 'X':
                    data = BitConverter.GetBytes(int.Parse(words[2]));
                    break;
                case '9':
                    data = new byte[9];
                    data[8] = byte.Parse(words[2]);
                    break;
                case 'E':
                case '0':
                    break;
                default:
                    throw new ArgumentException("unknown command " + type);
            }
            Send(ppc, type, data);
            Console.WriteLine("PPC" + words[0] + " sent " + type);
        }

        /// <summary>One packet: '*', type, Int32 length, 4096 data bytes, 13.</summary>
        static void Send(TcpClient client, char type, byte[] data)
        {
            byte[] packet = new byte[4103];
            packet[0] = 42;
            packet[1] = (byte)type;
            BitConverter.GetBytes(data.Length).CopyTo(packet, 2);
            data.CopyTo(packet, 6);
            packet[4102] = 13;
            lock (client)
                client.GetStream().Write(packet, 0, packet.Length);
        }
    }
}

/*
 * Runs a TCP listener and attaches each accepted client to a UtMessageReceiveAndSend chosen by the
 * client's address. A match with PpcIp[i] fills slot i, the loopback address fills the single
 * local link with ID 10, and any other address gets no receiver. Received frames and connect or
 * close events from every link reach SocketCallbackEvent, with CallBackKind 1 for the local link
 * and the default 0 for PPC slots. Connect starts the listener and its accept thread. SetPpcIp
 * must be called before a peer connects, since the address match happens only at accept time.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using ObvoRo.CommonDefine;

namespace ObvoRo.MessageCenter
{
    public class UtMessageControl
    {
        public delegate void SocketCallbackHandler(int Index, SocketPackageStru RMTInfo, int CallBackKind = 0);
        public event SocketCallbackHandler SocketCallbackEvent = null;
        /// <summary>
        /// This is the length of ReceiveClass, PPC_Connecting and PpcIp, so valid slot IDs run from
        /// 0 to this value minus 1.
        /// </summary>
        public int Socket_Connect_Max_Number { get; private set; }
        public bool[] PPC_Connecting { get; private set; }
        public bool Local_Connecting { get; private set; }
        private Thread ConnectThread = null; //ConnectThread 
        private UtMessageReceiveAndSend[] ReceiveClass = null;
        private UtMessageReceiveAndSend LocalReceiveClass = null;
        private TcpListener ServerSocket;
        private IPAddress IP;
        private int Port;
        /// <summary>
        /// Default PPC addresses count up from this last octet; with 4 slots the last octets are 6,
        /// 7, 8 and 9.
        /// </summary>
        private int PpcIpStart = 6;
        private string[] PpcIp = null;
        private int CallBackKindLocal = 1; 
        private string SocketControlName;

        public UtMessageControl(string SocketControlName, int MaxPpcNumber = 4, int MaxSpecialPcNumber = 1)
        {
            this.SocketControlName = SocketControlName;

            Socket_Connect_Max_Number = MaxPpcNumber;

            ReceiveClass = new UtMessageReceiveAndSend[Socket_Connect_Max_Number];

            PPC_Connecting = new bool[Socket_Connect_Max_Number];

            PpcIp = new string[Socket_Connect_Max_Number];
            for (int i = 0; i < Socket_Connect_Max_Number; i++)
            {
                PpcIp[i] = "192.168.3." + (PpcIpStart + i).ToString();
            }
        }

        /// <summary>
        /// An ID at or above the slot count returns false at once. A negative ID passes that check,
        /// throws on the array store and also returns false. The text is stored as given and later
        /// compared as a string with the peer's address text, so only that exact text will match.
        /// </summary>
        public bool SetPpcIp(int ID, string Ip)
        {
            if(ID >= Socket_Connect_Max_Number)
            {
                return false;
            }

            try
            {
                IPAddress ClientIP;
                if (IPAddress.TryParse(Ip, out ClientIP))
                {
                    PpcIp[ID] = Ip;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false and logs if the address does not parse or the port cannot be bound. On
        /// success the accept thread keeps looping until the process ends.
        /// </summary>
        public bool Connect(string ip, int port)
        {
            try
            {
                IP = IPAddress.Parse(ip);
                Port = port;        //欲開啟之Port
                ServerSocket = new TcpListener(IP, Port);
                ServerSocket.Start();

                ConnectThread = new Thread(ContinueConnect);
                ConnectThread.IsBackground = true;
                ConnectThread.Start();
                return true;
            }
            catch (Exception e)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "Connect ", "Connect Error:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Each pass blocks in AcceptTcpClient and then sleeps 1 s, so new connections are taken at
        /// most about once per second. An exception is logged and the loop goes on.
        /// </summary>
        private void ContinueConnect()
        {
            while (true)
            {
                try
                {
                    TcpClient tmpClient = ServerSocket.AcceptTcpClient();

                    if (tmpClient.Connected)
                    {
                        string IPt = tmpClient.Client.RemoteEndPoint.ToString();
                        // Keeps the address part of the "a.b.c.d:port" endpoint text for
                        // comparison with PpcIp.
                        string IPClient = IPt.Split(':')[0];

                        Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "Connect Success, Visitor IP:" + IPClient);

                        bool _isClientIP = false;

                        // The first matching slot wins, so if two slots hold the same address,
                        // only the lower index is used.
                        for (int i = 0; i < Socket_Connect_Max_Number; i++)
                        {
                            if (IPClient == PpcIp[i])
                            {
                                // A reconnect from the same address first closes the old link in
                                // that slot, then installs the new one and reports SOCKET_CONNECT
                                // for it.
                                CloseReplacedConnection(ReceiveClass[i]);
                                ReceiveClass[i] = new UtMessageReceiveAndSend(i, tmpClient);
                                ReceiveClass[i].ReceiveCallbackEvent += new UtMessageReceiveAndSend.ReceiveCallbackHandler(OnReceiveData);
                                ReceiveClass[i].ClientCloseCallbackEvent += new UtMessageReceiveAndSend.ClientCloseCallbackHandler(OnCloseConnect);
                                PPC_Connecting[i] = true;

                                SendMainFormPPCConnect(i, (byte)RemoteConstant.SOCKET_CONNECT);

                                _isClientIP = true;
                                break;
                            }
                        }

                        if (_isClientIP == false)
                        {
                            if (IPClient == "127.0.0.1")
                            {
                                CloseReplacedConnection(LocalReceiveClass);
                                LocalReceiveClass = new UtMessageReceiveAndSend(10, tmpClient);
                                LocalReceiveClass.ReceiveCallbackEvent += new UtMessageReceiveAndSend.ReceiveCallbackHandler(OnReceiveDataLocal);
                                LocalReceiveClass.ClientCloseCallbackEvent += new UtMessageReceiveAndSend.ClientCloseCallbackHandler(OnCloseConnectLocal);
                                Local_Connecting = true;

                                SendMainFormPPCConnectLocal(10, (byte)RemoteConstant.SOCKET_CONNECT);

                                _isClientIP = true;
                            }
                        }                     

                        if (_isClientIP == false)
                        {
                            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "UnKnowed Visitor IP, Connect Cancel!");
                            // This continue skips the 1 s sleep, so the next accept starts at
                            // once.
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "Socket Connect Error When Building Connection. ERROR MESSAGE:" + e.Message);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the link's receiver thread. The callback sees the frame first; a type of
        /// SOCKET_DISCONNECT then leads to CloseConnect, which blocks this thread for 10 s before
        /// closing.
        /// </summary>
        private void OnReceiveData(int Index, SocketPackageStru RMTInfo)
        {
            if(SocketCallbackEvent != null)
            {
                SocketCallbackEvent(Index, RMTInfo);
            }

            if (RMTInfo.cType == RemoteConstant.SOCKET_DISCONNECT)
            {
                CloseConnect(Index);
            }
        }
        private void OnReceiveDataLocal(int Index, SocketPackageStru RMTInfo)
        {
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(Index, RMTInfo, CallBackKindLocal);
            }

            if (RMTInfo.cType == RemoteConstant.SOCKET_DISCONNECT)
            {
                CloseConnectLocal(Index);
            }
        }

        /// <summary>
        /// ID indexes ReceiveClass directly. An empty slot or out-of-range ID throws inside the try
        /// and is only logged, so the caller gets no sign that the frame was not sent.
        /// </summary>
        public void SendData(int ID, char cType, byte[] pData, int nSize)
        {
            try
            {
                ReceiveClass[ID].SendData( cType, pData, nSize);
            }
            catch (Exception e)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData", e.Message);
            }
        }

        /// <summary>
        /// Always sends on the local link. When none is attached, the resulting exception is logged
        /// and nothing is sent.
        /// </summary>
        public void SendDataLocal(int ID, char cType, byte[] pData, int nSize)
        {
            try
            {
                LocalReceiveClass.SendData(cType, pData, nSize);
            }
            catch (Exception e)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData", e.Message);
            }
        }

        /// <summary>
        /// Waits 10 s, then closes the given PPC link and also the local link. Each close runs that
        /// link's close callback, which clears its slot and reports SOCKET_DISCONNECT.
        /// </summary>
        public void CloseConnect(int CloseID)
        {
            Thread.Sleep(10000);
            ReceiveClass[CloseID].CloseConnection();
            LocalReceiveClass.CloseConnection();
        }

        /// <summary>
        /// The callback hears of the close while the slot still holds the old link. The IP is
        /// logged before the slot is cleared, since it is read from that link.
        /// </summary>
        private void OnCloseConnect(int CloseID)
        {
            SendMainFormPPCConnect(CloseID, (byte)RemoteConstant.SOCKET_DISCONNECT);
            PPC_Connecting[CloseID] = false;
            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "OnCloseConnect", "Detect ID: " + CloseID.ToString() + " disconnect");
            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "OnCloseConnect", "Disconnect IP: " + ReceiveClass[CloseID].IP);
            ReceiveClass[CloseID] = null;
        }

        public void CloseConnectLocal(int CloseID)
        {
            Thread.Sleep(10000);
            LocalReceiveClass.CloseConnection();
        }

        /// <summary>
        /// 同一IP再次連線：關閉舊連線，不呼叫其關閉Callback，以免清掉取代它的新連線
        /// </summary>
        private void CloseReplacedConnection(UtMessageReceiveAndSend OldClass)
        {
            if (OldClass != null)
            {
                // This is an empty delegate rather than null, because CloseConnection invokes this
                // handler without a null check.
                OldClass.ClientCloseCallbackEvent = delegate { };
                OldClass.CloseConnection();
            }
        }

        private void OnCloseConnectLocal(int CloseID)
        {
            SendMainFormPPCConnectLocal(CloseID, (byte)RemoteConstant.SOCKET_DISCONNECT);
            Local_Connecting = false;
            LocalReceiveClass = null;
        }

        /// <summary>
        /// Builds a packet with only cType set; every other field is zero, and the data block is
        /// all zeros.
        /// </summary>
        private void SendMainFormPPCConnect(int ID, byte Cmd)
        {
            SocketPackageStru PackageBuf = new SocketPackageStru();
            PackageBuf.cType = Cmd;
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(ID, PackageBuf);
            }
        }
        private void SendMainFormPPCConnectLocal(int ID, byte Cmd)
        {
            SocketPackageStru PackageBuf = new SocketPackageStru();
            PackageBuf.cType = Cmd;
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(ID, PackageBuf, CallBackKindLocal);
            }
        }
    }
}

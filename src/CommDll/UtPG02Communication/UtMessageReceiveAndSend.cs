/*
 * Serves one accepted TcpClient. The constructor records the peer address and starts a background
 * thread that reads fixed 4103-byte frames and passes each to ReceiveCallbackEvent with this
 * link's ID, while SendData packs and writes frames of the same size. CloseConnection closes the
 * stream and client, calls ClientCloseCallbackEvent, then aborts the receiver thread, so the owner
 * must set that callback before any close can happen.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using ObvoRo.CommonDefine;
using System.Runtime.InteropServices;

namespace ObvoRo.MessageCenter
{
    class UtMessageReceiveAndSend
    {
        public delegate void ReceiveCallbackHandler(int Index, SocketPackageStru RMTInfo);
        public ReceiveCallbackHandler ReceiveCallbackEvent = null;
        public delegate void ClientCloseCallbackHandler(int CloseID);
        public ClientCloseCallbackHandler ClientCloseCallbackEvent = null;


        public int ID { get; private set; }
        public string IP { get; private set; }
        public TcpClient Client;

        /// <summary>
        /// Its length is also the frame length the receive loop counts in: 4096 data bytes plus 7,
        /// which is 4103.
        /// </summary>
        public byte[] m_bufSend = new byte[Constant.MAX_BUFFERSIZE + 7];
        public byte[] m_bufRcv = new byte[Constant.MAX_RECEIVEBUFFER];
        /// <summary>
        /// One packet object is refilled for every received frame. A callback that keeps it or its
        /// data block past the call will see it overwritten by the next frame.
        /// </summary>
        public SocketPackageStru m_ReceiveCommand = new SocketPackageStru();
        private Thread ReceiveThread = null; //ReceiveThread
        private NetworkStream m_NetStream;

        public UtMessageReceiveAndSend(int ID, TcpClient Client)
        {

            this.ID = ID;
            this.Client = Client;

            string IPt = Client.Client.RemoteEndPoint.ToString();
            IP = IPt.Split(':')[0];

            ReceiveThread = new Thread(ReceiveData);
            ReceiveThread.IsBackground = true;
            ReceiveThread.Start();
            
        }

        private void ReceiveData()
        {            
            int nHeld = 0; //bytes of a packet that is not yet whole
            try
            {
                do
                {
                    if (Client.Connected)
                    {
                        m_NetStream = Client.GetStream();
                        int nLength = 0;
                        int i = 0;
                        if (m_NetStream.CanRead)
                        {
                            // Only the bytes after the held part of a frame are cleared. That part
                            // was moved to the front on the previous pass and must survive.
                            Array.Clear(m_bufRcv, nHeld, m_bufRcv.Length - nHeld);
                            try
                            {
                                // nLength counts the held bytes plus the newly read bytes.
                                nLength = nHeld + m_NetStream.Read(m_bufRcv, nHeld, m_bufRcv.Length - nHeld);
                            }
                            catch (Exception e)
                            {
                                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", "Detect Connect Fail :" + e.Message);

                                CloseConnection();
                            }

                            // No new bytes means Read returned 0, which signals that the peer
                            // closed the connection.
                            if (nLength == nHeld)
                                CloseConnection();

                            // Parses while a whole frame remains. For example, with nothing held
                            // and 5000 bytes read starting at a start byte, one frame uses 4103
                            // bytes, nLength drops to 897 and the loop ends. Those 897 bytes are
                            // shifted to the front and become nHeld for the next read.
                            while (nLength >= m_bufSend.Length)
                            {
                                if (i >= m_bufRcv.Length - 1)
                                    break;

                                // Bytes before a start byte are skipped one at a time, and each is
                                // also taken off nLength.
                                if (m_bufRcv[i] == Constant.PACKAGE_StartByte)
                                {
                                    m_ReceiveCommand.cStartByte = m_bufRcv[i];
                                    i++;
                                    m_ReceiveCommand.cType = m_bufRcv[i];
                                    i++;
                                    // nLen is read in this machine's BitConverter byte order, and
                                    // the whole 4096-byte block is copied whatever nLen says.
                                    m_ReceiveCommand.nLen = BitConverter.ToInt32(m_bufRcv, i);
                                    i += 4;
                                    Array.Copy(m_bufRcv, i, m_ReceiveCommand.pDataBuf, 0, m_ReceiveCommand.pDataBuf.Length);
                                    i += m_ReceiveCommand.pDataBuf.Length;
                                    m_ReceiveCommand.cEndByte = m_bufRcv[i];
                                    i += 1;
                                    if (m_ReceiveCommand.cStartByte == Constant.PACKAGE_StartByte)
                                    {
                                        nLength -= m_bufSend.Length;
                                        if (ReceiveCallbackEvent != null)
                                        {
                                            ReceiveCallbackEvent(ID, m_ReceiveCommand);
                                        }
                                    }
                                }
                                else
                                {
                                    i++;
                                    nLength--;
                                }
                            }
                            Array.Copy(m_bufRcv, i, m_bufRcv, 0, nLength);
                            nHeld = nLength;
                        }
                        else
                        {
                            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", "m_NetStream.CanRead Fail");

                            CloseConnection();
                        }
                        // The 10 ms pause runs after every pass, between reads.
                        Thread.Sleep(10);
                    }
                } while (true);
            }
            catch (SocketException sockEx)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", sockEx.ErrorCode.ToString());
                CloseConnection();
            }
        }

        [DllImport("msvcrt.dll")]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);

        [DllImport("msvcrt.dll")]
        private static extern IntPtr memset(IntPtr dest, int value, int count);

        /// <summary>
        /// Copies nSize bytes of pData into the 4096-byte block with memcpy, which checks no
        /// bounds, so nSize must not exceed pData.Length or 4096. The frame is then laid out as
        /// start byte, type, 4-byte nLen, the full block and end byte, and all 4103 bytes are
        /// written even when nSize is 0.
        /// </summary>
        public unsafe void SendData(char cType, byte[] pData, int nSize)
        {
            SocketPackageStru Package = new SocketPackageStru();
            Package.cStartByte = (byte)Constant.PACKAGE_StartByte;
            Package.cEndByte = (byte)Constant.PACKAGE_EndByte;
            Package.nLen = nSize;
            Package.cType = (byte)cType;
            if (nSize != 0)
                fixed (byte* intPtr = pData,dv = Package.pDataBuf)
                {
                    memcpy(new IntPtr(dv), new IntPtr(intPtr), nSize);
                }

            Array.Clear(m_bufSend, 0, m_bufSend.Length);
            int i = 0;
            Array.Copy(BitConverter.GetBytes(Package.cStartByte), 0, m_bufSend, i, 1); 
            i += 1;
            Array.Copy(BitConverter.GetBytes(Package.cType), 0, m_bufSend, i, 1);
            i += 1;
            Array.Copy(BitConverter.GetBytes(Package.nLen), 0, m_bufSend, i, 4);
            i += 4;
            Array.Copy(Package.pDataBuf, 0, m_bufSend, i, Package.pDataBuf.Length);
            i += Package.pDataBuf.Length;
            Array.Copy(BitConverter.GetBytes(Package.cEndByte), 0, m_bufSend, i, 1);

            try
            {
                // A failed write is only logged; the link is not closed here and the caller is not
                // told.
                m_NetStream = Client.GetStream();
                if (m_NetStream.CanWrite)
                {
                    m_NetStream.Write(m_bufSend, 0, m_bufSend.Length);
                    m_NetStream.Flush();
                }
            }
            catch (Exception e)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData", "Delete Client" + e.Message);
            }
        }

        /// <summary>
        /// Closes in this order: stream, client, close callback, thread abort. When ReceiveData
        /// itself calls this, the abort targets the calling thread.
        /// </summary>
        public void CloseConnection()
        {
            m_NetStream.Close();
            Client.Close();

            ClientCloseCallbackEvent(ID);

            if (ReceiveThread != null)
            {
                ReceiveThread.Abort();
                m_bufSend = null;
                m_bufRcv = null;
            }
        }
    }
}

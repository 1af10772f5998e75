/*
 * Writes formatted log lines to a file through a background thread. Add formats a line and queues
 * it under LogLock; the thread started by the constructor wakes every 10 ms, takes at most one
 * line and appends it to LogFileName. Both sides are gated by Enable. FindProgram sets Enable from
 * whether a certain top-level window exists, and the thread turns it on once a non-empty file name
 * is set, so SetLogFileName is what makes logging start.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ObvoRo.CommonDefine
{

    public class UtLog
    {
        private const uint WM_COPYDATA = 0x004A;
        private Thread LogSender;
        public struct COPYDATASTRUCT
        {
            public int cbData; //傳送資料的大小
            public IntPtr dwData; //要傳送的資料
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData; //傳送資料的指標
        }

        /// <summary>
        /// While this is false, Add discards lines instead of queueing them, so anything logged
        /// before the file name is set is lost.
        /// </summary>
        private bool Enable = false;
        private IntPtr LogHandle;
        private Queue<string> m_Queue;

        public UtLog()
        {
            LogHandle = new IntPtr(0);
            m_Queue = new Queue<string>();
            // The writer thread runs for the object's whole life. Because it is a background
            // thread, it does not keep the process alive.
            LogSender = new Thread(Execute);
            LogSender.IsBackground = true;
            LogSender.Start();
        }

        public void SetLogFileName(string FileName)
        {
            LogFileName = FileName;
        }

        public string GetLogFileName()
        {
            return LogFileName;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(
         IntPtr parentHandle, // handle to parent window
         IntPtr childAfter, // handle to child window
         string className, // window class name
         string windowTitle // window caption
          );

        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam); 

        public void FindProgram()
        {
            LogHandle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "TMessageHook", "PermanentSystem");
            // A missing window clears Enable, but the writer thread sets it again within about 10
            // ms whenever LogFileName is non-empty.
            Enable = ((int)LogHandle == 0) ? false : true;
        }

        private object LogLock = new object();
        private string LogFileName = "";

        public void Add(LogType Type, string ClassName, string MethodName, string Message)
        {
            if (Enable)
            {
                // A LogType value that matches no case below keeps the label "UnDefine".
                string LogType = "UnDefine";
                switch (Type)
                {
                    case CommonDefine.LogType.LogEvent:
                        LogType = "Event";
                        break;
                    case CommonDefine.LogType.LogAlarm:
                        LogType = "Alarm";
                        break;
                    case CommonDefine.LogType.LogDebug:
                        LogType = "Debug";
                        break;
                    case CommonDefine.LogType.LogFlow:
                        LogType = "Flow";
                        break;
                    case CommonDefine.LogType.LogSocket:
                        LogType = "Socket";
                        break;
                    case CommonDefine.LogType.LogPPCSocket:
                        LogType = "PPCSocket";
                        break;
                    case CommonDefine.LogType.LogJudge:
                        LogType = "Judge";
                        break;
                    case CommonDefine.LogType.LogException:
                        LogType = "Exception";
                        break;
                    case CommonDefine.LogType.LogTime:
                        LogType = "Time";
                        break;
                    case CommonDefine.LogType.LogButton:
                        LogType = "Button";
                        break;
                }
                // Produces "Type|yyyy/MM/dd HH:mm:ss:ffff   Class   Method  Message", with three
                // spaces after the time and after the class, and two after the method.
                string Logs = LogType + "|" +
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ffff") + "   " +
                    ClassName + "   " +
                    MethodName + "  " +
                    Message;
                SendLog(Logs);
            }
        }

        private void SendLog(string Logs)
        {
            lock (LogLock)
            {
                m_Queue.Enqueue(Logs);
            }
        }

        private void Execute()
        {
            while (true)
            {
                if (Enable)
                {
                    // One line per 10 ms pass caps output at about 100 lines a second; a faster
                    // burst waits in the queue.
                    if (m_Queue.Count > 0)
                    {
                        lock (LogLock)
                        {
                            string Logs = m_Queue.Dequeue();
                            try
                            {
                                // The file is opened in append mode with the system default
                                // encoding for each line and closed right after, so it is not held
                                // open between lines.
                                using (StreamWriter sw = new StreamWriter(LogFileName, true, System.Text.Encoding.Default))
                                {
                                    sw.WriteLine(Logs);
                                    sw.Close();
                                }
                            }
                            catch (Exception)
                            {
                                //no file name, or the file is held by another program: this line is not written
                            }
                        }
                    }
                }
                else
                {
                    if (LogFileName != null && LogFileName != "")
                    {
                        Enable = true;
                    }
                }
                Thread.Sleep(10);
            }
        }
    }
}

/*
 * Defines the one-character message types for a web socket link, the frame delimiters, and the
 * frame shape that UtMessageReceiveAndSend builds and parses, plus a helper that copies an
 * object's unmanaged layout into a byte array.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoRo.MessageCenter
{
    public class Constant
    {
        /// <summary>
        /// Receive buffer size, with room for 9 whole 4103-byte frames (36927 bytes) but not 10
        /// (41030).
        /// </summary>
        public const int MAX_RECEIVEBUFFER = 40960;
        /// <summary>
        /// Every frame carries a data block of exactly this many bytes whatever its nLen, so a
        /// whole frame is this plus 7 (start, type, 4-byte length, end), which is 4103 bytes.
        /// </summary>
        public const int MAX_BUFFERSIZE = 4096;
        public const char SOCKET_WEB_DISCONNECT = '0';
        public const char SOCKET_WEB_CONNECT = '1';
        public const char SOCKET_WEB_PRODUCTNAME = '2';
        public const char SOCKET_WEB_STATUS = '3';
        public const char SOCKET_WEB_INSPECT_START = 'A';
        public const char SOCKET_WEB_INSPECT_STOP = 'B';
        public const char SOCKET_WEB_INSPECT_CHANGEROLL = 'C';
        public const char SOCKET_WEB_INSPECTINFO = 'D';
        public const char SOCKET_WEB_RANGEINFO = 'E';
        public const char SOCKET_WEB_PERIODINFO = 'F';
        public const char SOCKET_WEB_CLASSIFIERINFO = 'G';
        public const char SOCKET_WEB_MACHINEINFO = 'H';
        public const char SOCKET_WEB_CCD = 'I';
        public const char SOCKET_WEB_DEFECT_DATA_SEND = 'J';
        public const char SOCKET_WEB_SYSTEM = 'K';
        public const char SOCKET_WEB_LIGHT = 'L';
        public const char SOCKET_WEB_IO_CHANGEROLL = 'M';
        public const char SOCKET_WEB_ROTATE_POLARIZER = 'R';
        public const char SOCKET_WEB_AUTO_POLARIZER = 'S';
        public const char SOCKET_WEB_ERROR = 'Z';
        public const char PACKAGE_EndByte = (char)13;
        public const char PACKAGE_StartByte = (char)42;

        public Constant()
        {

        }

        /// <summary>
        /// Gets the bytes by marshalling the object into an unmanaged block of Marshal.SizeOf
        /// bytes, copying that block out, then freeing it.
        /// </summary>
        public static byte[] StructToBytes(Object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(structObj, structPtr, true);
            Marshal.Copy(structPtr, bytes, 0, size);
            Marshal.FreeHGlobal(structPtr);
            return bytes;
        }
    }

    /// <summary>
    /// Fields follow the wire order that SendData writes and ReceiveData reads. pDataBuf always has
    /// MAX_BUFFERSIZE bytes, and nLen tells how many of them the sender filled.
    /// </summary>
    public class SocketPackageStru
    {
        public byte cStartByte;
        public byte cType;
        public int nLen;
        public byte cEndByte;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constant.MAX_BUFFERSIZE)]
        public byte[] pDataBuf = new byte[Constant.MAX_BUFFERSIZE];
    }
}

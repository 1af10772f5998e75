/*
 * Holds codes for a remote-control link: integer notify and message-kind codes, and
 * single-character command and reply types. UtMessageControl uses SOCKET_CONNECT and
 * SOCKET_DISCONNECT as packet types. Because these are const fields, their values are copied into
 * compiled callers, so a changed value takes effect only after those callers are rebuilt.
 */
namespace ObvoRo.MessageCenter
{
    public class RemoteConstant
    {
        /// <summary>
        /// These sizes differ from Constant's 40960 and 4096. The framing in
        /// UtMessageReceiveAndSend sizes its buffers from Constant, not from here.
        /// </summary>
        public const int MAX_RECEIVEBUFFER = 1024;
        public const int MAX_BUFFERSIZE = 256;
        public const int MAX_NANESIZE = 50;
        public const int RMT_STRUCT_SIZE = 72;
        public const int MAX_RMT_NUM = 2;//可接受兩個RMT同時連線
        public const int SERVERID = 99;

        /// <summary>
        /// Notify codes step by 10 from 0 to 80, with reset at 900. They are compared as plain
        /// ints, so a new code must not reuse a value already in this group.
        /// </summary>
        public const int SOCKET_RMT_NOTIFY_CLIENTIP = 0;
        public const int SOCKET_RMT_NOTIFY_DISCONNECT = 10;
        public const int SOCKET_RMT_NOTIFY_INSPECT_START = 20;
        public const int SOCKET_RMT_NOTIFY_INSPECT_STOP = 30;
        public const int SOCKET_RMT_NOTIFY_LINESCAN_INSPECT_START = 40;
        public const int SOCKET_RMT_NOTIFY_LINESCAN_INSPECT_STOP = 50;
        public const int SOCKET_RMT_NOTIFY_INSPECT_RESULT = 60;
        public const int SOCKET_RMT_NOTIFY_AUTORUN_START = 70;
        public const int SOCKET_RMT_NOTIFY_RESEND_INSPECT_RESULT = 80;
        public const int SOCKET_RMT_NOTIFY_INSPECT_RESET = 900;
        /// <summary>
        /// Message kinds are 0, 1 and 2. ACK and NAK reuse 1 and 0, so these two groups cannot be
        /// told apart by value alone.
        /// </summary>
        public const int SOCKET_RMT_REQUEST = 0;
        public const int SOCKET_RMT_REPLY = 1;
        public const int SOCKET_RMT_NOTIFY = 2;
        public const int SOCKET_RMT_ACK = 1;
        public const int SOCKET_RMT_NAK = 0;
        public const int SOCKET_RMT_ERROR = 999;
        public const int SOCKET_RMT_NOUSE = -1;

        /// <summary>
        /// UtMessageControl reports a peer's connect or close to its callback as a packet whose
        /// type is one of these. It also closes the link when a received frame's type is
        /// SOCKET_DISCONNECT, so a peer can end the session by sending '0'.
        /// </summary>
        public const char SOCKET_DISCONNECT = '0';
        public const char SOCKET_CONNECT = '1';

        /// <summary>
        /// GrabPure and StartInMaterial share '3', and DoGrabPure and StartInMaterialOK share '4'.
        /// A switch on the received type byte can hold only one case label per value.
        /// </summary>
        public const char SOCKET_GrabPure = '3';
        public const char SOCKET_DoGrabPure = '4';
        public const char SOCKET_StartInMaterial = '3';
        public const char SOCKET_StartInMaterialOK = '4';
        public const char SOCKET_GrabLearn = '5';
        public const char SOCKET_DoGrabLearn = '6';
        public const char SOCKET_GrabInspect = '7';
        public const char SOCKET_DoGrabInspect = '8';
        public const char SOCKET_AOI_COMMAND = '9';
        public const char SOCKET_LearnRotate = 'A';
        public const char SOCKET_DoLearnRotate = 'B';
        public const char SOCKET_SendParam = 'C';
        public const char SOCKET_AutoRun = 'D';
        public const char SOCKET_RunOnce = 'E';
        public const char SOCKET_InspectResult = 'F';
        public const char SOCKET_SaveFile = 'H';//Image
        public const char SOCKET_LoadFile = 'I';//par
        public const char SOCKET_DeleteFile = 'J';//par
        public const char SOCKET_SendVSName = 'K';
        public const char SOCKET_SendVSFile = 'L';

        /// <summary>
        /// 'M' is also the value of SOCKET_StopInspect below.
        /// </summary>
        public const char SOCKET_InspectRotateDone = 'G';
        public const char SOCKET_DoInspectRotate = 'M';

        public const char SOCKET_InputSubstrate = 'O';
        public const char SOCKET_OutputSubstrate = 'P';

        //reset用
        public const char SOCKET_AutoRunStop = 'Q';
        public const char SOCKET_StopInspect = 'M';
        public const char SOCKET_ResetCount = 'N';
        //file transmit
        public const char SOCKET_SendStringMessage = 'R';

        public const char SOCKET_CheckAreaScanDFN = 'S';
        public const char SOCKET_DoNotFinishAreaInspection = 'T';

        public const char SOCKET_LoginMess = 'V';
        public const char SOCKET_CheckDFN = 'X';
        public const char SOCKET_CheckVs = 'Y';
        /// <summary>
        /// 'Z' is also the value of SOCKET_DoHolder below.
        /// </summary>
        public const char SOCKET_AreaScanShiftAlignment = 'Z';

        /// <summary>
        /// SendData casts the type to a byte, so codes above 127 like this one arrive intact only
        /// while they stay at or below 255.
        /// </summary>
        public const char SOCKET_ReverseSubstrate = (char)137;

        //与pm2交互start信号
        public const char SOCKET_StartLive = (char)130;
        public const char SOCKET_StartLiveOK = (char)131;
        public const char SOCKET_StartLiveNG = (char)132;

        public const char SOCKET_NextScan = (char)136;

        //r a 拆开新增两个信号switchTap
        public const char SOCKET_AutoRunCheckVS = '(';
        public const char SOCKET_SendCheckVSOK = '~';
        public const char SOCKET_SendCheckVSNG = '|';
        public const char SOCKET_AutoRunCheckVSOK = ')';

        /// <summary>
        /// Most replies are the lowercase of their command letter; for example SendParam 'C' is
        /// answered by SendParamOK 'c'. The OK and NG codes for saving, loading and deleting files
        /// share 'h', 'i' and 'j', and 'a' is also SendSmallImageUnsuccessfully, so for these the
        /// type byte alone does not separate success from failure.
        /// </summary>
        public const char SOCKET_LearnImageOK = 'a';
        public const char SOCKET_LoadParamOK = 'b';
        public const char SOCKET_SendParamOK = 'c';
        public const char SOCKET_AutoRunOK = 'd';
        public const char SOCKET_RunOnceOK = 'e';
        public const char SOCKET_InspectResultOK = 'f';
        public const char SOCKET_ViewUnitOK = 'g';
        public const char SOCKET_SaveFileOK = 'h';
        public const char SOCKET_SaveFileNG = 'h';
        public const char SOCKET_LoadFileOK = 'i';
        public const char SOCKET_LoadFileNG = 'i';
        public const char SOCKET_DeleteFileOK = 'j';
        public const char SOCKET_DeleteFileNG = 'j';
        public const char SOCKET_SendVSNameOK = 'k';
        public const char SOCKET_SendVSFileOK = 'l';
        public const char SOCKET_SendSmallImageUnsuccessfully = 'a';

        public const char SOCKET_StopInspectOK = 'm';
        public const char SOCKET_ResetCountOK = 'n';

        public const char SOCKET_InputSubstrateOK = 'o';
        public const char SOCKET_OutputSubstrateOK = 'p';

        //reset用
        public const char SOCKET_AutoRunStopOK = 'q';

        public const char SOCKET_CheckVsError = 's';

        //狀態查詢
        public const char SOCKET_RunStatusOK = 'u';
        public const char SOCKET_RunStatusNG = 't';

        //小子畫參數
        public const char SOCKET_SmallPara = 'v';

        //狀態查詢
        public const char SOCKET_AOI_FEEDBACK = 'x';

        //板角參數
        public const char SOCKET_DoHolder = 'Z';

        public const char SOCKET_UseOcr = '_';

        public const char SOCKET_PreScan = '#';
        public const char SOCKET_ViewPreScan = '^';
        public const char SOCKET_CodePara = '=';
        public const char SOCKET_CodeViewDone = '-';
        /// <summary>
        /// These have the same values as Constant.PACKAGE_EndByte and PACKAGE_StartByte.
        /// UtMessageReceiveAndSend frames its packets with Constant's copies.
        /// </summary>
        public const char PACKAGE_EndByte = (char)13;
        public const char PACKAGE_StartByte = (char)42;

        //AOI用
        public const char SOCKET_AOI_GRAB_NEXT_ONE = (char)6;
        public const char SOCKET_AOI_INSPECT_DONE = (char)8;

        /// <summary>
        /// Codes 150 to 159 form a consecutive block above ASCII. Like the other codes, they must
        /// stay below 256 to survive the byte cast.
        /// </summary>
        public const char SOCKET_2DCodeNum = (char)150;
        public const char SOCKET_2DCodeNumOK = (char)151;
        public const char SOCKET_VSTranslateDone = (char)152;
        public const char SOCKET_VSTranslateDoneOK = (char)153;
        public const char SOCKET_VSDATA = (char)154;
        public const char SOCKET_VSDATA_OK = (char)155;

        //AOI沒有2d很慢，向AOI要求一下先啟動
        public const char SOCKET_AOI_SendTwoD = (char)156;

        //check AOI2DCodeCheck before PG02 hasn't grab img, when PG02 grab img request AOI check 2D result.
        public const char SOCKET_AOI_AskTwoD = (char)157;
        public const char SOCKET_Control_AnsTwoD = (char)158;

        //膠寬提示
        public const char SOCKET_AOI_PieceGauge = (char)159;
    }
}

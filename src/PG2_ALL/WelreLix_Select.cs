/*
 * Runs a group of PPC processing stations over socket messages and tracks their replies. Initial
 * reads Communication.ini, sizes the per-PPC arrays and connects two message controllers that both
 * report to OnReceiveSocketCommand. The public Set methods pack a command and send it to every PPC
 * or to one computed PPC, usually after clearing a per-PPC reply flag; the receive handler sets
 * that flag when the PPC answers, and the Check…AllRespond methods poll it. Inspection results,
 * defect counts, image-buffer counts and in-material feedback build up in shared fields through
 * the handler, are read back through getters and are cleared by SetResetCount. Initial must run
 * before any other call, because it allocates the arrays and controllers the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ObvoRo.CommonDefine;
using ObvoRo.MessageCenter;
using ObvoRo.Others;
using UTModule;



namespace ObvoRo
{
    /// <summary>
    /// The per-PPC arrays and counters are instance fields, but the message controllers, flow data
    /// and product data sit in the static GlobalVar class. Two instances would therefore share
    /// connections, and the later Initial would replace the controllers created by the earlier one.
    /// </summary>
    public class WelreLix
    {
        #region SOCKET_PROTOTYPE_CODE
        #region "Test Code(not be adopt!)"
        /// <summary>
        /// Test代碼，不可使用此函式。
        /// </summary>
        public void Test1()
        {

        }
        #endregion

        #region "Generic Public Functions"

        #region LOG

        /// <summary>
        /// 設定Log檔案名稱
        /// </summary>
        /// <param name="FileName">Log檔案名稱</param>
        public void SetLogFileName(string FileName)
        {
            // The name goes to the shared UtLog in GlobalVar.DebugMsg, so it applies to every log
            // line this class writes, including the per-PPC socket traffic entries.
            GlobalVar.DebugMsg.SetLogFileName(FileName);
        }

        /// <summary>
        /// 查詢Log檔名稱
        /// </summary>
        /// <returns>目前Log檔名</returns>
        public string GetLogFileName()
        {
            return GlobalVar.DebugMsg.GetLogFileName();
        }
        #endregion

        #region TCPIP

        /// <summary>
        /// 複寫RunOnce Delegate
        /// 初次進行掃描時會呼叫此Delegate
        /// </summary>
        public virtual DelegateRunOnce OnRunOnce
        {
            // Write-only. The stored delegate is called directly from the SOCKET_RUN_ONCE case
            // with the side (ID % 2), so a handler has to be assigned here before any PPC can send
            // that command.
            set
            {
                m_DelegateRunOnce = value;
            }
        }

        #endregion
        #endregion

        #region "In Material"

        /// <summary>
        /// 設定開始進出料是否有料自動檢查模式
        /// </summary>
        public void SetStartInMaterialCheck(InMaterialDataMode mode)
        {
            // SendString is a 40-byte text field plus a job byte. The mode travels as the enum
            // member's name in ASCII, zero-padded: LowPosition becomes 11 bytes followed by 29
            // zeros. Renaming an enum member therefore changes the text the receiver gets.
            SendString tempSend;
            tempSend.sData = new byte[40];
            MyString.ToASCIIByteArray(mode.ToString().Trim()).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)RemoteConstant.SOCKET_StartInMaterial;
            byte[] data = ByteConvert.StructToBytes(tempSend);

            // This goes over the local controller at index 0, not the PPC controller. The flag
            // read by ReadStartInMaterialCheckFlag is set only in the in-material feedback case of
            // the handler, and this method does not clear it, so call
            // ResetStartInMaterialCheckFlag first.
            GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_StartInMaterial, data, data.Length);
        }

        /// <summary>
        /// Returns the live list reference, or null after a reset or after feedback that reported
        /// zero troughs. New feedback builds a fresh list, so a list obtained earlier is not
        /// changed by later feedback.
        /// </summary>
        public List<InMaterialData> GetInMaterialDataResult()
        {
            return _InMaterialDataResult;
        }

        /// <summary>
        /// 查詢入料是否有料完成 Flag
        /// </summary>
        /// <returns></returns>
        public bool ReadStartInMaterialCheckFlag()
        {
            // Becomes true when SOCKET_IN_MATERIAL_FEEDBACK is handled, whether or not any trough
            // data came with it. Stays true until ResetStartInMaterialCheckFlag.
            return _StartInMaterialCheckFlag;
        }

        /// <summary>
        /// The list is cleared before the reference is dropped. A caller that still holds the list
        /// from GetInMaterialDataResult will see it become empty.
        /// </summary>
        public void ResetStartInMaterialCheckFlag()
        {
            if (_InMaterialDataResult != null)
                _InMaterialDataResult.Clear();
            _InMaterialDataResult = null;
            _StartInMaterialCheckFlag = false;
        }



        #endregion

        #region "2D數量"

        /// <summary>
        /// 設定2D數量
        /// </summary>
        public void SetTwoDCodeNum(string Code)
        {
            // Code is written as ASCII into the fixed 40-byte field. Text longer than 40 bytes
            // makes CopyTo throw, non-ASCII characters become '?', and unused bytes stay zero.
            SendString tempSend;
            tempSend.sData = new byte[40];
            MyString.ToASCIIByteArray(Code).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)SOCKET_2DCODE_NUM;              /*!< 設定傳送工作指令 */
            byte[] data = ByteConvert.StructToBytes(tempSend);

            // Every PPC index from 0 to PpcMaxNumber - 1 gets the same packet. _TwoDCodeNumFlag is
            // not cleared here, so call ResetTwoDCodeNumFlag first, or a reply from an earlier
            // request still counts.
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_2DCODE_NUM, data, data.Length);
            }
        }

        /// <summary>
        /// 重置2D軟體設定更改完成 Flag
        /// </summary>
        public void ResetTwoDCodeNumFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
                _TwoDCodeNumFlag[i] = false;
        }

        /// <summary>
        /// 查詢所有2D軟體設定更改完成 Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckTwoDCodeNumFlagAllRespond()
        {
            // Starts true and stops at the first PPC whose SOCKET_2DCODE_NUM_OK has not arrived.
            // With PpcMaxNumber of 4 it returns true only when indices 0 to 3 have all answered
            // since the last reset.
            bool b = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (!_TwoDCodeNumFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }

        #endregion


        #region "Check VS"

        /// <summary>
        /// 設定確認所有VS有正確建立 Command
        /// </summary>
        /// <param name="totalPiece">此片產品總共有幾顆VS</param>
        public void SetCheckVs(Int32 totalPiece)
        {
            // Only nTotalNum is filled; nVsErrorNum stays 0. The struct marshals as two Int32
            // values, and no reply flag is kept for this command.
            CheckVsDataStru tempSend = new CheckVsDataStru();
            tempSend.nTotalNum = totalPiece;

            byte[] data = ByteConvert.StructToBytes(tempSend);

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_CHECK_VS, data, data.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_CheckVs To PPC:" + (i + 1) + " totalPiece:" + totalPiece);
            }
        }
        #endregion



        #region "Send Vs File"

        /// <summary>
        /// 設定傳送所有VisionSetting Command
        /// </summary>
        public void SetSendVSFile()
        {
            // Flags are cleared before sending, so a SOCKET_SEND_VS_OK processed after the send is
            // kept rather than wiped by a later reset.
            ResetSendVSFileStatic();

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                // A one-byte zero payload: the command code alone says what is wanted.
                GlobalVar.MessageControl.SendData(i, SOCKET_SEND_VS_FILE, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SendVSFile To PPC:" + (i + 1));
            }
        }

        /// <summary>
        /// 查詢指定PPC是否收到 SendVsFile Command
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>指定PPC是否收到 SendVsFile Command -> True, 反之 False</returns>
        bool ReadSendVSFileStatic(Int32 ID)
        {
            // ID is a 0-based PPC index; an index outside 0 to PpcMaxNumber - 1 throws.
            return _SendVSFileStatic[ID];
        }

        /// <summary>
        /// 重置所有PPC是否收到 SendVsFile Flag
        /// </summary>
        void ResetSendVSFileStatic()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _SendVSFileStatic[i] = false;
        }

        /// <summary>
        /// 查詢所有PPC是否收到 SendVsFile Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckSendVSFileAllRespond()
        {
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_SendVSFileStatic[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }
        #endregion


        #region "Auto Run"

        /// <summary>
        /// 設定所有PPC的AutoRun Command
        /// </summary>
        public void SetAutoRun()
        {
            // Clearing the AutoRun flags before the send lets CheckAutoRunOKFlagAllRespond count
            // only replies to this call.
            ResetAutoRunOKFlag();

            // Turns image-buffer counting in SetStartLive back on. The SOCKET_RUN_ONCE case turns
            // it off.
            bNoCountBuffer = false;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_AUTO_RUN, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_AutoRun To PPC:" + (i + 1));
            }
        }

        /// <summary>
        /// 重置所有PPC的AutoRun Flag
        /// </summary>
        void ResetAutoRunOKFlag()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _AutoRunOKFlag[i] = false;
        }

        /// <summary>
        /// 查詢所有PPC的AutoRun Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckAutoRunOKFlagAllRespond()
        {
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_AutoRunOKFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }
        #endregion


        #region "Start Live"

        /// <summary>
        /// 設定指定PPC的START_LIVE Command
        /// </summary>
        /// <param name="_Piece">片號，範圍從1開始EX.若總片數ppcMaxNumber / 2，則1~ppcMaxNumber / 2為有效值</param>
        /// <param name="_Side">面，範圍為0or1</param>
        public void SetStartLive(Int32 _Piece = 1, Int32 _Side = 0)
        {
            // Piece numbers below 1 are treated as piece 1.
            if (_Piece <= 1) _Piece = 1;

            // The index is the piece's slot among PpcMaxNumber / 2 pairs, times 2, plus the side.
            // With 4 PPCs: piece 1 side 0 gives 0, piece 2 side 1 gives (1 % 2) * 2 + 1 = 3, and
            // piece 3 side 0 wraps back to 0.
            Int32 nID = (_Piece - 1) % (PpcMaxNumber / 2) * 2 + _Side;

            // Only this PPC's flag is cleared, so CheckStartLiveOKFlagAllRespond with the same
            // piece and side reports this PPC's answer to this send.
            _StartLiveOKFlag[nID] = false;
            GlobalVar.MessageControl.SendData(nID, SOCKET_START_LIVE, new byte[1], 1);
            GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_StartLive To PPC:" + (nID + 1));

            // After a run-once, start-live commands are still sent but do not change the
            // image-buffer counts until SetAutoRun.
            if (bNoCountBuffer) return;

            // Even indices use the top counter and port 1 scan count; odd ones use the back
            // counter and port 2. One counter is shared by all PPCs of that parity, not kept per
            // PPC.
            if ((nID % 2) == 0)
            {
                iTopStartLiveTimes = iTopStartLiveTimes + 1;
                // The buffer grows only once per full set of scan passes. With Port1_ScanNumber at
                // 3, the first two calls only count and the third adds to the buffer, then resets
                // the counter.
                if (iTopStartLiveTimes >= GlobalVar.FlowController.Data.Port1_ScanNumber)
                {
                    if (GlobalVar.ProductInfo.PPCData.bMSScanCEnable == true)
                    {
                        // With C-side multi-scan on, one completed scan adds nMSScanCPcsNumber
                        // images; otherwise it adds one. SOCKET_AOI_COMMAND with grab-next-one
                        // takes them off one at a time.
                        _iPPCImageBuffer[nID] = _iPPCImageBuffer[nID] + GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber;
                    }
                    else
                    {
                        _iPPCImageBuffer[nID] = _iPPCImageBuffer[nID] + 1;
                    }

                    iTopStartLiveTimes = 0;
                }
            }
            else
            {
                iBackStartLiveTimes = iBackStartLiveTimes + 1;
                if (iBackStartLiveTimes >= GlobalVar.FlowController.Data.Port2_ScanNumber)
                {
                    if (GlobalVar.ProductInfo.PPCData.bMSScanSEnable == true)
                    {
                        // Same as the top side, but using the S-side multi-scan settings and the
                        // port 2 scan count.
                        _iPPCImageBuffer[nID] = _iPPCImageBuffer[nID] + GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber;
                    }
                    else
                    {
                        _iPPCImageBuffer[nID] = _iPPCImageBuffer[nID] + 1;
                    }

                    iBackStartLiveTimes = 0;
                }
            }
        }

        /// <summary>
        /// 重置所有PPC的Start Live Flag
        /// </summary>
        void ResetStartLiveOKFlag()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _StartLiveOKFlag[i] = false;
        }

        /// <summary>
        /// 查詢指定料或面的PPC的Start Live是否已達飽和
        /// </summary>
        /// <param name="_Piece">片號，範圍從1開始EX.若總片數ppcMaxNumber / 2，則1~ppcMaxNumber / 2為有效值</param>
        /// <param name="_Side">面，範圍為0or1</param>
        /// <returns>指定PPC是否已達飽和 -> True, 反之 False</returns>
        public bool CheckStartLiveOKFlagAllRespond(Int32 _Piece = 1, Int32 _Side = 0)
        {
            if (_Piece <= 1) _Piece = 1;

            // Same mapping as SetStartLive, so a check with the same piece and side reads the flag
            // that call cleared.
            Int32 nID = (_Piece - 1) % (PpcMaxNumber / 2) * 2 + _Side;

            return _StartLiveOKFlag[nID];
        }
        #endregion


        #region "Load File"

        /// <summary>
        /// 設定指定PPC的LOAD_FILE Command
        /// </summary>
        /// <param name="RecipeName">Recipe名稱</param>
        public void SetLoadFile(string RecipeName)
        {
            // Cleared before sending, so CheckLoadFileOKFlagAllRespond only counts
            // acknowledgements that arrive after this request.
            ResetLoadFileOKFlag();

            SendString tempSend;
            tempSend.sData = new byte[40];
            // The recipe name must fit the 40-byte field; a longer ASCII name makes CopyTo throw.
            MyString.ToASCIIByteArray(RecipeName).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)SOCKET_LOAD_FILE;              /*!< 設定傳送工作指令 */
            byte[] data = ByteConvert.StructToBytes(tempSend);

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_LOAD_FILE, data, data.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_LoadFile To PPC:" + (i + 1) + " RecipeName:" + RecipeName);
            }
        }

        /// <summary>
        /// 查詢指定PPC收到 LoadFile Command完成 Flag
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>指定PPC收到 LoadFile Command完成 -> True, 反之 False</returns>
        public bool ReadLoadFileOKFlag(Int32 ID)
        {
            // ID is a 0-based PPC index; the flag is set by SOCKET_LOAD_FILE_OK from that PPC.
            return _LoadFileOKFlag[ID];
        }

        /// <summary>
        /// 重置所有PPC收到 LoadFile Command完成 Flag
        /// </summary>
        void ResetLoadFileOKFlag()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _LoadFileOKFlag[i] = false;
        }

        /// <summary>
        /// 查詢所有PPC收到 LoadFile Command完成 Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckLoadFileOKFlagAllRespond()
        {
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_LoadFileOKFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }
        #endregion


        #region "Save File"

        /// <summary>
        /// 設定指定PPC的SAVE_FILE Command
        /// </summary>
        /// <param name="RecipeName">Recipe名稱</param>
        public void SetSaveFile(string RecipeName)
        {
            // As with load, clearing first lets the all-respond check see only replies to this
            // save.
            ResetSaveFileOKFlag();

            SendString tempSend;
            tempSend.sData = new byte[40];
            MyString.ToASCIIByteArray(RecipeName).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)SOCKET_SAVE_FILE;              /*!< 設定傳送工作指令 */
            byte[] data = ByteConvert.StructToBytes(tempSend);

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_SAVE_FILE, data, data.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SaveFile To PPC:" + (i + 1) + " RecipeName:" + RecipeName);
            }
        }

        /// <summary>
        /// 查詢指定PPC收到 SaveFile Command完成 Flag
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>指定PPC收到 SaveFile Command完成 -> True, 反之 False</returns>
        public bool ReadSaveFileOKFlag(Int32 ID)
        {
            return _SaveFileOKFlag[ID];
        }

        /// <summary>
        /// 重置所有PPC收到 SaveFile Command完成 Flag
        /// </summary>
        void ResetSaveFileOKFlag()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _SaveFileOKFlag[i] = false;
        }

        /// <summary>
        /// 查詢所有PPC收到 SaveFile Command完成 Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckSaveFileOKFlagAllRespond()
        {
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_SaveFileOKFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }
        #endregion


        #region "Delete File"

        /// <summary>
        /// 設定指定PPC的DELETE_FILE Command
        /// </summary>
        /// <param name="RecipeName">Recipe名稱</param>
        public void SetDeleteFile(string RecipeName)
        {
            // Clearing first lets CheckDeleteFileOKFlagAllRespond see only replies to this delete.
            ResetDeleteFileOKFlag();

            SendString tempSend;
            tempSend.sData = new byte[40];
            MyString.ToASCIIByteArray(RecipeName).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)SOCKET_DELETE_FILE;              /*!< 設定傳送工作指令 */
            byte[] data = ByteConvert.StructToBytes(tempSend);

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_DELETE_FILE, data, data.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_DeleteFile To PPC:" + (i + 1) + " RecipeName:" + RecipeName);
            }
        }

        /// <summary>
        /// 查詢指定PPC收到 DeleteFile Command完成 Flag
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>指定PPC收到 DeleteFile Command完成 -> True, 反之 False</returns>
        bool ReadDeleteFileOKFlag(Int32 ID)
        {
            return _DeleteFileOKFlag[ID];
        }

        /// <summary>
        /// 重置所有PPC收到 DeleteFile Command完成 Flag
        /// </summary>
        void ResetDeleteFileOKFlag()
        {
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _DeleteFileOKFlag[i] = false;
        }

        /// <summary>
        /// 查詢所有PPC收到 DeleteFile Command完成 Flag
        /// </summary>
        /// <returns>如果All PPC都已得到回應 -> True, 反之 False</returns>
        public bool CheckDeleteFileOKFlagAllRespond()
        {
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_DeleteFileOKFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }
        #endregion


        #region "Send VS Name File"

        /// <summary>
        /// 設定指定PPC的SEND_VS_NAME_FILE Command
        /// </summary>
        /// <param name="VSName">VisionSetting名稱</param>
        public void SetSendVSNameFile(string VSName)
        {
            // Packed the same way as the recipe commands, but no reply flag is kept for this
            // command.
            SendString tempSend;
            tempSend.sData = new byte[40];
            MyString.ToASCIIByteArray(VSName).CopyTo(tempSend.sData, 0);
            tempSend.cDoJob = (byte)SOCKET_SEND_VS_NAME_FILE;              /*!< 設定傳送工作指令 */
            byte[] data = ByteConvert.StructToBytes(tempSend);

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, SOCKET_SEND_VS_NAME_FILE, data, data.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SendVSName To PPC:" + (i + 1) + "VSName: " + VSName);
            }
        }
        #endregion

        #region "Reset Count"

        /// <summary>
        /// 設定所有PPC重置計數 Command
        /// </summary>
        public void SetResetCount()
        {
            // One pass per PPC resets that PPC's image buffer, sends SOCKET_RESET_COUNT and clears
            // its row of result slots. The side counters are zeroed on every pass, which has the
            // same effect as zeroing them once.
            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                iTopStartLiveTimes = 0;
                iBackStartLiveTimes = 0;

                _iPPCImageBuffer[i] = 0;
                GlobalVar.MessageControl.SendData(i, SOCKET_RESET_COUNT, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_ResetCount To PPC:");

                for (Int32 j = 0; j < MaxStripNum; j++)
                {
                    // Clears the received marks and result bytes, so pairing in the inspect-result
                    // case starts over from slot 0.
                    m_ErrorResult[i, j] = false;
                    m_ErrorPPCNum[i, j] = 0;
                }
            }

            for (Int32 i = 0; i < MaxStripNum; i++)
            {
                // -1 marks a piece with no completed pair yet. Arrays fresh from Initial hold 0
                // here instead, until the first SetResetCount.
                m_ErrorNum[i] = -1;
            }
            // The per-PPC result counters select the slot the next SOCKET_INSPECT_RESULT writes,
            // so zeroing them makes the next result from each PPC land in slot 0.
            iPPC1Times = 0;
            iPPC2Times = 0;
            iPPC3Times = 0;
            iPPC4Times = 0;
            nTotalInspDone = 0;

            // Defect counts and their sum restart, but _CheckDFNFlag is left alone;
            // ResetDefectNumberFlag clears it.
            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                PortDefectNum[i] = 0;
            }
            iSumDefectNum = 0;
        }

        #endregion

        #region "Image Buffer Number"

        /// <summary>
        /// 查詢指定料或面的目前PPC上所有已取像但還沒檢測完成的數量
        /// </summary>
        /// <param name="_Piece">片號，範圍從1開始EX.若總片數ppcMaxNumber / 2，則1~ppcMaxNumber / 2為有效值</param>
        /// <param name="_Side">面，範圍為0或1</param>
        /// <returns>指定PPC上所有已取像但還沒檢測完成的數量</returns>
        public Int32 CheckImageBufferNum(Int32 _Piece = 1, Int32 _Side = 0)
        {
            if (_Piece <= 1) _Piece = 1;

            // Same piece-and-side to index mapping as SetStartLive, so this reads the count that
            // method adds to.
            Int32 nID = (_Piece - 1) % (PpcMaxNumber / 2) * 2 + _Side;

            // The value is images added by completed scans in SetStartLive minus grab-next-one
            // commands received from that PPC, since the last SetResetCount.
            return _iPPCImageBuffer[nID];
        }
        #endregion

        #region "Inspect Result"

        public Int32 GetInspectResult(Int32 pieceId)
        {
            // pieceId is the 1-based index made by CalculateTotalPieceIndex, so index 0 is never
            // filled by a result. The value is -1 while pending after a reset, or 2, 1 or 0 once
            // both PPCs of the pair have reported, chosen by their result bytes.
            return m_ErrorNum[pieceId];
        }
        #endregion


        #region "Defect Number"

        public void ResetDefectNumberFlag()
        {
            // Call this before asking PPCs for defect counts; the SOCKET_CHECK_DEFECT_NUM case
            // sets each PPC's flag back to true.
            for (Int32 i = 0; i < PpcMaxNumber; i++)
                _CheckDFNFlag[i] = false;
        }

        /// <summary>
        /// Despite the name, this returns one PPC's flag, with ID as a 0-based index.
        /// </summary>
        public bool CheckDefectNumberFlagAll(Int32 ID)
        {
            return _CheckDFNFlag[ID];
        }

        public Int32 GetPpcDefectNum(Int32 ID)
        {
            // The last count reported by that PPC, or 0 since the last SetResetCount.
            return PortDefectNum[ID];
        }

        public bool CheckDefectNumberFlagAllRespond()
        {
            // True only once every PPC index has sent SOCKET_CHECK_DEFECT_NUM since
            // ResetDefectNumberFlag.
            bool b = true;

            for (Int32 i = 0; i < PpcMaxNumber; i++)
            {
                if (!_CheckDFNFlag[i])
                {
                    b = false;
                    break;
                }
            }

            return b;
        }


        public Int32 GetSumDefectNum()
        {
            // A running total of every defect report since SetResetCount. A PPC that reports twice
            // is added twice, because the handler adds rather than replaces.
            return iSumDefectNum;
        }
        #endregion


        #region "Sequence Control"

        /// <summary>
        /// 依指定PPC取得需要掃描的單數超野
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>此PPC需要掃描的單數超野</returns>
        public float GetMotionScanNumber(Int32 ID)
        {
            // Even indices read port 1 data and odd indices read port 2 data. These fields are
            // written by SetParameter when a PPC sends SOCKET_SEND_PARAM; until then they hold
            // whatever UtFlowControl starts with.
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_ScanNumber;
            else
                return GlobalVar.FlowController.Data.Port2_ScanNumber;
        }

        /// <summary>
        /// 依指定PPC取得開始位置
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>此PPC需要掃描的開始位置</returns>
        public float GetMotionTable_Start(Int32 ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Table_Start;
            else
                return GlobalVar.FlowController.Data.Port2_Table_Start;
        }

        /// <summary>
        /// 依指定PPC取得結束位置
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>此PPC需要掃描的結束位置</returns>
        public float GetMotionTable_End(Int32 ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Table_End;
            else
                return GlobalVar.FlowController.Data.Port2_Table_End;
        }

        /// <summary>
        /// 依指定PPC取得點燈偏移量
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>一維陣列長度2的浮點數陣列，0:X軸、1:Y軸</returns>
        public float[] GetMotionCCD_Shift(Int32 ID)
        {
            // Returns the stored array itself rather than a copy, so changes made by the caller
            // alter the flow data.
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_CCD_Shift;
            else
                return GlobalVar.FlowController.Data.Port2_CCD_Shift;
        }

        /// <summary>
        /// 依指定PPC取得光源Z軸高度
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>光源Z軸高度</returns>
        public float GetMontionZHeight(Int32 ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Z;
            else
                return GlobalVar.FlowController.Data.Port2_Z;
        }

        /// <summary>
        /// 依指定PPC取得PPC ID
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>PPC ID</returns>
        public Int32 GetMotionPPCNum(Int32 ID)
        {
            // The value is the index of the PPC that last sent parameters for this parity, as
            // written by SetParameter.
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_iPPC;
            else
                return GlobalVar.FlowController.Data.Port2_iPPC;
        }

        /// <summary>
        /// 依指定PPC取得PPC Station
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>PPC Station</returns>
        public Int32 GetMotionPPCStation(Int32 ID)
        {
            // SetParameter always stores 0 here, for both ports.
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_iStation;
            else
                return GlobalVar.FlowController.Data.Port2_iStation;
        }
        #endregion


        #region "Info"

        /// <summary>
        /// 查詢目前柜內最大PPC數量
        /// </summary>
        /// <returns>柜內最大PPC數量</returns>
        public Int32 GetMaxPpcNumber()
        {
            return PpcMaxNumber;
        }

        /// <summary>
        /// 設定CPC IP
        /// </summary>
        /// <param name="Ip">IP值</param>
        public bool SetCpcIp(string Ip)
        {
            // Only text that IPAddress.TryParse accepts is stored; otherwise the method returns
            // false and CpcIp keeps its previous value.
            try
            {
                IPAddress add;
                if (!IPAddress.TryParse(Ip, out add))
                    return false;

                CpcIp = Ip;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        #endregion

        #region "PPC Connect"

        /// <summary>
        /// 查詢指定PPC是否已連線
        /// </summary>
        /// <param name="ID">Port |(Value + 1) = PPC ID| -> (Param - 1)   EX: PPC_1 -> 0</param>
        /// <returns>指定PPC是否已連線</returns>
        public Boolean GetPpcIsConnect(Int32 ID)
        {
            // IDs at or past the controller's connection array report false instead of throwing.
            if (ID >= GlobalVar.MessageControl.PPC_Connecting.Length)
                return false;
            else
                return GlobalVar.MessageControl.PPC_Connecting[ID];
        }

        public Boolean GetInMaterialIsConnect()
        {
            // Reports the local controller's connection state.
            return GlobalVar.LocalMessageControl.Local_Connecting;
        }
        #endregion
        #endregion


        #region "Var"
        #region "Declare"
        /// <summary>
        /// Default of 4, replaced from Communication.ini in InitLoadSystemSettings and raised to 1
        /// if it is zero or less. It sizes every per-PPC array and every loop over PPCs.
        /// </summary>
        private Int32 PpcMaxNumber = 4;
        /// <summary>
        /// Sets the number of result slots per PPC and the length of m_ErrorNum. Per-PPC result
        /// counts and piece indices must stay below it between SetResetCount calls.
        /// </summary>
        private Int32 MaxStripNum = 1000;
        #endregion


        #region "Private Member"

        private Boolean[] _PPCConnect;
        /// <summary>
        /// Each flag array is indexed by PPC index. It is cleared by its Reset method or by the
        /// matching Set method, and set by the matching reply case in OnReceiveSocketCommand.
        /// </summary>
        private Boolean[] _SendVSFileStatic;
        private Boolean[] _TwoDCodeNumFlag;
        private Boolean[] _CheckDFNFlag;
        private Boolean[] _AutoRunOKFlag;
        private Boolean[] _StartLiveOKFlag;
        private Boolean[] _LoadFileOKFlag;
        private Boolean[] _DeleteFileOKFlag;
        private Boolean[] _SaveFileOKFlag;
        private Boolean[] _SocketConnect;

        /// <summary>
        /// Per-PPC count of images taken but not yet inspected: raised in SetStartLive, lowered by
        /// grab-next-one commands and zeroed in SetResetCount.
        /// </summary>
        private Int32[] _iPPCImageBuffer;
        /// <summary>
        /// [ppc, n] becomes true when the n-th inspect result from that PPC arrives; a pair is
        /// complete when both partners have slot n set.
        /// </summary>
        private bool[,] m_ErrorResult;
        /// <summary>
        /// Holds the byte at payload offset 6 of each inspect result, at the same [ppc, n] position
        /// as m_ErrorResult.
        /// </summary>
        private byte[,] m_ErrorPPCNum;
        /// <summary>
        /// Per-piece outcome indexed by the 1-based piece index: -1 pending after a reset,
        /// otherwise 0, 1 or 2.
        /// </summary>
        private Int32[] m_ErrorNum;
        /// <summary>
        /// Each counter is the number of inspect results received from one PPC, 0 to 3, and serves
        /// as that PPC's next slot in the result grids.
        /// </summary>
        private Int32 iPPC1Times = 0;
        private Int32 iPPC2Times = 0;
        private Int32 iPPC3Times = 0;
        private Int32 iPPC4Times = 0;
        /// <summary>
        /// Raised once for every result that completes a pair; cleared only by SetResetCount.
        /// </summary>
        private Int32 nTotalInspDone = 0;

        private Int32[] PortDefectNum;
        private Int32 iSumDefectNum = 0;
        /// <summary>
        /// Set by SOCKET_RUN_ONCE and cleared by SetAutoRun; while true, SetStartLive does not
        /// change the image buffers.
        /// </summary>
        private bool bNoCountBuffer = false;


        /// <summary>
        /// Address prefixes; InitLoadSystemSettings either replaces them from the ini or appends a
        /// computed last part.
        /// </summary>
        private string PROCESS_PC1 = "192.168.3.";
        private string PROCESS_PC2 = "192.168.3.";
        private string PROCESS_PC3 = "192.168.3.";
        private string PROCESS_PC4 = "192.168.3.";
        private String CONTROL_PC = "192.168.3.";
        /// <summary>
        /// Used as the port for both the local and the PPC controller connections.
        /// </summary>
        private Int32 CpcPort = 5000;
        private String CpcIp = "192.168.3.5";

        /// <summary>
        /// Kept after loading, but only InitLoadSystemSettings reads or writes it.
        /// </summary>
        private IniFile iniSystem = null;

        private DelegateRunOnce m_DelegateRunOnce = null;

        /// <summary>
        /// Rebuilt by the in-material feedback case and emptied by ResetStartInMaterialCheckFlag.
        /// </summary>
        private List<InMaterialData> _InMaterialDataResult = new List<InMaterialData>();//入出料數據
        private Boolean _StartInMaterialCheckFlag = false;//開始入出料是否有料檢查的flag

        /// <summary>
        /// Start-live commands counted since the last completed scan, for even and odd PPC indices,
        /// compared against the port 1 and port 2 scan numbers.
        /// </summary>
        Int32 iTopStartLiveTimes = 0;
        Int32 iBackStartLiveTimes = 0;

        /// <summary>
        /// Read from the ini; when true, Initial skips only the local connect, and the handler is
        /// still attached.
        /// </summary>
        private Boolean DisableLocalMessage = false;

        #endregion


        #region "Global"

        /// <summary>
        /// Static holder shared by every WelreLix instance. MessageControl and LocalMessageControl
        /// stay null until Initial assigns them.
        /// </summary>
        private class GlobalVar
        {
            public static UtMessageControl MessageControl = null;
            public static UtMessageControl LocalMessageControl = null;
            /// <summary>
            /// volatile makes every read fetch the current reference, so code reading these fields
            /// sees the object most recently assigned by Initial.
            /// </summary>
            public static volatile UtFlowControl FlowController;
            public static volatile UtProductInfo ProductInfo;
            /// <summary>
            /// Taken from Common.DebugMsg when GlobalVar is first used, not at Initial.
            /// </summary>
            public static UtLog DebugMsg = Common.DebugMsg;
        }
        #endregion
        #endregion


        #region "Function"

        /// <summary>
        /// Initial DLL Param
        /// </summary>
        public Boolean Initial()
        {
            // Settings must load first, because they set PpcMaxNumber, the addresses and the port
            // used by everything below.
            InitLoadSystemSettings();

            if (PpcMaxNumber <= 0)
                PpcMaxNumber = 1;

            // Both controllers are created with PpcMaxNumber slots; the PPC one carries the
            // station traffic and the local one carries in-material commands.
            GlobalVar.MessageControl = new UtMessageControl("PPC Message", PpcMaxNumber, 1);
            GlobalVar.LocalMessageControl = new UtMessageControl("Local Message", PpcMaxNumber, 1);
            GlobalVar.ProductInfo = new UtProductInfo(PpcMaxNumber);
            GlobalVar.FlowController = new UtFlowControl(PpcMaxNumber);

            // The arrays are allocated only here; every Set, Check and handler method indexes
            // them, so calling those before Initial fails.
            _SendVSFileStatic = new Boolean[PpcMaxNumber];
            _LoadFileOKFlag = new Boolean[PpcMaxNumber];
            _SaveFileOKFlag = new Boolean[PpcMaxNumber];
            _DeleteFileOKFlag = new Boolean[PpcMaxNumber];
            _TwoDCodeNumFlag = new Boolean[PpcMaxNumber];
            _CheckDFNFlag = new Boolean[PpcMaxNumber];
            _AutoRunOKFlag = new Boolean[PpcMaxNumber];
            _StartLiveOKFlag = new Boolean[PpcMaxNumber];
            _SocketConnect = new Boolean[PpcMaxNumber];

            _iPPCImageBuffer = new Int32[PpcMaxNumber];
            m_ErrorResult = new bool[PpcMaxNumber, MaxStripNum];
            m_ErrorPPCNum = new byte[PpcMaxNumber, MaxStripNum];
            m_ErrorNum = new Int32[MaxStripNum];
            PortDefectNum = new Int32[PpcMaxNumber];
            nTotalInspDone = 0;

            // One handler serves both controllers. It branches on CallBackKind, not on which
            // controller raised the event.
            GlobalVar.LocalMessageControl.SocketCallbackEvent += new UtMessageControl.SocketCallbackHandler(OnReceiveSocketCommand);
            // A failed connect is only logged; Initial still returns true.
            if (!DisableLocalMessage && !GlobalVar.LocalMessageControl.Connect("127.0.0.1", CpcPort))
            {
                GlobalVar.DebugMsg.Add(LogType.LogDebug, ToString(), "Initial", "Start Connect Fail");
            }


            GlobalVar.MessageControl.SocketCallbackEvent += new UtMessageControl.SocketCallbackHandler(OnReceiveSocketCommand);
            // The PPC controller connects to CONTROL_PC on CpcPort; failure is logged the same
            // way.
            if (!GlobalVar.MessageControl.Connect(CONTROL_PC, CpcPort))
            {
                GlobalVar.DebugMsg.Add(LogType.LogDebug, ToString(), "Initial", "Start Connect Fail");
            }

            // PPC addresses are assigned for indices 0 to 3 only when PpcMaxNumber is at most 4.
            if (PpcMaxNumber <= 4)
            {
                GlobalVar.MessageControl.SetPpcIp(0, PROCESS_PC1);
                GlobalVar.MessageControl.SetPpcIp(1, PROCESS_PC2);
                GlobalVar.MessageControl.SetPpcIp(2, PROCESS_PC3);
                GlobalVar.MessageControl.SetPpcIp(3, PROCESS_PC4);
            }

            return true;
        }


        private void InitLoadSystemSettings()
        {
            Int32 MachineNum = 0;
            Boolean bUserDefIP = false;

            // The directory is created first so the ini file can be written when it does not exist
            // yet.
            String tempPath = "D:\\AOI\\";
            if (!(Directory.Exists(tempPath)))
            {
                Directory.CreateDirectory(tempPath);
            }
            String tempFilePath = "D:\\\\AOI\\\\Communication.ini";
            iniSystem = new IniFile(tempFilePath);

            // Each setting is read with a default and then written back, so after the first run
            // the ini holds every key with the value actually in use.
            PpcMaxNumber = iniSystem.ReadInt("Setting", "PpcMaxNumber", 4);
            iniSystem.WriteValue("Setting", "PpcMaxNumber", PpcMaxNumber);
            MachineNum = iniSystem.ReadInt("Setting", "MachineNum", 1);
            iniSystem.WriteValue("Setting", "MachineNum", MachineNum);

            bUserDefIP = iniSystem.ReadBool("Setting", "bUserDefIP", false);
            iniSystem.WriteValue("Setting", "bUserDefIP", bUserDefIP);
            // With bUserDefIP the addresses come straight from the ini; otherwise the last part of
            // each address is computed from MachineNum.
            if (bUserDefIP)
            {
                PROCESS_PC1 = iniSystem.ReadString("Setting", "PROCESS_PC1", "192.168.3.6");
                PROCESS_PC2 = iniSystem.ReadString("Setting", "PROCESS_PC2", "192.168.3.7");
                PROCESS_PC3 = iniSystem.ReadString("Setting", "PROCESS_PC3", "192.168.3.8");
                PROCESS_PC4 = iniSystem.ReadString("Setting", "PROCESS_PC4", "192.168.3.9");
                CONTROL_PC = iniSystem.ReadString("Setting", "CONTROL_PC", "192.168.3.5");
                CpcPort = iniSystem.ReadInt("Setting", "CpcPort", 5000);
            }
            else
            {
                // The last part is MachineNum * 5 + k: with MachineNum 1, the process stations get
                // 6, 7, 8 and 9 and the control PC gets 5; with MachineNum 2 they get 11 to 14 and
                // 10.
                PROCESS_PC1 = PROCESS_PC1 + (MachineNum * 5 + 1).ToString();
                PROCESS_PC2 = PROCESS_PC2 + (MachineNum * 5 + 2).ToString();
                PROCESS_PC3 = PROCESS_PC3 + (MachineNum * 5 + 3).ToString();
                PROCESS_PC4 = PROCESS_PC4 + (MachineNum * 5 + 4).ToString();
                CONTROL_PC = CONTROL_PC + (MachineNum * 5 + 0).ToString();
                CpcPort = iniSystem.ReadInt("Setting", "CpcPort", 5000);
            }

            // The effective addresses and port are written back in either branch, so the ini shows
            // what was used.
            iniSystem.WriteValue("Setting", "PROCESS_PC1", PROCESS_PC1);
            iniSystem.WriteValue("Setting", "PROCESS_PC2", PROCESS_PC2);
            iniSystem.WriteValue("Setting", "PROCESS_PC3", PROCESS_PC3);
            iniSystem.WriteValue("Setting", "PROCESS_PC4", PROCESS_PC4);
            iniSystem.WriteValue("Setting", "CONTROL_PC", CONTROL_PC);
            iniSystem.WriteValue("Setting", "CpcPort", CpcPort);

            // This key is read but not written back, so it appears in the file only if it was
            // added there by hand.
            DisableLocalMessage = iniSystem.ReadBool("Setting", "DisableLocalMessage", false);
        }

        #endregion


        #region "SocketRegion"

        /// <summary>
        /// PPC傳送Socket Command接收函式
        /// </summary>
        /// <param name="ID">傳送Command的PPC ID |Value = Index|-1   EX: PPC_1 -> 0</param>
        /// <param name="RMTInfo">Socket資料</param>
        /// <param name="CallBackKind">Socket CallBack種類 |0 = Old Command, 1 = New Command|</param>
        private void OnReceiveSocketCommand(Int32 ID, SocketPackageStru RMTInfo, Int32 CallBackKind = 0)
        {
            // The packet type byte becomes a char so it can match the SOCKET_ constants, including
            // the ones above 0x7F.
            char order = Convert.ToChar(RMTInfo.cType);
            ParamStru tempParam;
            SendData tempSend;
            bool DeFlag;
            CheckDefectNumStru checkDefectNum;
            // CallBackKind 0 carries the PPC commands and CallBackKind 1 the in-material feedback;
            // any other value is ignored.
            if (CallBackKind == 0)
            {
                switch (order)
                {
                    case SOCKET_CONNECT:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_CONNECT From PPC:" + (ID + 1));
                        _SocketConnect[ID] = true;
                        break;

                    case SOCKET_DISCONNECT:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_DISCONNECT From PPC:" + (ID + 1));
                        _SocketConnect[ID] = false;
                        break;

                    case SOCKET_SEND_PARAM:
                        {
                            GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendParam From PPC:" + (ID + 1));
                            // The payload is marshalled into ParamStru from its first byte, so the
                            // sender's layout must match the struct field for field.
                            tempParam = (ParamStru)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(ParamStru));
                            SetParameter(ID, tempParam);
                        }
                        break;

                    case SOCKET_SEND_VS_OK:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendVSFileOK From PPC:" + (ID + 1));
                        _SendVSFileStatic[ID] = true;
                        break;

                    case SOCKET_SEND_SMALL_IMAGE_ERROR:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendSmallImageUnsuccessfully From PPC:" + (ID + 1));
                        break;

                    case SOCKET_RUN_ONCE:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_RunOnce From PPC:" + (ID + 1));
                        // Buffer counting stops until the next SetAutoRun, then the side (even or
                        // odd index) goes to the delegate set through OnRunOnce.
                        bNoCountBuffer = true;
                        m_DelegateRunOnce(ID % 2);
                        break;

                    case SOCKET_AUTO_RUN_OK:
                        _AutoRunOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_AutoRunOK From PPC:" + (ID + 1));
                        break;

                    case SOCKET_START_LIVE_OK:
                        _StartLiveOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_StartLiveOK From PPC:" + (ID + 1));
                        break;

                    case SOCKET_LOAD_FILE_OK:
                        _LoadFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_LoadFileOK From PPC:" + (ID + 1));
                        break;

                    case SOCKET_SAVE_FILE_OK:
                        _SaveFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SaveFileOK From PPC:" + (ID + 1));
                        break;

                    case SOCKET_DELETE_FILE_OK:
                        _DeleteFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_DeleteFileOK From PPC:" + (ID + 1));
                        break;

                    case SOCKET_2DCODE_NUM_OK:
                        _TwoDCodeNumFlag[ID] = true;
                        break;

                    case SOCKET_AOI_COMMAND:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_AOI_COMMAND From PPC:" + (ID + 1));

                        // Only the job byte matters here; a grab-next-one job takes one image off
                        // this PPC's buffer count, and other jobs are only logged.
                        tempSend = (SendData)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(SendData));

                        if (tempSend.cDoJob == RemoteConstant.SOCKET_AOI_GRAB_NEXT_ONE)
                        {
                            _iPPCImageBuffer[ID]--;
                        }
                        break;

                    case SOCKET_INSPECT_RESULT:
                        {
                            // The result byte at payload offset 6 is stored in this PPC's current
                            // slot. Any ID other than 0, 1 or 2 is stored in row 3 with the fourth
                            // counter.
                            if (ID == 0)
                            {
                                m_ErrorResult[0, iPPC1Times] = true;
                                m_ErrorPPCNum[0, iPPC1Times] = RMTInfo.pDataBuf[6];
                            }
                            else if (ID == 1)
                            {
                                m_ErrorResult[1, iPPC2Times] = true;
                                m_ErrorPPCNum[1, iPPC2Times] = RMTInfo.pDataBuf[6];
                            }
                            else if (ID == 2)
                            {
                                m_ErrorResult[2, iPPC3Times] = true;
                                m_ErrorPPCNum[2, iPPC3Times] = RMTInfo.pDataBuf[6];
                            }
                            else
                            {
                                m_ErrorResult[3, iPPC4Times] = true;
                                m_ErrorPPCNum[3, iPPC4Times] = RMTInfo.pDataBuf[6];
                            }

                            // PPCs 0 and 1 form one pair and 2 and 3 the other. A slot is complete
                            // when both rows hold a result at this PPC's current count, so
                            // whichever partner reports second raises nTotalInspDone.
                            DeFlag = false;
                            if (ID == 0)
                            {
                                if (m_ErrorResult[0, iPPC1Times] && m_ErrorResult[1, iPPC1Times])
                                {
                                    nTotalInspDone++;
                                    DeFlag = true;
                                }
                            }
                            else if (ID == 1)
                            {
                                if (m_ErrorResult[0, iPPC2Times] && m_ErrorResult[1, iPPC2Times])
                                {
                                    nTotalInspDone++;
                                    DeFlag = true;
                                }
                            }
                            else if (ID == 2)
                            {
                                if (m_ErrorResult[2, iPPC3Times] && m_ErrorResult[3, iPPC3Times])
                                {
                                    nTotalInspDone++;
                                    DeFlag = true;
                                }
                            }
                            else
                            {
                                if (m_ErrorResult[2, iPPC4Times] && m_ErrorResult[3, iPPC4Times])
                                {
                                    nTotalInspDone++;
                                    DeFlag = true;
                                }
                            }

                            // Only a completed pair gets an outcome: if either partner's byte is
                            // 128 the piece gets 2; otherwise a 32 from either gives 1; otherwise
                            // 0. With bytes 32 and 128 the 128 branch is tested first, so the
                            // result is 2.
                            if (DeFlag && ID == 0 && (m_ErrorPPCNum[0, iPPC1Times] == 128 || m_ErrorPPCNum[1, iPPC1Times] == 128))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC1Times)] = 2;
                            }
                            else if (DeFlag && ID == 1 && (m_ErrorPPCNum[0, iPPC2Times] == 128 || m_ErrorPPCNum[1, iPPC2Times] == 128))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC2Times)] = 2;
                            }
                            else if (DeFlag && ID == 2 && (m_ErrorPPCNum[2, iPPC3Times] == 128 || m_ErrorPPCNum[3, iPPC3Times] == 128))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC3Times)] = 2;
                            }
                            else if (DeFlag && ID == 3 && (m_ErrorPPCNum[2, iPPC4Times] == 128 || m_ErrorPPCNum[3, iPPC4Times] == 128))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC4Times)] = 2;
                            }
                            else if (DeFlag && ID == 0 && (m_ErrorPPCNum[0, iPPC1Times] == 32 || m_ErrorPPCNum[1, iPPC1Times] == 32))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC1Times)] = 1;
                            }
                            else if (DeFlag && ID == 1 && (m_ErrorPPCNum[0, iPPC2Times] == 32 || m_ErrorPPCNum[1, iPPC2Times] == 32))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC2Times)] = 1;
                            }
                            else if (DeFlag && ID == 2 && (m_ErrorPPCNum[2, iPPC3Times] == 32 || m_ErrorPPCNum[3, iPPC3Times] == 32))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC3Times)] = 1;
                            }
                            else if (DeFlag && ID == 3 && (m_ErrorPPCNum[2, iPPC4Times] == 32 || m_ErrorPPCNum[3, iPPC4Times] == 32))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, iPPC4Times)] = 1;
                            }
                            else if (DeFlag && (ID == 0 || ID == 1))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, (ID == 0) ? iPPC1Times : iPPC2Times)] = 0;
                            }
                            else if (DeFlag && (ID == 2 || ID == 3))
                            {
                                m_ErrorNum[CalculateTotalPieceIndex(ID, (ID == 2) ? iPPC3Times : iPPC4Times)] = 0;
                            }

                            // The counter moves on after use, so the n-th result from a PPC always
                            // lands in slot n - 1.
                            if (ID == 0)
                            {
                                iPPC1Times++;
                            }
                            else if (ID == 1)
                            {
                                iPPC2Times++;
                            }
                            else if (ID == 2)
                            {
                                iPPC3Times++;
                            }
                            else
                            {
                                iPPC4Times++;
                            }
                        }
                        break;

                    case SOCKET_CHECK_DEFECT_NUM:
                        {
                            // The first Int32 of the payload is this PPC's defect count; it
                            // replaces the stored count and is added to the running sum.
                            checkDefectNum = (CheckDefectNumStru)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(CheckDefectNumStru));

                            if (ID == 0)
                            {
                                PortDefectNum[ID] = checkDefectNum.defectcount;
                                iSumDefectNum = iSumDefectNum + PortDefectNum[ID];
                            }
                            else if (ID == 1)
                            {
                                PortDefectNum[ID] = checkDefectNum.defectcount;
                                iSumDefectNum = iSumDefectNum + PortDefectNum[ID];
                            }
                            else if (ID == 2)
                            {
                                PortDefectNum[ID] = checkDefectNum.defectcount;
                                iSumDefectNum = iSumDefectNum + PortDefectNum[ID];
                            }
                            else
                            {
                                PortDefectNum[ID] = checkDefectNum.defectcount;
                                iSumDefectNum = iSumDefectNum + PortDefectNum[ID];
                            }

                            // Set after the count is stored, so a caller who sees the flag also
                            // sees that PPC's count.
                            _CheckDFNFlag[ID] = true;
                        }
                        break;
                }
            }
            else if (CallBackKind == 1)
            {
                switch (order)
                {
                    case SOCKET_IN_MATERIAL_FEEDBACK:
                        InMaterialDataSocket inMaterialData = (InMaterialDataSocket)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(InMaterialDataSocket));

                        // A positive trough count rebuilds the list; zero or less leaves null,
                        // which GetInMaterialDataResult returns as is.
                        if (inMaterialData.InMaterialTroughNumber > 0)
                        {
                            _InMaterialDataResult = new List<InMaterialData>();

                            for (int i = 0; i < inMaterialData.InMaterialTroughNumber; i++)
                            {
                                _InMaterialDataResult.Add(new InMaterialData());
                                // The fixed-size arrays hold 20 trough entries and 80 sub-region
                                // entries, while the counts that drive these loops come from the
                                // packet.
                                _InMaterialDataResult[i].HaveMaterial = inMaterialData.MaterialTroughHave[i];
                                _InMaterialDataResult[i].SubRegionHaveMaterial = new List<Boolean>();
                                for (int j = 0; j < inMaterialData.InMaterialTroughSubNumber; j++)
                                {
                                    // Sub-region flags are stored row by row: with 4 sub-regions
                                    // per trough, trough 2 sub-region 1 is entry 2 * 4 + 1 = 9.
                                    int index = i * inMaterialData.InMaterialTroughSubNumber + j;
                                    _InMaterialDataResult[i].SubRegionHaveMaterial.Add(inMaterialData.MaterialTroughSubHave[index]);
                                }
                            }
                        }
                        else
                        {
                            _InMaterialDataResult = null;
                        }
                        // Set in both branches, so the poller learns that feedback arrived even
                        // when no troughs were reported.
                        _StartInMaterialCheckFlag = true;
                        break;
                }
            }
        }
        #endregion


        #region "Tool Function"

        private void SetParameter(Int32 ID, ParamStru data)
        {
            // ID % 2 picks the side slot in each PPCData array, so a PPC with an even index and
            // one with an odd index fill different slots.
            GlobalVar.ProductInfo.PPCData.m_State_Height[ID % 2] = data.fUnitHPitch;
            GlobalVar.ProductInfo.PPCData.m_State_ViewCount[ID % 2] = data.nVView;
            GlobalVar.ProductInfo.PPCData.m_State_ViewLineNum[ID % 2] = data.nHNum;
            GlobalVar.ProductInfo.PPCData.m_State_ViewWidth[ID % 2] = data.CCDActivePixel;
            GlobalVar.ProductInfo.PPCData.m_State_OverPixel[ID % 2] = data.nOverPixels;
            GlobalVar.ProductInfo.PPCData.m_State_CheckWidth[ID % 2] = data.fCheckWidth;
            GlobalVar.ProductInfo.PPCData.m_State_ZHeight[ID % 2] = data.fSubstrateHeight;

            // Even indices take fTable2StartPoint and fCCD2StartPoint; odd ones take
            // fTableStartPoint and fCCDStartPoint.
            if (ID % 2 == 0)
            {
                GlobalVar.ProductInfo.PPCData.m_State_XStartPoint[ID % 2] = data.fTable2StartPoint;
                GlobalVar.ProductInfo.PPCData.m_State_YStartPoint[ID % 2] = data.fCCD2StartPoint;
            }
            else
            {
                GlobalVar.ProductInfo.PPCData.m_State_XStartPoint[ID % 2] = data.fTableStartPoint;
                GlobalVar.ProductInfo.PPCData.m_State_YStartPoint[ID % 2] = data.fCCDStartPoint;
            }

            GlobalVar.ProductInfo.PPCData.m_Pixelmm[ID % 2] = data.fPixelmm;

            // The multi-scan ini for this side is reloaded before the port values below are read
            // from PPCData.
            SetMultiScanTable(ID);

            if (ID % 2 == 0)
            {
                GlobalVar.FlowController.Data.Port1_Table_Start = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_Start(ID % 2);
                GlobalVar.FlowController.Data.Port1_Table_End = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_End(ID % 2);
                GlobalVar.FlowController.Data.Port1_ScanNumber = GlobalVar.ProductInfo.PPCData.Get_AutoRun_ScanNumber(ID % 2);
                GlobalVar.FlowController.Data.Port1_CCD_Shift = GlobalVar.ProductInfo.PPCData.Get_AutoRun_CCD_Shift(ID % 2);
                GlobalVar.FlowController.Data.Port1_Z = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Z_Height(ID % 2);
                // The port remembers which PPC sent these parameters; GetMotionPPCNum returns this
                // value.
                GlobalVar.FlowController.Data.Port1_iPPC = ID;
                GlobalVar.FlowController.Data.Port1_iStation = 0;
            }
            else
            {
                GlobalVar.FlowController.Data.Port2_Table_Start = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_Start(ID % 2);
                GlobalVar.FlowController.Data.Port2_Table_End = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_End(ID % 2);
                GlobalVar.FlowController.Data.Port2_ScanNumber = GlobalVar.ProductInfo.PPCData.Get_AutoRun_ScanNumber(ID % 2);
                GlobalVar.FlowController.Data.Port2_CCD_Shift = GlobalVar.ProductInfo.PPCData.Get_AutoRun_CCD_Shift(ID % 2);
                GlobalVar.FlowController.Data.Port2_Z = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Z_Height(ID % 2);
                GlobalVar.FlowController.Data.Port2_iPPC = ID;
                GlobalVar.FlowController.Data.Port2_iStation = 0;
            }
        }


        private void SetMultiScanTable(Int32 nID)
        {
            string tempFilePath;
            IniFile multiScan;

            // Even indices read CMultiScan.ini into the C fields and odd indices read
            // SMultiScan.ini into the S fields. A new IniFile is opened on every call, and missing
            // keys give the defaults, for example 2 pieces per scan.
            if (nID % 2 == 0)
            {
                tempFilePath = "D:\\AOI\\CMultiScan.ini";
                multiScan = new IniFile(tempFilePath);

                GlobalVar.ProductInfo.PPCData.bMSScanCEnable = multiScan.ReadBool("ScanInfo", "Enable", false);
                GlobalVar.ProductInfo.PPCData.fMSScanCHeight = multiScan.ReadFloat("ScanInfo", "ScanHeight", 100f);
                GlobalVar.ProductInfo.PPCData.nMSScanCTripRegions = multiScan.ReadInt("ScanInfo", "scanTripRegions", 1);
                GlobalVar.ProductInfo.PPCData.fMSScanCTripGap = multiScan.ReadFloat("ScanInfo", "scanTripGap", 0);
                GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber = multiScan.ReadInt("ScanInfo", "PcsNumber", 2);
            }
            else
            {
                tempFilePath = "D:\\AOI\\SMultiScan.ini";
                multiScan = new IniFile(tempFilePath);

                GlobalVar.ProductInfo.PPCData.bMSScanSEnable = multiScan.ReadBool("ScanInfo", "Enable", false);
                GlobalVar.ProductInfo.PPCData.fMSScanSHeight = multiScan.ReadFloat("ScanInfo", "ScanHeight", 100f);
                GlobalVar.ProductInfo.PPCData.nMSScanSTripRegions = multiScan.ReadInt("ScanInfo", "scanTripRegions", 1);
                GlobalVar.ProductInfo.PPCData.fMSScanSTripGap = multiScan.ReadFloat("ScanInfo", "scanTripGap", 0);
                GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber = multiScan.ReadInt("ScanInfo", "PcsNumber", 2);
            }
        }


        /// <summary>
        /// 計算第一顆及Strip真正的索引值
        /// </summary>
        /// <param name="ID">指定PPC ID，By PortID，其值域為(PPC ID - 1) 如：PPC_1, |ID = 0|，之後依此類推</param>
        /// <param name="PPCtimes">收到的存圖數量</param>
        /// <returns>第一顆及Strip真正的索引值，其值域為(真正的索引值 - 1)</returns>
        private Int32 CalculateTotalPieceIndex(Int32 ID, Int32 PPCtimes)
        {
            // The piece count per scan always comes from the C-side multi-scan settings, whichever
            // PPC reported.
            Int32 unitNum = GlobalVar.ProductInfo.PPCData.bMSScanCEnable ? GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber : 1;
            // Each pair takes unitNum pieces per round. With unitNum 1 and 4 PPCs, count t maps
            // PPCs 0 and 1 to 2t + 1 and PPCs 2 and 3 to 2t + 2. With unitNum 2, PPCs 0 and 1 fill
            // pieces 1, 2, 5, 6 and PPCs 2 and 3 fill 3, 4, 7, 8; the lowest result is always 1.
            return ((PPCtimes / unitNum) * (PpcMaxNumber / 2) + ((ID + 2) / 2)) * unitNum - unitNum + 1 + (PPCtimes % unitNum);
        }
        #endregion


        #region "Byte And Struct Convert"

        private class ByteConvert
        {
            public static byte[] StructToBytes(object structObj)
            {
                // The struct is marshalled into unmanaged memory and copied out, so the bytes
                // follow the marshalled layout, including any padding, rather than the managed
                // layout.
                Int32 size = Marshal.SizeOf(structObj);
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr(structObj, buffer, false);
                    byte[] bytes = new byte[size];
                    Marshal.Copy(buffer, bytes, 0, size);
                    return bytes;
                }
                finally
                {
                    // The unmanaged buffer is freed in finally, so it is released even when
                    // marshalling throws.
                    Marshal.FreeHGlobal(buffer);
                }
            }


            public static object BytesToStruct(byte[] bytes, Type structType)
            {
                // The source array must hold at least the struct's marshalled size; only that many
                // bytes are read and any extra bytes are ignored.
                Int32 size = Marshal.SizeOf(structType);
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.Copy(bytes, 0, buffer, size);
                    return Marshal.PtrToStructure(buffer, structType);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
        #endregion


        #region "String Class Helper"

        public class MyString
        {
            public static string Trim(string bufstr)
            {
                // A null input makes Trim throw, which is caught, so the result is an empty
                // string.
                string tempstr = "";

                try
                {
                    tempstr = bufstr.Trim();
                }
                catch
                {
                }

                return tempstr;
            }

            public static Int32 Length(string bufstr)
            {
                // Length counts bytes in code page 950, not characters, and the substring helpers
                // below work in those byte units.
                byte[] b1 = Encoding.GetEncoding(950).GetBytes(bufstr);
                Int32 len = b1.Length;
                return len;
            }

            public static string SubString(string bufstr, Int32 stridx, Int32 len)
            {
                byte[] b1 = Encoding.GetEncoding(950).GetBytes(bufstr);
                Int32 tmplen = len;
                Int32 tmpstridx = stridx;
                // stridx is 1-based; values below 1 are treated as 1.
                if (tmpstridx < 1) tmpstridx = 1;

                string tempstr = "";

                // A start past the last byte returns an empty string.
                if (tmpstridx > MyString.Length(bufstr))
                {
                    return tempstr;
                }

                // A length that runs past the end is cut down: for "ABCDE" with start 4 and length
                // 5, tmplen becomes 5 - 4 + 1 = 2, giving "DE".
                if ((tmpstridx + len - 1) > MyString.Length(bufstr))
                {
                    tmplen = MyString.Length(bufstr) - tmpstridx + 1;
                }

                // Decoding starts at byte offset tmpstridx - 1; a cut through a two-byte character
                // decodes only the part inside the range.
                tempstr = System.Text.Encoding.GetEncoding(950).GetString(b1, tmpstridx - 1, tmplen);

                return tempstr;
            }

            public static string Left(string bufstr, Int32 len)
            {
                return MyString.SubString(bufstr, 1, len);
            }

            public static string Right(string bufstr, Int32 len)
            {
                // When the string is shorter than len, the whole string comes back; otherwise
                // "ABCDE" with len 2 becomes SubString(4, 2), which is "DE".
                if (MyString.Length(bufstr) < len)
                {
                    return bufstr;
                }

                return MyString.SubString(bufstr, MyString.Length(bufstr) - len + 1, len);

            }

            public static string CutLeft(string bufstr, Int32 len)
            {
                string tempstr = "";

                // CutLeft drops the first len bytes: "ABCDE" with len 2 becomes SubString(3, 3),
                // which is "CDE". A string shorter than len returns "".
                if (MyString.Length(bufstr) < len)
                {
                    return tempstr;
                }
                return MyString.SubString(bufstr, len + 1, MyString.Length(bufstr) - len);
            }

            public static string CutRight(string bufstr, Int32 len)
            {
                string tempstr = "";

                if (MyString.Length(bufstr) < len)
                {
                    return tempstr;
                }

                // CutRight drops the last len bytes: "ABCDE" with len 2 becomes SubString(1, 3),
                // which is "ABC".
                return MyString.SubString(bufstr, 1, MyString.Length(bufstr) - len);
            }

            public static string UpperCase(string bufstr)
            {
                return bufstr.ToUpper();
            }

            public static string LowerCase(string bufstr)
            {
                return bufstr.ToLower();
            }

            public static string StrSeg(string bufstr, char bufkey, Int32 idx, bool bSegAll = false)
            {
                Int32 i = 0;
                string tempstr = "";
                string[] s1;

                // idx is 1-based; asking for more segments than Split produces returns "".
                if (idx > StrSegCount(bufstr, bufkey))
                {
                    return "";
                }

                // 最後兩個以下的片段，則分、合解析
                // 最後兩個之前的片段，則以分解析進行 
                if ((StrSegCount(bufstr, bufkey) > 2) && (bSegAll == false))
                {
                    // With more than two segments, index 1 returns everything before the last
                    // separator and any other index returns the last segment. For "a.b.c" split on
                    // '.', index 1 gives "a.b", and 2 or 3 give "c".
                    s1 = bufstr.Split(bufkey);
                    //只拿第一
                    if (idx == 1)
                    {
                        // The loop stops one short so the last segment is left out; only the
                        // joined part before the final separator is kept.
                        for (i = 0; i < s1.Length - 1; i++) //s1.Length -1 才是正確的片段個數
                        {
                            if (i >= s1.Length - 2)
                            {
                                tempstr = tempstr + s1[i];
                            }
                            else
                            {
                                tempstr = tempstr + s1[i] + bufkey;
                            }
                        }
                    }
                    else
                    {
                        tempstr = s1[s1.Length - 1];
                    }
                }
                else
                {
                    // With bSegAll set, or two or fewer segments, idx picks a plain Split element,
                    // so "a.b" with idx 2 gives "b".
                    s1 = bufstr.Split(bufkey);
                    tempstr = s1[idx - 1];
                }
                return tempstr;
            }

            public static Int32 StrSegCount(string bufstr, char bufkey)
            {
                Int32 cnt = 0;
                // Split keeps empty parts, so "a..b" counts 3 and an empty string counts 1.
                string[] s1 = bufstr.Split(bufkey);
                cnt = s1.Length;
                return cnt;
            }

            public static string RepeatStr(string bufstr, Int32 num)
            {
                string tempstr = "";

                // A num of zero or less returns an empty string.
                for (Int32 i = 1; i <= num; i++)
                {
                    tempstr = tempstr + bufstr;
                }

                return tempstr;
            }

            public static string FromDefultCodeByteArray(byte[] _bytes)
            {
                // Encoding.Default depends on the platform and system settings, so the same bytes
                // may decode differently on another machine.
                return Encoding.Default.GetString(_bytes);
            }

            public static string FromASCIIByteArray(byte[] _bytes)
            {
                return new ASCIIEncoding().GetString(_bytes);
            }

            public static string FromUnicodeByteArray(byte[] _bytes)
            {
                return new UnicodeEncoding().GetString(_bytes);
            }

            public static byte[] ToASCIIByteArray(string str)
            {
                // All outgoing command text goes through here; non-ASCII characters become '?'.
                return new ASCIIEncoding().GetBytes(str);
            }

            public static byte[] ToUnicodedByteArray(string str)
            {
                return new UnicodeEncoding().GetBytes(str);
            }

            public static bool IsLike(string _ptn, string _match)
            {
                // IsMatch finds the pattern anywhere in _match unless _ptn anchors it, and an
                // invalid pattern makes the Regex constructor throw.
                System.Text.RegularExpressions.Regex re =
                new System.Text.RegularExpressions.Regex(_ptn);
                return (re.IsMatch(_match));
            }
        }
        #endregion


        #region "Struct"
        /// <summary>
        /// Marshalled as two Int32 values; SetCheckVs fills only the total.
        /// </summary>
        [Serializable]
        private struct CheckVsDataStru
        {
            public Int32 nTotalNum;
            public Int32 nVsErrorNum;
        }

        [Serializable]
        public struct SendData
        {
            /// <summary>
            /// A double followed by a byte; the handler reads only cDoJob from SOCKET_AOI_COMMAND
            /// payloads.
            /// </summary>
            public double dData;
            public byte cDoJob;
        }

        [Serializable]
        public struct Send2Int
        {
            public Int32 nData1;
            public Int32 nData2;
            public byte cDoJob;
        }

        [Serializable]
        public struct Send3Int
        {
            public Int32 nData1;
            public Int32 nData2;
            public Int32 nData3;
            public byte cDoJob;
        }

        [Serializable]
        public struct SendString
        {
            /// <summary>
            /// SizeConst fixes the array at 40 bytes when marshalled, so sData must be a 40-byte
            /// array, as every caller here creates, before StructToBytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] sData;
            public byte cDoJob;

        }

        [Serializable]
        public struct ParamStru
        {
            /// <summary>
            /// Field order and types set the marshalled layout that SOCKET_SEND_PARAM payloads are
            /// read with; reordering fields changes which payload bytes each field gets.
            /// </summary>
            public Int32 nVView;                         //--- Line View Num
            public Int32 nGroupNum;
            public Int32 nHNum;                          //--- View Num Per Line
            public Int32 nVNum;
            public float fUnitHPitch;                    //--- Horizontal Pitch
            public float fUnitVPitch;
            public float fGroupPitch;
            public float fCheckWidth;
            public float fPixelmm;
            public float fTableStartPoint;                  //--- Start Point
            public float fCCDStartPoint;                    //--- Start Point
            public float fTable2StartPoint;                 //--- Start Point
            public float fCCD2StartPoint;                   //--- Start Point
            public float fSubstrateHeight;
            public Int32 CCDActivePixel;                //--- CCD Pixel Count
            public Int32 nOverPixels;
            public Int32 nSingleRun;
            public Boolean bAreaScan;
        }

        [Serializable]
        public struct ParamStruVSMotion
        {
            public Int32 nOption;
            public Int32 nNum;
            public Int32 nAxis;
            public float fDist;
            public Int32 bAbs;
        }

        [Serializable]
        public struct InspLotData
        {
            /// <summary>
            /// Both fields marshal as fixed arrays of 128 elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.Struct)]
            public char[] LotData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.Struct)]
            public char[] SeqData;
        }

        [Serializable]
        public struct CheckDefectNumStru
        {
            /// <summary>
            /// Only this single Int32 is read from a SOCKET_CHECK_DEFECT_NUM payload.
            /// </summary>
            public Int32 defectcount;
        }

        [Serializable]
        public struct InMaterialDataSocket
        {
            /// <summary>
            /// The two counts come first, then the fixed arrays of 20 trough flags and 80
            /// sub-region flags. The counts decide how much of each array the handler reads.
            /// </summary>
            public Int32 InMaterialTroughNumber;
            public Int32 InMaterialTroughSubNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.Struct)]//Camera_NUM:20
            public Boolean[] MaterialTroughHave;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80, ArraySubType = UnmanagedType.Struct)]//Camera_NUM:20 * VIEW_NUM:4
            public Boolean[] MaterialTroughSubHave;
        }
        #endregion


        #region "Class"

        /// <summary>
        /// Built by the feedback handler: one object per trough, with its sub-region flags in
        /// order.
        /// </summary>
        public class InMaterialData
        {
            public Boolean HaveMaterial;
            public List<Boolean> SubRegionHaveMaterial = new List<Boolean>();
        }
        #endregion


        #region "Enum"
        /// <summary>
        /// Socket 傳送/返回 Command 陣列定義
        /// </summary>
        const char SOCKET_IN_MATERIAL_FEEDBACK = '4';                     /*!< PC Send To PPC, String 0~39        */
        /// <summary>
        /// The receive handler compares these codes with the packet type, and the Set methods pass
        /// them as the command. The side comments give the sender and receiver and the payload of
        /// each code.
        /// </summary>
        const char SOCKET_SEND_PARAM = 'C';                               /*!< PPC Send To PC, int 0 ~39          */
        const char SOCKET_DISCONNECT = '0';                               /*!< PPC Send To PC, None               */
        const char SOCKET_CONNECT = '1';                                  /*!< PPC Send To PC, None               */
        const char SOCKET_SEND_VS_FILE = 'L';                             /*!< PC Send To PPC, None               */
        const char SOCKET_SEND_VS_OK = 'l';                               /*!< PPC Send To PC, None               */
        const char SOCKET_SEND_SMALL_IMAGE_ERROR = 'a';                   /*!< PPC Send To PC, None               */
        const char SOCKET_AUTO_RUN = 'D';                                 /*!< PC Send To PPC, None               */
        const char SOCKET_AUTO_RUN_OK = 'd';                              /*!< PPC Send To PC, None               */
        /// <summary>
        /// Codes above 0x7F still fit, because the type byte is turned into a char with the same
        /// code value.
        /// </summary>
        const char SOCKET_START_LIVE = '\x82';                            /*!< PC Send To PPC, None               */
        const char SOCKET_START_LIVE_OK = '\x83';                         /*!< PPC Send To PC, None               */
        const char SOCKET_LOAD_FILE = 'I';                                /*!< PC Send To PPC, String 0~39        */
        const char SOCKET_LOAD_FILE_OK = 'i';                             /*!< PPC Send To PC, None               */
        const char SOCKET_SAVE_FILE = 'H';                                /*!< PC Send To PPC, String 0~39        */
        const char SOCKET_SAVE_FILE_OK = 'h';                             /*!< PPC Send To PC, None               */
        const char SOCKET_DELETE_FILE = 'J';                              /*!< PC Send To PPC, String 0~39        */
        const char SOCKET_DELETE_FILE_OK = 'j';                           /*!< PPC Send To PC, None               */
        const char SOCKET_AOI_COMMAND = '9';                              /*!< PPC Send To PC, 0~10任意陣列       */
        const char SOCKET_INSPECT_RESULT = 'F';                           /*!< PPC Send To PC, 0~10任意陣列       */
        const char SOCKET_CHECK_DEFECT_NUM = 'X';                         /*!< PPC Send To PC, Int32              */
        const char SOCKET_RUN_ONCE = 'E';                                 /*!< PPC Send To PC, String             */
        const char SOCKET_2DCODE_NUM = '\x96';                            /*!< PC Send To PPC, String 0~39        */
        const char SOCKET_2DCODE_NUM_OK = '\x97';                         /*!< PPC Send To PC, None               */
        const char SOCKET_SEND_VS_NAME_FILE = 'K';				            /*!< PC Send To PPC, None               */
        const char SOCKET_CHECK_VS = 'Y';                                 /*!< DLL Send To PPC, Int32 4 Byte      */
        const char SOCKET_RESET_COUNT = 'N';                              /*!< PC Send To PPC, None               */



        /// <summary>
        /// 進出料模式
        /// </summary>
        public enum InMaterialDataMode
        {
            /// <summary>
            /// SetStartInMaterialCheck sends the member name as text, so these names form part of
            /// the message sent over the local channel.
            /// </summary>
            None,           /*!< 無進出料          */
            TestAllNone,    /*!< 所有位置或料匣無料 */
            TestAllHave,    /*!< 所有位置或料匣有料 */
            LowPosition,    /*!< 下方位置或料匣全有料 */
            UpPosition,     /*!< 上方位置或料匣全有料 */
        }
        #endregion

        #region "DelegateRunOnce"

        /// <summary>
        /// Side is the reporting PPC index modulo 2, so the handler receives 0 for even indices and
        /// 1 for odd ones.
        /// </summary>
        public delegate void DelegateRunOnce(Int32 Side);

        #endregion
    }

}

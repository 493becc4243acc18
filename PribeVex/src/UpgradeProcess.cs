/*
 * Downloads an update package over a DravezaSocket on a BackgroundWorker thread and unpacks it
 * into the per-user application data folder. The worker connects and sends an AU request built by
 * the shared DravezaSpec singleton. After checking the reply, it loops sending DT requests and
 * appends each returned block to one in-memory buffer. The block that carries a file hash ends the
 * loop: one more DT exchange must answer "DT00", the buffer's MD5 must equal that hash, and
 * Util.UpdateFileGernerater_GZ then writes and extracts the data. Every send is preceded by a Make
 * call that fills reqSpec, and every receive parses resSpec back into DravezaSpec, so the parsed
 * fields and blockIndex are shared state between steps.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using System;

namespace PribeVex
{
    /// <summary>
    /// Each instance owns its socket and buffers; RunWorkerAsync runs upgradeWorker_DoWork on a
    /// thread-pool thread, and eResCode holds the status it ends with.
    /// </summary>
    class UpgradeProcess : BackgroundWorker
    {
        /// <summary>
        /// Shared singleton: Make calls build requests from it, and Parsing calls store the reply
        /// fields (type, size, result code, block data, hash) that this class reads back.
        /// </summary>
        private DravezaSpec dravezaSpec;
        /// <summary>
        /// Last status written by DoWork and returned by GetResultCode; every failing step sets it
        /// except the checks on the server's result codes.
        /// </summary>
        private Define.E_RESULT_CODE eResCode;

        /// <summary>
        /// Created here but connected only inside DoWork; each exit after a successful connect
        /// closes it.
        /// </summary>
        private DravezaSocket socket;
        /// <summary>
        /// Outgoing packet buffer of 1024 bytes, refilled by each Make call; only the first
        /// reqSpecLen bytes are sent.
        /// </summary>
        private byte[] reqSpec;
        private int reqSpecLen;
        /// <summary>
        /// Incoming packet buffer of 10240 bytes; ReceiveData_DT appends follow-up reads into it,
        /// so a DT packet plus its 2-byte trailer must fit in this size.
        /// </summary>
        private byte[] resSpec;
        private int resSpecLen;

        /// <summary>
        /// File type and serial joined; used as the base name for the .gz file and for the
        /// extraction folder under the app data path.
        /// </summary>
        private string updateFileName;
        /// <summary>
        /// Hash string from the final DT packet, compared with the MD5 of the merged data.
        /// </summary>
        private string hashData;

        private int blockTotalCount;        // 총 블럭 개수
        /// <summary>
        /// Holds the number of bytes merged into fileData so far, which is also the offset where
        /// the next block is copied.
        /// </summary>
        private int blockTotalSize;         // 총 블럭 사이즈
        /// <summary>
        /// Counts consecutive CRC failures on receive; any successful receive resets it.
        /// </summary>
        private int blockRetryCount;        // Send 실패 횟수

        /// <summary>
        /// Merge buffer sized at 8192 bytes per announced block; only the first blockTotalSize
        /// bytes are hashed and written out.
        /// </summary>
        private byte[] fileData;

        public UpgradeProcess()
        {
            this.eResCode = Define.E_RESULT_CODE.E_RC_SUCCESS;
            this.dravezaSpec = DravezaSpec.Instance;

            this.socket = new DravezaSocket();
            this.reqSpec = new byte[1024];
            this.reqSpecLen = 0;

            this.resSpec = new byte[10240];
            this.resSpecLen = 0;
            this.blockRetryCount = 0;
            this.blockTotalCount = 0;
            this.blockTotalSize = 0;

            // DoWork is the only handler this class attaches; the owner starts the work with
            // RunWorkerAsync.
            this.DoWork += new System.ComponentModel.DoWorkEventHandler(upgradeWorker_DoWork);
        }

        private Define.E_RESULT_CODE SendData()
        {
            // A nonzero return from DravezaSocket.SendData counts as failure; closing the socket
            // is left to the caller.
            if (this.socket.SendData(this.reqSpec, reqSpecLen) != 0)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_SENDDATA");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_SENDDATA;
            }

            return Define.E_RESULT_CODE.E_RC_SUCCESS;
        }

        private Define.E_RESULT_CODE ReceiveData_AU()
        {
            // A return of 0 is reported as a timeout and a negative one as a read error; a
            // positive value is taken as the number of bytes received.
            resSpecLen = this.socket.ReadData(ref this.resSpec);
            if (resSpecLen.Equals(0))
            {
                Util.AgentLogPrint("Err : E_RC_AU_ERROR_SOC_TIMEOUT");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_TIMEOUT;
            }
            else if (resSpecLen < 0)
            {
                Util.AgentLogPrint("Err : E_RC_AU_ERROR_SOC_READDATA");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_READDATA;
            }

            Util.AgentLogPrint(String.Format("READDATA : [{0}]", Util.BytesToString(resSpec, 0, resSpec.Length)));

            // The reply is parsed before it is validated, so the DravezaSpec fields hold this
            // reply's values even when the checks below reject it.
            this.dravezaSpec.ParsingCertificationCheck(this.resSpec);

            if (!dravezaSpec.AU_PACKET_TYPE.Equals("AU"))
            {
                Util.AgentLogPrint("Err : E_RC_AU_ERROR_SOC_UNHANDLE_PACKET");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_UNHANDLE_PACKET;
            }

            // Non-digits are stripped before parsing: a size field " 0120" gives 120, and the read
            // must then be exactly 122 bytes, the declared body plus the 2 CRC bytes that CrcCheck
            // takes from the end. A field with no digits makes Int32.Parse throw, and the
            // exception leaves DoWork.
            int packetSize = Int32.Parse(System.Text.RegularExpressions.Regex.Replace(dravezaSpec.AU_PACKET_SIZE, @"\D", ""));
            if (!resSpecLen.Equals(packetSize + 2))
            {
                Util.AgentLogPrint("Err : E_RC_AU_ERROR_SOC_WRONG_PACKET_SIZE");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
            }

            if (Util.CrcCheck(resSpec, resSpecLen) == false)
            {
                Util.AgentLogPrint("Err : E_AU_DL_ERROR_SOC_CRC");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_CRC;
            }

            return Define.E_RESULT_CODE.E_RC_SUCCESS;
        }

        private Define.E_RESULT_CODE ReceiveData_DT()
        {
            resSpecLen = this.socket.ReadData(ref this.resSpec);
            if (resSpecLen.Equals(0))
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_TIMEOUT");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_TIMEOUT;
            }
            else if (resSpecLen < 0)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_READDATA");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_READDATA;
            }

            // First parse of a possibly partial packet; it only supplies the type and declared
            // size, and the packet is parsed again once more bytes arrive.
            this.dravezaSpec.ParsingDataDownload(this.resSpec);

            if (!dravezaSpec.DT_PACKET_TYPE.Equals("DT"))
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_UNHANDLE_PACKET");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_UNHANDLE_PACKET;
            }

            int packetSize = Int32.Parse(System.Text.RegularExpressions.Regex.Replace(dravezaSpec.DT_PACKET_SIZE, @"\D", ""));
            // Rejects sizes whose packet plus trailer would not fit in resSpec (at most 10238 body
            // bytes), which also bounds the follow-up reads below.
            if (packetSize < 0 || packetSize > this.resSpec.Length - 2)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
            }

            if (!resSpecLen.Equals(packetSize + 2))
            {
                // Read 데이터가 모자랄 경우 추가로 읽는다.
                if (resSpecLen < packetSize + 2)
                {
                    byte[] resSpecLocal = new byte[10240];
                    int resSpecLocalLen = 0;

                    // Reads more chunks into a scratch buffer and appends them until the declared
                    // length is reached. Example: declared size 8200 and a first read of 4000; one
                    // more read of 4202 brings resSpecLen to 8202 and ends the loop. A failed
                    // read, or a chunk that would overflow resSpec, stops early, and the length
                    // check below then fails.
                    do
                    {
                        resSpecLocalLen = this.socket.ReadData(ref resSpecLocal);
                        if (resSpecLocalLen <= 0 || resSpecLocalLen > resSpec.Length - resSpecLen)
                        {
                            break;
                        }
                        Buffer.BlockCopy(resSpecLocal, 0, resSpec, resSpecLen, resSpecLocalLen);
                        resSpecLen += resSpecLocalLen;
                        Util.MemSet(resSpecLocal, 0, 10240);
                    } while (resSpecLen < packetSize + 2);

                    if (resSpecLen.Equals(packetSize + 2))
                    {
                        // Parses again now that the whole packet is present, so the block data and
                        // hash come from the complete packet.
                        this.dravezaSpec.ParsingDataDownload(this.resSpec);
                    }
                    else
                    {
                        Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE");
                        return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
                    }
                }
                else
                {
                    // Receiving more bytes than declared in one read is also a size error; nothing
                    // is trimmed.
                    Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE");
                    return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
                }
            }

            if (Util.CrcCheck(resSpec, resSpecLen) == false)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_CRC");
                return Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_CRC;
            }

            return Define.E_RESULT_CODE.E_RC_SUCCESS;
        }

        /// <summary>
        /// Runs the whole download on the worker thread; results go only into eResCode and the
        /// fields read by the getters, not into DoWorkEventArgs.
        /// </summary>
        private void upgradeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Util.AgentLogPrint("Run : upgradeWorker_DoWork");

            // A failed connect returns before anything is sent, and there is no socket to close.
            if (this.socket.ConnectSocket() != 0)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_CONNECT");
                this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_CONNECT;
                return;
            }

            this.reqSpecLen = this.dravezaSpec.MakeCertificationCheck(ref this.reqSpec);

            // Logs the whole 1024-byte buffer; BytesToString trims the trailing NUL padding.
            Util.AgentLogPrint(String.Format("SEDNDATA : [{0}]", Util.BytesToString(reqSpec, 0, reqSpec.Length)));

            this.eResCode = SendData();
            if (this.eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
            {
                this.socket.CloseSocket();
                return;
            }

            this.eResCode = ReceiveData_AU();
            if (this.eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
            {
                this.socket.CloseSocket();
                return;
            }

            // Progress is raised after a valid AU reply but before its result code is checked;
            // BackgroundWorker only allows this call when WorkerReportsProgress is true.
            ReportProgress(Define.STATE_AU);

            // A refused AU ends the run with eResCode still E_RC_SUCCESS; the refusal shows only
            // in dravezaSpec.AU_RESCODE.
            if (dravezaSpec.AU_RESCODE != "0000")
            {
                Util.AgentLogPrint(String.Format("Err : ReportProgress - Result : {0}", dravezaSpec.AU_RESCODE));
                this.socket.CloseSocket();
                return;
            }

            // An empty AU_BLOCK_COUNT leaves blockTotalCount at its earlier value, which is 0 for
            // a new instance and is rejected just below; Convert.ToInt32 throws on non-numeric
            // text.
            if (this.dravezaSpec.AU_BLOCK_COUNT.Length > 0)
            {
                this.blockTotalCount = Convert.ToInt32(this.dravezaSpec.AU_BLOCK_COUNT);
            }

            if (this.blockTotalCount <= 0)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_READDATA_NULL");
                this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_READDATA_NULL;
                this.socket.CloseSocket();
                return;
            }

            // Keeps 8192 * blockTotalCount within Int32. The limit is 262143 blocks, which needs
            // 2147475456 bytes; one more block would overflow the allocation size.
            if (this.blockTotalCount > Int32.MaxValue / 8192)
            {
                Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE");
                this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
                this.socket.CloseSocket();
                return;
            }

            // If the selected type is not the tool type but the server offers a tool-type file, a
            // modal warning shows the current and new serials. InfoData's selection is then
            // switched to the type the server returned.
            if (!InfoData.Instance.LastSelectedFileType.Equals(Define.TOOL_TYPE) && ToolUpdateCheck())
            {
                MessageBox.Show(null, String.Format("현 TMS 버전보다 상위 버전의 TMS를 식별하였습니다.{0}TMS 패치를 수행한 후 패치 요청을 처리합니다.{0}현재 TMS 버전 : {1}{0}신규 TMS 버전 : {2}", Environment.NewLine, InfoData.Instance.PatchTargetInfos[Define.TOOL_TYPE].GetElement("FILE_SERIAL"), dravezaSpec.AU_FILE_SERIAL), "주의", MessageBoxButtons.OK);
                InfoData.Instance.SetArgs(true);
                InfoData.Instance.LastSelectedFileType = dravezaSpec.AU_FILE_TYPE;
            }

            // Allocated once per run; a block larger than the space left is rejected below, so
            // merging stays inside this buffer.
            this.fileData = new byte[8192 * this.blockTotalCount];

            updateFileName = dravezaSpec.AU_FILE_TYPE + dravezaSpec.AU_FILE_SERIAL;

            // One DT request and response per pass. A good non-final block advances blockIndex,
            // and a CRC error resends the same request. The final block, any other error, or a
            // non-"0000" result code leaves the loop.
            while (true)
            {
                // Both buffers are zeroed so no bytes from the previous packet remain past the new
                // request or reply.
                Util.MemSet(this.reqSpec, 0, this.reqSpec.Length);
                Util.MemSet(this.resSpec, 0, this.resSpec.Length);

                this.reqSpecLen = this.dravezaSpec.MakeDataDownload(ref this.reqSpec);

                this.eResCode = SendData();
                if (this.eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
                {
                    break;
                }

                this.eResCode = ReceiveData_DT();
                if (this.eResCode.Equals(Define.E_RESULT_CODE.E_RC_SUCCESS))
                {
                    // Any good receive restores the retry budget, so the CRC limit applies per
                    // block.
                    blockRetryCount = 0;

                    // A server error code for a block breaks without changing eResCode, which
                    // still holds E_RC_SUCCESS from ReceiveData_DT.
                    if (!dravezaSpec.DT_RESCODE.Equals("0000"))
                    {
                        break;
                    }

                    // Block checks: data is present, the size is not negative, it is no larger
                    // than the parsed data array, and it fits in the space left in fileData.
                    if (dravezaSpec.DT_BLOCK_DATA == null
                        || dravezaSpec.DT_BLOCK_SIZE < 0
                        || dravezaSpec.DT_BLOCK_SIZE > dravezaSpec.DT_BLOCK_DATA.Length
                        || dravezaSpec.DT_BLOCK_SIZE > fileData.Length - blockTotalSize)
                    {
                        Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE");
                        this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE;
                        break;
                    }

                    // Memory에 블럭 단위 데이터 Merging
                    Buffer.BlockCopy(dravezaSpec.DT_BLOCK_DATA, 0, fileData, blockTotalSize, dravezaSpec.DT_BLOCK_SIZE);

                    blockTotalSize += dravezaSpec.DT_BLOCK_SIZE;

                    // 마지막 패킷의 경우 파일 해쉬 체크
                    if (this.dravezaSpec.DT_FILE_HASH.Length > 0)
                    {
                        Util.AgentLogPrint("dravezaSpec.DT_FILE_HASH Check...\n");
                        this.hashData = dravezaSpec.DT_FILE_HASH;

                        // 파일 체크 Timeout 방지용 
                        Util.MemSet(this.reqSpec, 0, this.reqSpec.Length);
                        Util.MemSet(this.resSpec, 0, this.resSpec.Length);
                        // The confirmation request is built with blockIndex set to 0, and its
                        // reply must carry DT_RESCODE "DT00" rather than "0000".
                        dravezaSpec.blockIndex = 0;

                        // 데이터 다운로드에서 OK를 Response 받았으므로 파일 체크 한번 다시 수행 한다.
                        this.reqSpecLen = this.dravezaSpec.MakeDataDownload(ref this.reqSpec);

                        this.eResCode = SendData();
                        if (this.eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
                        {
                            Util.AgentLogPrint("Err : SendData Fail");
                            break;
                        }

                        this.eResCode = ReceiveData_DT();
                        if (this.eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
                        {
                            Util.AgentLogPrint("Err : RecivceData Fail");
                            break;
                        }

                        if (!dravezaSpec.DT_RESCODE.Equals("DT00"))
                        {
                            Util.AgentLogPrint("Err : PasingDataDownload Fail");
                            this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_READDATA;
                            break;
                        }

                        // MD5 체크는 여기서 수행!
                        string md5Value = DLLFuntion.TMS_MD5("MD5KEY_XXX", 10, fileData, blockTotalSize);
                        // The hash from the last block must match the DLL's MD5 of exactly
                        // blockTotalSize merged bytes; the string comparison is ordinal and
                        // case-sensitive.
                        if (this.hashData != md5Value)
                        {
                            Util.AgentLogPrint("Err : E_RC_DL_ERROR_SOC_FILEHASH");

                            this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_FILEHASH;
                            break;
                        }
                        else
                        {
                            Util.AgentLogPrint("Success!");
                            // The byte array is formatted by its type name here, not by its
                            // contents.
                            Util.AgentLogPrint(String.Format("Call dateFileGernerater({0},{1},{2})", fileData, blockTotalSize, updateFileName));
                            // Writes the merged bytes as <appdata>/<updateFileName>.gz and
                            // extracts them into a folder of the same name; 0 means success, and
                            // either outcome ends the loop.
                            int result = Util.UpdateFileGernerater_GZ(ref fileData, blockTotalSize, updateFileName);
                            if (result.Equals(0))
                            {
                                Util.AgentLogPrint("Called dateFileGernerater");
                                this.eResCode = Define.E_RESULT_CODE.E_RC_SUCCESS;
                                break;
                            }
                            else
                            {
                                Util.AgentLogPrint("Err : UpdateFileGernerater");
                                this.eResCode = Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_FILE_GERNERATE;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Only a good, non-final block moves to the next index; ProgressChanged
                        // then fires with the DT stage.
                        dravezaSpec.blockIndex++;
                        ReportProgress(Define.STATE_DT);
                    }
                }
                else
                {
                    // Only CRC errors are retried, by resending the same request after 100 ms. The
                    // limit is checked before the increment, so at counts 0, 1 and 2 the request
                    // is retried, and the fourth failure in a row (count 3) stops the loop.
                    if (this.eResCode.Equals(Define.E_RESULT_CODE.E_RC_DL_ERROR_SOC_CRC))
                    {
                        Util.AgentLogPrint(String.Format("Err : E_RC_DL_ERROR_SOC_CRC / BC : {0}, RC : {1}", dravezaSpec.blockIndex, blockRetryCount + 1));
                        if (blockRetryCount >= 3)
                        {
                            break;
                        }
                        else
                        {
                            blockRetryCount++;
                            Util.Delay(100);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Delay pumps Application.DoEvents for 10 ms between requests.
                Util.Delay(10);
            }
            // Every break above reaches this close, so the socket is released whatever way the
            // loop ends.
            this.socket.CloseSocket();
            Util.AgentLogPrint("End : upgradeWorker_DoWork");
        }

        /// <summary>
        /// Reflects the last status DoWork set; read it once the worker has completed.
        /// </summary>
        public Define.E_RESULT_CODE GetResultCode()
        {
            return this.eResCode;
        }

        /// <summary>
        /// Block count from the AU reply; 0 until one has been parsed.
        /// </summary>
        public int GetBlockTotalCount()
        {
            return this.blockTotalCount;
        }

        /// <summary>
        /// Meaningful only after the AU reply has been parsed into DravezaSpec.
        /// </summary>
        public bool ToolUpdateCheck()
        {
            if (dravezaSpec.AU_FILE_TYPE == Define.TOOL_TYPE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns only the base name (file type plus serial), and null until DoWork reaches that
        /// step; the files themselves are under Util.GetAppDataPath().
        /// </summary>
        public String GetUpdateFilePath()
        {
            return updateFileName;
        }
    }
}

/*
 * Runs a version-check request on a BackgroundWorker thread and then sorts the server's answer
 * into one of the Define.VERSION_CHECK_RESULT_* values. The constructor attaches
 * versionCheck_DoWork to DoWork. Starting the worker builds a request packet, sends it through
 * DravezaSocket, reads and CRC-checks the reply and passes it to DravezaSpec for parsing. The
 * outcome is held in eResCode and read through GetResultCode once the worker finishes. UpdateCheck
 * then compares the DravezaSpec serial with the values InfoData holds for the selected target.
 */
using System;
using System.ComponentModel;

namespace PribeVex
{
    class VersionCheckProcess : BackgroundWorker
    {
        private DravezaSpec dravezaSpec;
        private DravezaSocket socket;
        /// <summary>
        /// Request and response buffers are fixed at 1024 bytes, and each Len field records how
        /// many of those bytes hold packet data.
        /// </summary>
        private byte[] reqSpec;
        private int reqSpecLen;
        private byte[] resSpec;
        private int resSpecLen;
        /// <summary>
        /// Every return path of versionCheck_DoWork sets this; if a call there throws,
        /// BackgroundWorker hands the exception to its completion event and this field keeps its
        /// earlier value.
        /// </summary>
        private Define.E_RESULT_CODE eResCode;

        public VersionCheckProcess()
        {
            DoWork += new DoWorkEventHandler(versionCheck_DoWork);
            eResCode = Define.E_RESULT_CODE.E_RC_SUCCESS;

            dravezaSpec = DravezaSpec.Instance;
            socket = new DravezaSocket();
            reqSpec = new byte[1024];
            reqSpecLen = 0;
            resSpec = new byte[1024];
            resSpecLen = 0;
        }

        private void versionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            Util.AgentLogPrint("Run : versionCheck_DoWork");
            //1. MakeVersionCheckSpec : Packet Spec 생성
            reqSpecLen = dravezaSpec.MakeVersionCheckSpec(ref reqSpec);

            Util.AgentLogPrint("SEDNDATA : [" + Util.BytesToString(reqSpec, 0, reqSpec.Length) + "]");

            //2. Connect Socket
            if (socket.ConnectSocket() != 0)
            {
                Util.AgentLogPrint("Err : E_RC_ID_ERROR_SOC_CONNECT");
                eResCode = Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_CONNECT;   // Return Error Code Setting
                return;
            }

            //3. Socket Send Packet Spec
            if (socket.SendData(reqSpec, reqSpecLen) != 0)
            {
                Util.AgentLogPrint("Err : E_RC_ID_ERROR_SOC_SENDDATA");
                eResCode = Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_SENDDATA;
                socket.CloseSocket();
                return;
            }

            //4. Packet Spec Response
            resSpecLen = socket.ReadData(ref resSpec);
            // The return value of ReadData is also its status: 0 counts as a timeout and a
            // negative value as a read failure, so only a positive length reaches the CRC check.
            if (resSpecLen == 0)
            {
                Util.AgentLogPrint("Err : E_RC_ID_ERROR_SOC_TIMEOUT");
                eResCode = Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_TIMEOUT;
                socket.CloseSocket();
                return;
            }
            if (resSpecLen < 0)
            {
                Util.AgentLogPrint("Err : E_RC_ID_ERROR_SOC_READDATA");
                eResCode = Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_READDATA;
                socket.CloseSocket();
                return;
            }

            // After a successful connect, every exit closes the socket; here it is closed before
            // the CRC check because no more socket I/O follows.
            socket.CloseSocket();

            // 5. CRC Check
            if (!Util.CrcCheck(resSpec, resSpecLen))
            {
                Util.AgentLogPrint("Err : E_RC_ID_ERROR_SOC_CRC");
                eResCode = Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_CRC;
                return;
            }
            Util.AgentLogPrint("READDATA : [" + Util.BytesToString(resSpec, 0, resSpec.Length) + "]");
            dravezaSpec.ParsingVersionCheckSpec(resSpec);
            eResCode = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("End : versionCheck_DoWork");
        }

        public Define.E_RESULT_CODE GetResultCode()
        {
            return eResCode;
        }

        /// <summary>
        /// Reads VC_FILE_SERIAL and VC_FILE_ESSENTIAL from the same DravezaSpec that
        /// versionCheck_DoWork passes the response to, and checks the branches in order, so an
        /// exact FILE_SERIAL match wins over every other case.
        /// </summary>
        public int UpdateCheck()
        {
            Util.AgentLogPrint("Run : UpdateCheck");
            int result;
            InfoData infoData = InfoData.Instance;

            // This equality is a string comparison, so only identical serial text counts as
            // already current here.
            if (dravezaSpec.VC_FILE_SERIAL == infoData.GetSelectedTargetElement("FILE_SERIAL"))
            {
                result = Define.VERSION_CHECK_RESULT_NO_UPDATE;
            }
            else if (dravezaSpec.VC_FILE_SERIAL == infoData.GetSelectedTargetElement("CHECK_SERIAL") &&
                InfoData.Instance.ReservedVersionCheck == true)
            {
                result = Define.VERSION_CHECK_RESULT_CHECK_UPDATE;
            }
            else if (Convert.ToInt32(dravezaSpec.VC_FILE_SERIAL) > Convert.ToInt32(infoData.GetSelectedTargetElement("FILE_SERIAL")))
            {
                if (dravezaSpec.VC_FILE_ESSENTIAL == "Y")
                {
                    result = Define.VERSION_CHECK_RESULT_ESSENTIAL_UPDATE;
                }
                else
                {
                    result = Define.VERSION_CHECK_RESULT_SELECT_UPDATE;
                }
            }
            else
            {
                result = Define.VERSION_CHECK_RESULT_NO_UPDATE;
            }
            Util.AgentLogPrint("End : UpdateCheck");
            return result;
        }
    }
}

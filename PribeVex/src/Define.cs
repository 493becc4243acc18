/*
 * Holds the constants, delegate signatures and enums that the update tool shares: server
 * endpoints, update and backup directory names, version-check outcomes and signed result codes.
 * Result codes are grouped by range. 0 is success, -1 to -100 cover the version-check exchange,
 * -101 to -200 the download exchange and -201 to -300 the patch step. Each range closes with an
 * unhandled-error member that doubles as its END marker.
 */
using System;

namespace PribeVex
{
    /// <summary>
    /// Callers may leave out the result code, and it then defaults to E_RC_SUCCESS; the int delay
    /// is passed through as given and its unit is decided by the method bound to the delegate.
    /// </summary>
    public delegate void ExitAppDelegate(int _TimeDelay, Define.E_RESULT_CODE eResultCode = Define.E_RESULT_CODE.E_RC_SUCCESS);
    public delegate void MainFormDelegate();
    public static class Define
    {
        // Common
        public const string TOOL_TYPE = "01";
        public const int STATE_AU = 1;
        public const int STATE_DT = 2;

        // Version Check
        public const int VERSION_CHECK_RESULT_NO_UPDATE = 0;
        public const int VERSION_CHECK_RESULT_SELECT_UPDATE = 1;
        public const int VERSION_CHECK_RESULT_ESSENTIAL_UPDATE = 2;
        /// <summary>
        /// UpdateCheck in VersionCheckProcess returns one of these four values; CHECK_UPDATE (3) is
        /// chosen only when the server serial equals CHECK_SERIAL and InfoData.ReservedVersionCheck
        /// is true.
        /// </summary>
        public const int VERSION_CHECK_RESULT_CHECK_UPDATE = 3;

        // Directory
        public const string UPDATE_SYS_DIRECTORY = "SYSTEM_UPDATE";
        public const string UPDATE_DOC_DIRECTORY = "DOCUMENTS_UPDATE";
        public const string UPDATE_HOM_DIRECTORY = "HOME_UPDATE";
        public const string UPDATE_ETC_DIRECTORY = "ETC_UPDATE";

        // Temp Backup Directory - SYSTEM_UPDATE Download후 SystemDirectory에 병합하기 전 Backup
        public const string TEMP_SYSBACKUP_DIRECTORY = "tmpSYSDirectory";
        public const string TEMP_DOCBACKUP_DIRECTORY = "tmpDOCDirectory";
        public const string TEMP_HOMBACKUP_DIRECTORY = "tmpHOMEDirectory";
        public const string TEMP_ETCBACKUP_DIRECTORY = "tmpETCDirectory";

        // Temp Dummy Rename String
        public const string RENAME_TAG = "DUMMY_";

        // Log Purge
        public const Double MAX_USAGE_DATES_LOG_FILE = 30.0F;

        // Network
        public const string TMS_SERVER_IP_TEST = "203.0.113.10";
        /// <summary>
        /// The test and real endpoints share port 10301 and differ only by address.
        /// </summary>
        public const int TMS_SERVER_PORT_TEST = 10301;
        public const string TMS_SERVER_IP_REAL = "203.0.113.20";
        public const int TMS_SERVER_PORT_REAL = 10301;

        /// <summary>
        /// Every failure code is negative and success is 0, so a caller can test for failure with a
        /// sign check.
        /// </summary>
        public enum E_RESULT_CODE
        {
            E_RC_SUCCESS = 0,

            /// <summary>
            /// ERROR_FIRST and SOC_CONNECT share -1, and each following member is one below the one
            /// before, giving -2 to -7 for SENDDATA through FILEHASH; because the value is shared,
            /// Enum.ToString on -1 may return either name.
            /// </summary>
            E_RC_ID_ERROR_FIRST = -1,
            // 버젼체크 - 네트워크 오류 
            E_RC_ID_ERROR_SOC_CONNECT = E_RESULT_CODE.E_RC_ID_ERROR_FIRST,
            E_RC_ID_ERROR_SOC_SENDDATA = E_RC_ID_ERROR_SOC_CONNECT - 1,
            E_RC_ID_ERROR_SOC_READDATA = E_RC_ID_ERROR_SOC_SENDDATA - 1,
            E_RC_ID_ERROR_SOC_CRC = E_RC_ID_ERROR_SOC_READDATA - 1,
            E_RC_ID_ERROR_SOC_TIMEOUT = E_RC_ID_ERROR_SOC_CRC - 1,
            E_RC_ID_ERROR_SOC_READDATA_NULL = E_RC_ID_ERROR_SOC_TIMEOUT - 1,
            E_RC_ID_ERROR_SOC_FILEHASH = E_RC_ID_ERROR_SOC_READDATA_NULL - 1,

            E_RC_ID_UNHANDLED_ERROR_OR_EXCEPTION = -100,
            E_RC_ID_ERROR_END = E_RC_ID_UNHANDLED_ERROR_OR_EXCEPTION,

            /// <summary>
            /// The download codes repeat the version-check socket codes shifted down by 100, so
            /// SOC_CRC is -104 here against -4 above.
            /// </summary>
            E_RC_DL_ERROR_FIRST = -101,
            E_RC_DL_ERROR_SOC_CONNECT = E_RC_DL_ERROR_FIRST,
            E_RC_DL_ERROR_SOC_SENDDATA = E_RC_DL_ERROR_SOC_CONNECT - 1,
            E_RC_DL_ERROR_SOC_READDATA = E_RC_DL_ERROR_SOC_SENDDATA - 1,
            E_RC_DL_ERROR_SOC_CRC = E_RC_DL_ERROR_SOC_READDATA - 1,
            E_RC_DL_ERROR_SOC_TIMEOUT = E_RC_DL_ERROR_SOC_CRC - 1,
            E_RC_DL_ERROR_SOC_READDATA_NULL = E_RC_DL_ERROR_SOC_TIMEOUT - 1,
            E_RC_DL_ERROR_SOC_FILEHASH = E_RC_DL_ERROR_SOC_READDATA_NULL - 1,
            /// <summary>
            /// The step of 4 puts UNHANDLE_PACKET at -111 after FILEHASH at -107, so -108 to -110
            /// match no member; WRONG_PACKET_SIZE and FILE_GERNERATE follow at -112 and -113.
            /// </summary>
            E_RC_DL_ERROR_SOC_UNHANDLE_PACKET = E_RC_DL_ERROR_SOC_FILEHASH - 4,
            E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE = E_RC_DL_ERROR_SOC_UNHANDLE_PACKET - 1,
            E_RC_DL_ERROR_SOC_FILE_GERNERATE = E_RC_DL_ERROR_SOC_WRONG_PACKET_SIZE - 1,

            E_RC_DL_UNHANDLED_ERROR_OR_EXCEPTION = -200,
            E_RC_DL_ERROR_END = E_RC_DL_UNHANDLED_ERROR_OR_EXCEPTION,

            E_RC_P_ERROR_FIRST = -201,
            E_RC_P_ERROR_ORIGINAL_DIR_NOT_FOUND = E_RC_P_ERROR_FIRST,
            E_RC_P_ERROR_MAKE_BACKUP = E_RC_P_ERROR_ORIGINAL_DIR_NOT_FOUND - 1,
            E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL = E_RC_P_ERROR_MAKE_BACKUP - 1,
            /// <summary>
            /// The step of 3 puts PATCH_DIR_OR_FILE_MISSING at -206 after COPY_PATCH_TO_ORIGINAL at
            /// -203, and the chain then runs one by one down to PATH_INFO_UNDEFINED_PARSING_TYPE at
            /// -214.
            /// </summary>
            E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING = E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL - 3,
            E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND = E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING - 1,
            E_RC_P_ERROR_PATH_INFO_XML_CANT_LOAD = E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND - 1,
            E_RC_P_ERROR_REBOOTING_NOW = E_RC_P_ERROR_PATH_INFO_XML_CANT_LOAD - 1,
            E_RC_P_ERROR_PATH_RENAME = E_RC_P_ERROR_REBOOTING_NOW - 1,
            E_RC_P_ERROR_DELETE_DUMMY = E_RC_P_ERROR_PATH_RENAME - 1,
            E_RC_P_ERROR_REVERT_DUMMY = E_RC_P_ERROR_DELETE_DUMMY - 1,
            E_RC_P_ERROR_VARINFO_UPDATE_FAIL = E_RC_P_ERROR_REVERT_DUMMY - 1,
            E_RC_P_ERROR_PATH_INFO_UNDEFINED_PARSING_TYPE = E_RC_P_ERROR_VARINFO_UPDATE_FAIL - 1,
            /// <summary>
            /// From here the patch codes are fixed numbers, not chained; each of -281 to -284 pairs
            /// a backup-directory failure with one of the two earlier patch failures named after
            /// _W_.
            /// </summary>
            E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL = -281,
            E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_COPY_PATCH_TO_ORIGINAL = -282,
            E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING = -283,
            E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_PATCH_DIR_OR_FILE_MISSING = -284,
            E_RC_P_ERROR_USER_CANCEL = -299,
            E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION = -300,
            E_RC_P_ERROR_END = E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION
        }

        /// <summary>
        /// Members take 0 to 4 in declaration order, with UNDEFINED last.
        /// </summary>
        public enum ORDER_DIRECTORY_TYPE
        {
            SYSTEM, DOCUMENTS, HOME, ETC, UNDEFINED
        }

        public static class ORDER_TYPE
        {
            /// <summary>
            /// 전체 백업 대신 패치되는 파일만 백업하는 폴더 (System 폴더)
            /// </summary>
            public const ORDER_DIRECTORY_TYPE MC_ORDER_TYPE_CHECK_FILE = ORDER_DIRECTORY_TYPE.SYSTEM;
        }

        /// <summary>
        /// PTE_NONE sits below zero so that PTE_APP, PTE_MOD and PTE_FW take 0, 1 and 2, and
        /// PTE_MAX equals 3, their count.
        /// </summary>
        public enum ParsingType
        {
            PTE_NONE = -1,
            PTE_APP = 0,
            PTE_MOD,
            PTE_FW,
            PTE_MAX
        }
    }
}

/*
 * Builds and parses the fixed-layout text packets exchanged with TMS for three steps: version
 * check (VC), certification (AU) and block download (DT). Each Make method assembles an STX-framed
 * string, writes its real length into the 4-digit size field, copies it into the caller's buffer
 * and appends two CRC16 bytes, returning the byte count to send. Each Parsing method slices a
 * reply at fixed offsets into the public fields. The shared instance carries state between steps:
 * the download request reuses AU_FILE_TYPE from the parsed certification reply.
 */
using System;
using System.Text;

namespace PribeVex
{
    class DravezaSpec
    {
        // Singleton 패턴 적용
        static DravezaSpec instance = null;
        /// <summary>
        /// Creates the one shared instance on first access, so the parsed fields and block counters
        /// stay available between calls.
        /// </summary>
        public static DravezaSpec Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DravezaSpec();
                }
                return instance;
            }
        }

        // 버전체크 전문(VaccinCheck)
        public String VC_PACKET_TYPE;
        public String VC_PACKET_SIZE;
        public String VC_FILE_TYPE;
        public String VC_FILE_SERIAL;
        public String VC_RESCODE;
        public String VC_FILE_ESSENTIAL;
        public String VC_FILE_VERSION;
        public String VC_TMS_IP;
        public String VC_TMS_PORT;
        public String VC_FILE_SIZE;
        public String VC_UPDATE_MESSAGE1;
        public String VC_UPDATE_MESSAGE2;
        public String VC_UPDATE_MESSAGE3;
        public String VC_UPDATE_MESSAGE4;
        public String VC_UPDATE_MESSAGE5;
        public String VC_FILLER;

        // 인증체크 전문(CertificationCheck)
        // request CertificationCheck : Agent -> TMS
        public String AU_PACKET_TYPE;
        public String AU_PACKET_SIZE;
        public String AU_FILE_TYPE;
        public String AU_FILE_SERIAL;
        public String AU_RESCODE;
        public String AU_BLOCK_COUNT;
        public String AU_FILLER;

        // 파일 다운로드 전문(DataDownload)
        // request DataDownload : Agent -> TMS
        public String DT_PACKET_TYPE;
        public String DT_PACKET_SIZE;
        public String DT_FILE_TYPE;
        public String DT_RESCODE;
        public String DT_FILE_HASH;
        public Int32 DT_BLOCK_INDEX;
        public Int32 DT_BLOCK_SIZE;
        public Byte[] DT_BLOCK_DATA;
        public String DT_FILLER;

        /// <summary>
        /// 1-based number of the block that the next MakeDataDownload requests; this class never
        /// advances it.
        /// </summary>
        public Int32 blockIndex;
        public Int32 blockRetryCount;

        /// <summary>
        /// Both counters start at 1, so the first download request asks for block "000001".
        /// </summary>
        public DravezaSpec()
        {
            DT_BLOCK_INDEX = 0;
            DT_BLOCK_SIZE = 0;
            blockIndex = 1;
            blockRetryCount = 1;
        }

        /// <summary>
        /// With a two-character index, a six-character serial and a four-character version, the
        /// frame is 1+2+4+2+6+4+80+1 = 100 characters, and the size field becomes "0100"; reqSpec
        /// must hold the string length plus two bytes.
        /// </summary>
        public Int32 MakeVersionCheckSpec(ref Byte[] reqSpec)
        {
            InfoData Info = InfoData.Instance;
            String TmpSpec = "\x02";
            TmpSpec += "VC";
            TmpSpec += "0000";
            TmpSpec += Info.GetSelectedTargetElement("FILE_INDEX");
            TmpSpec += Info.GetSelectedTargetElement("FILE_SERIAL");
            TmpSpec += Info.GetSelectedTargetElement("FILE_VERSION");
            TmpSpec += "".PadLeft(80);
            TmpSpec += "\x03";
            // Keeps STX and the two-letter type, inserts the real length padded to 4 digits, and
            // drops the "0000" placeholder; the length counts STX and ETX but not the CRC bytes.
            TmpSpec = TmpSpec.Substring(0, 3) + TmpSpec.Length.ToString().PadLeft(4, '0') + TmpSpec.Substring(7);

            // Copies as many bytes as the string has characters, so every field is expected to be
            // single-byte text.
            Array.Copy(Encoding.Default.GetBytes(TmpSpec), reqSpec, TmpSpec.Length);
            Byte[] crcCode = new Byte[3];
            DLLFuntion.MakeCRC16(reqSpec, 100, crcCode);

            // Two CRC bytes follow ETX directly, and the return value counts them.
            reqSpec[TmpSpec.Length] = crcCode[0];
            reqSpec[TmpSpec.Length + 1] = crcCode[1];

            return TmpSpec.Length + 2;
        }
        /// <summary>
        /// Offset 0 is STX and is skipped; the fields run back to back, so the reply must be at
        /// least 352+80 = 432 bytes long.
        /// </summary>
        public void ParsingVersionCheckSpec(Byte[] resSpec)
        {
            VC_PACKET_TYPE = Util.BytesToString(resSpec, 1, 2);
            VC_PACKET_SIZE = Util.BytesToString(resSpec, 3, 4);
            VC_FILE_TYPE = Util.BytesToString(resSpec, 7, 2);
            VC_FILE_SERIAL = Util.BytesToString(resSpec, 9, 6);
            VC_RESCODE = Util.BytesToString(resSpec, 15, 4);
            VC_FILE_ESSENTIAL = Util.BytesToString(resSpec, 19, 1);
            VC_FILE_VERSION = Util.BytesToString(resSpec, 20, 4);
            VC_TMS_IP = Util.BytesToString(resSpec, 24, 16);
            VC_TMS_PORT = Util.BytesToString(resSpec, 40, 6);
            VC_FILE_SIZE = Util.BytesToString(resSpec, 46, 6);
            VC_UPDATE_MESSAGE1 = Util.BytesToString(resSpec, 52, 60);
            VC_UPDATE_MESSAGE2 = Util.BytesToString(resSpec, 112, 60);
            VC_UPDATE_MESSAGE3 = Util.BytesToString(resSpec, 172, 60);
            VC_UPDATE_MESSAGE4 = Util.BytesToString(resSpec, 232, 60);
            VC_UPDATE_MESSAGE5 = Util.BytesToString(resSpec, 292, 60);
            VC_FILLER = Util.BytesToString(resSpec, 352, 80);
        }
        /// <summary>
        /// Adds CatID padded to 10, the terminal IP padded to 16 and the time cut to 12 characters
        /// (YYYYMMDDhhmm, seconds dropped), then a 32-character MD5 over IP plus time, which is
        /// 16+12 = 28 characters.
        /// </summary>
        public Int32 MakeCertificationCheck(ref Byte[] reqSpec)
        {
            //단말 IP.
            String myIPAddress = Util.GetMyIPAddress().PadRight(16);
            //현재시간.
            String strYYYYMMDDhhmmss = Util.GetTime_YYYYMMDDhhmmss().Substring(0, 12);

            InfoData Info = InfoData.Instance;
            String TmpSpec = "\x02";
            TmpSpec += "AU";
            TmpSpec += "0000";
            TmpSpec += Info.GetSelectedTargetElement("FILE_INDEX");
            // The index comes from the selected target, but the serial comes from the
            // Define.TOOL_TYPE entry, which must exist in PatchTargetInfos.
            TmpSpec += Info.PatchTargetInfos[Define.TOOL_TYPE].GetElement("FILE_SERIAL");
            TmpSpec += Info.CatID.PadRight(10);
            TmpSpec += myIPAddress;
            TmpSpec += strYYYYMMDDhhmmss;
            TmpSpec += DLLFuntion.TMS_MD5("XXXXXXXXXX", 10, myIPAddress + strYYYYMMDDhhmmss, myIPAddress.Length + strYYYYMMDDhhmmss.Length).PadRight(32);
            TmpSpec += "".PadLeft(80);
            TmpSpec += "\x03";
            TmpSpec = TmpSpec.Substring(0, 3) + TmpSpec.Length.ToString().PadLeft(4, '0') + TmpSpec.Substring(7);

            Array.Copy(Encoding.Default.GetBytes(TmpSpec), reqSpec, TmpSpec.Length);
            Byte[] crcCode = new Byte[3];
            DLLFuntion.MakeCRC16(reqSpec, TmpSpec.Length, crcCode);

            reqSpec[TmpSpec.Length] = crcCode[0];
            reqSpec[TmpSpec.Length + 1] = crcCode[1];

            return TmpSpec.Length + 2;
        }
        public void ParsingCertificationCheck(Byte[] resSpec)
        {
            AU_PACKET_TYPE = Util.BytesToString(resSpec, 1, 2);
            AU_PACKET_SIZE = Util.BytesToString(resSpec, 3, 4);
            AU_FILE_TYPE = Util.BytesToString(resSpec, 7, 2);
            AU_FILE_SERIAL = Util.BytesToString(resSpec, 9, 6);
            AU_RESCODE = Util.BytesToString(resSpec, 15, 4);
            AU_BLOCK_COUNT = Util.BytesToString(resSpec, 19, 6);
            AU_FILLER = Util.BytesToString(resSpec, 25, 80);
        }
        /// <summary>
        /// ParsingCertificationCheck must run first because the type comes from AU_FILE_TYPE; with
        /// a two-character type the frame is 1+2+4+2+6+80+1 = 96 characters, so the size field is
        /// "0096".
        /// </summary>
        public Int32 MakeDataDownload(ref Byte[] reqSpec)
        {
            String TmpSpec = "\x02";
            TmpSpec += "DT";
            TmpSpec += "0000";
            TmpSpec += AU_FILE_TYPE;
            TmpSpec += blockIndex.ToString().PadLeft(6, '0');
            TmpSpec += "".PadLeft(80);
            TmpSpec += "\x03";
            TmpSpec = TmpSpec.Substring(0, 3) + TmpSpec.Length.ToString().PadLeft(4, '0') + TmpSpec.Substring(7);

            Array.Copy(Encoding.Default.GetBytes(TmpSpec), reqSpec, TmpSpec.Length);
            Byte[] crcCode = new Byte[3];
            DLLFuntion.MakeCRC16(reqSpec, TmpSpec.Length, crcCode);

            reqSpec[TmpSpec.Length] = crcCode[0];
            reqSpec[TmpSpec.Length + 1] = crcCode[1];

            return TmpSpec.Length + 2;
        }
        /// <summary>
        /// This reply has no serial field, so the hash starts at 13; block data is always taken as
        /// 8192 bytes from offset 55, whatever DT_BLOCK_SIZE says, and the filler follows at 8247.
        /// </summary>
        public void ParsingDataDownload(Byte[] resSpec)
        {
            DT_PACKET_TYPE = Util.BytesToString(resSpec, 1, 2);
            DT_PACKET_SIZE = Util.BytesToString(resSpec, 3, 4);
            DT_FILE_TYPE = Util.BytesToString(resSpec, 7, 2);
            DT_RESCODE = Util.BytesToString(resSpec, 9, 4);
            DT_FILE_HASH = Util.BytesToString(resSpec, 13, 32);
            DT_BLOCK_INDEX = Util.BytesToInt(resSpec, 45, 6);
            DT_BLOCK_SIZE = Util.BytesToInt(resSpec, 51, 4);
            DT_BLOCK_DATA = Util.BytesSplit(resSpec, 55, 8192);
            DT_FILLER = Util.BytesToString(resSpec, 8247, 80);
        }
    }
}

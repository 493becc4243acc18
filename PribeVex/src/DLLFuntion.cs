/*
 * Wraps native calls: a CRC16 and a keyed MD5 routine from a native utility library, plus the
 * kernel32 INI profile and library-loading functions. The public wrappers encode .NET strings with
 * Encoding.Default, allocate the output buffers the native routines fill, and turn the results
 * back into strings or lists. No method keeps state between calls, so they can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace PribeVex
{
    public static class DLLFuntion
    {
        /// <summary>
        /// The native routine writes the CRC into outcrc, so the caller must size that array.
        /// </summary>
        [DllImport("NTMS_UtilLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        extern private static void MakeCRC16Check([MarshalAs(UnmanagedType.LPArray)] byte[] in_data, int in_len, [MarshalAs(UnmanagedType.LPArray)] byte[] outcrc);

        /// <summary>
        /// Exceptions from the native call, such as the DLL failing to load, are logged and
        /// swallowed. The caller gets no error, and outcrc keeps whatever it held before.
        /// </summary>
        public static void MakeCRC16(byte[] in_Data, int in_len, byte[] outcrc)
        {
            try
            {
                MakeCRC16Check(in_Data, in_len, outcrc);
            }
            catch (Exception e)
            {
                Util.AgentLogPrint("Err : MakeCRC16[" + e.ToString() + "]");
            }
        }


        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);


        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);

        [DllImport("NTMS_UtilLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void TMS_MD5_HASH([MarshalAs(UnmanagedType.LPArray)]byte[] pKey, int dwKeyLen, [MarshalAs(UnmanagedType.LPArray)]byte[] pData, int dwDataLen, [MarshalAs(UnmanagedType.LPArray)]byte[] pDigest);

        /// <summary>
        /// Key and data are encoded with the system ANSI code page. The native routine receives
        /// dwKeyLen and dwDataLen exactly as passed, not the encoded array lengths, so those
        /// lengths must not exceed the encoded byte counts.
        /// </summary>
        public static String TMS_MD5(String pKey, int dwKeyLen, String pData, int dwDataLen)
        {
            byte[] KeyB = Encoding.Default.GetBytes(pKey);
            byte[] DataB = Encoding.Default.GetBytes(pData);
            // The native routine fills this 32-byte buffer. The whole buffer is decoded back to a
            // string, so any bytes left zero come back as '\0' characters.
            byte[] digest = new byte[32];

            TMS_MD5_HASH(KeyB, dwKeyLen, DataB, dwDataLen, digest);

            return Encoding.Default.GetString(digest);
        }

        /// <summary>
        /// Same as the string overload, but the data is passed as raw bytes and only the key is
        /// encoded.
        /// </summary>
        public static String TMS_MD5(String pKey, int dwKeyLen, byte[] pData, int dwDataLen)
        {
            byte[] KeyB = Encoding.Default.GetBytes(pKey);
            byte[] digest = new byte[32];

            TMS_MD5_HASH(KeyB, dwKeyLen, pData, dwDataLen, digest);

            return Encoding.Default.GetString(digest);
        }

        public static String GetIniValue(String sSection, String sKey, String sDefaultData, String filePath)
        {
            // Values longer than the 255-character buffer come back truncated. A missing key
            // yields sDefaultData.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(sSection, sKey, sDefaultData, temp, 255, filePath);
            return temp.ToString();
        }

        public static void SetIniValue(String sSection, String sKey, String Value, String filePath)
        {
            // The API's return value is ignored, so a failed write goes unreported.
            WritePrivateProfileString(sSection, sKey, Value, filePath);
        }

        /// <summary>
        /// The module handle is returned as an int, and GetProcAddress and FreeLibrary take it back
        /// in that form.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int LoadLibrary(String libraryName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hwnd, String procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);

        public static void GetIniFileTypes(out List<String> _sSections, String lpFileName)
        {
            List<String> sSections = new List<string>();
            byte[] returnBuf = new byte[2048];
            // The API writes the section names separated by '\0', ends them with a double '\0',
            // and leaves the rest of the 2048-byte buffer zero.
            GetPrivateProfileSectionNames(returnBuf, returnBuf.Length, lpFileName);

            String strNames = Encoding.Default.GetString(returnBuf);
            // Splitting on '\0' and skipping empty pieces drops the terminators and the zero
            // padding. For example, "A\0B\0\0\0" gives ["A","B"].
            String[] names = strNames.Split(new[] { '\0' });

            foreach (String name in names)
            {
                if (name != String.Empty)
                    sSections.Add(name);
            }
            _sSections = sSections;
        }
    }
}

/*
 * Static helpers for logging, packet buffers, processes and files. Logging passes through the
 * InfoData.Instance.UseLog switch into the log write queue, and old files in the log folder are
 * swept by age. Packet buffers are read as fixed-width text fields, with integrity checked by
 * CrcCheck against their last two bytes. Downloaded data is written as a .gz under the per-user
 * app data folder and extracted into a same-named directory, which UpdateFileRemove later deletes.
 * Process helpers look processes up by name (with a Mono fallback) or by PID, collect PIDs from an
 * external program's output and kill them, and other helpers copy folders, register modules
 * through DllRegisterServer and check administrator rights.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security;

using System.Runtime.CompilerServices;

namespace PribeVex
{
    static public class Util
    {
        /// <summary>
        /// Signature used to call an unmanaged export that takes no arguments and returns an int;
        /// UpdateRegsvr32 uses it for DllRegisterServer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _DLLPROC();

        // Agent Log
        static public void AgentLogPrint(String szLog)
        {
            // When logging is off the message is discarded; otherwise it is handed to the
            // LogWriteQueueManager singleton.
            if (InfoData.Instance.UseLog == true)
            {
                LogWriteQueueManager.Instance.RequestLogWrite(szLog);
            }
        }

        static public void CheckAndDeleteLogFile()
        {
            AgentLogPrint("CheckAndDeleteLogFile...");
            int delCount = 0;
            // The log folder is KISLOG under the user's Personal (Documents) folder.
            string dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "KISLOG");
            DirectoryInfo dir = new DirectoryInfo(dirPath);

            try
            {
                foreach (FileInfo fileInfo in dir.GetFiles())
                {
                    // Age is measured from the creation time, not the last write. With a limit of
                    // 30 days, a file created 30.5 days ago is removed and one created 29 days ago
                    // is kept.
                    TimeSpan deltaTime = DateTime.Now - fileInfo.CreationTime;
                    if (Define.MAX_USAGE_DATES_LOG_FILE < deltaTime.TotalDays)
                    {
                        File.Delete(fileInfo.FullName);
                        delCount++;
                    }
                }
                AgentLogPrint(String.Format("DeleteLogFile Complate, Count : {0}", delCount));
            }
            catch (Exception e)
            {
                // Any failure, including a missing folder when GetFiles runs, stops the sweep and
                // is only logged; files deleted before it stay deleted, and the count line is
                // skipped.
                AgentLogPrint(e.ToString());
            }
        }

        /// <summary>
        /// Parses an integer leniently and never throws: null, blank or NUL-led text and any parse
        /// failure all give 0, so a failure cannot be told apart from a real zero.
        /// </summary>
        static public int Val(String _strVal)
        {
            int result = 0;

            if (_strVal == null)
            {
                return result;
            }

            if (_strVal.Trim().Equals(""))
            {
                return result;
            }

            if (_strVal[0].Equals('\0'))
            {
                return result;
            }

            try
            {
                if (!_strVal.Equals(""))
                {
                    // Int32.Parse accepts surrounding whitespace, so " 42 " gives 42, while "12a"
                    // throws and ends in the catch with 0.
                    result = Int32.Parse(Regex.Replace(_strVal, @"\^[-]?\D", ""));
                }
            }
            catch (Exception e)
            {
                AgentLogPrint(String.Format("Util.Val occurred error : {0}", e.ToString()));
                result = 0;
            }
           

            return result;
        }

        static public String GetAppDataPath()
        {
            // Base folder for downloaded update archives and their extracted directories.
            return Application.UserAppDataPath;
        }

        [DllImport("kernel32.dll")]
        private static extern void Sleep(UInt32 dwMilliseconds);
        /// <summary>
        /// With the default true, the call spins on Application.DoEvents until the deadline passes,
        /// keeping the message loop alive while the CPU stays busy. With false, it blocks in
        /// kernel32 Sleep and pumps no messages.
        /// </summary>
        static public void Delay(UInt32 dwMilliseconds, bool _DoEventWhileSleep = true)
        {
            if(_DoEventWhileSleep)
            {
                DateTime current = DateTime.Now;
                TimeSpan span = new TimeSpan(0, 0, 0, 0, (int)dwMilliseconds);
                DateTime afterWards = current.Add(span);
                // Loops until the clock passes the deadline; DateTime.Now has coarse resolution,
                // so short delays can last somewhat longer than requested.
                while (afterWards >= current)
                {
                    Application.DoEvents();
                    current = DateTime.Now;
                }
                return;

            }
            Sleep(dwMilliseconds);
        }
        
        static public bool isProcess(String name)
        {
            try
            {
                // Cuts at the last ".exe", ignoring case, because process names carry no
                // extension: "Agent.EXE" becomes "Agent".
                if (name.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    name = name.Substring(0, name.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase));
                }

                Process[] pArray = GetProcessesByName(name);
                Process curP = Process.GetCurrentProcess();

                foreach (Process p in pArray)
                {
                    // The running process itself is ignored, so only other instances with the same
                    // name are reported.
                    if (p.Id != curP.Id)
                    {
                        Util.Delay(10);
                        return true;
                    }
                }
            }
            catch(System.InvalidOperationException e)
            {
                AgentLogPrint(String.Format("isProcess occurred error [InvalidOperationException] : {0}", e.Message));
            }
            catch(System.ArgumentNullException e)
            {
                AgentLogPrint(String.Format("isProcess occurred error [ArgumentNullException] : {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Mono 에서는 관리 프로그램의 프로세스 이름이 런타임(mono) 이름이므로, mono 프로세스는 명령줄의 .exe 이름으로도 찾는다.
        /// </summary>
        static public Process[] GetProcessesByName(String name)
        {
            // The Mono.Runtime type exists only under Mono, so on .NET the plain name lookup is
            // used.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return Process.GetProcessesByName(name);
            }

            // Concat keeps duplicates, so a process found by both lookups appears twice.
            return Process.GetProcessesByName(name).Concat(Process.GetProcesses().Where(p =>
            {
                try
                {
                    // cmdline holds NUL-separated arguments, and the first one after the runtime
                    // path that ends in .exe is matched. Example: "mono\0/opt/app/Foo.exe\0-x\0"
                    // yields "/opt/app/Foo.exe", which matches the name "foo" ignoring case.
                    // Entries that cannot be read are skipped through the catch.
                    String exe = File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0').Skip(1).FirstOrDefault(a => a.EndsWith(".exe"));
                    return p.ProcessName.StartsWith("mono") && exe != null && String.Compare(Path.GetFileNameWithoutExtension(exe), name, true) == 0;
                }
                catch (Exception)
                {
                    return false;
                }
            })).ToArray();
        }

        static public bool isProcessByPID(String PID)
        {
            try
            {
                // Val turns empty or non-numeric text into 0, which is treated as not running.
                Int32 pid = Val(PID.Trim());

                if (!pid.Equals(0))
                {
                    // GetProcessById throws ArgumentException when no process has that ID.
                    Process p = Process.GetProcessById(pid);
                    Process curP = Process.GetCurrentProcess();
                    if (p.Id != curP.Id)
                    {
                        return true;
                    }
                }
            }
            catch (System.InvalidOperationException e)
            {
                AgentLogPrint(String.Format("isProcess occurred error [InvalidOperationException] : {0}", e.Message));
            }
            catch (System.ArgumentException e)
            {
                // Because a missing PID counts as running, KillProcessByAppPID still tries to kill
                // it.
                AgentLogPrint(String.Format("isProcess occurred error [ArgumentException] : {0}", e.Message));
                return true;    // 혹시 PID를 못찾지만 알고 있을때( Timming Issue )
            }
            catch(Exception e)
            {
                AgentLogPrint(String.Format("isProcess occurred error [Unhandled Exception] : {0}", e.Message));
            }

            return false;
        }


        /// <summary>
        /// Fills the first min(array length, bytDataLen) bytes with clrChar; a zero or negative
        /// count leaves the array unchanged, and a null array throws.
        /// </summary>
        static public void MemSet(byte[] bytData, byte clrChar, int bytDataLen)
        {
            int len = bytData.Length;
            if (len <= 0)
            {
                return;
            }

            if (len > bytDataLen)
            {
                len = bytDataLen;
            }

            for (int cnt = 0; cnt < len; cnt++)
            {
                bytData[cnt] = clrChar;
            }
        }

        static public String BytesToString(byte[] bytData, int index, int count)
        {
            byte[] bytesToGet = new byte[count];

            // Returns "" when the range runs past the end of the array, instead of throwing.
            if (bytData.Length < index + count)
            {
                return "";
            }

            Buffer.BlockCopy(bytData, index, bytesToGet, 0, count);
            // Decodes with Encoding.Default, then strips NUL padding from both ends and whitespace
            // from the end, so fixed-width fields come back without their fill.
            return System.Text.Encoding.Default.GetString(bytesToGet).Trim((char)0).TrimEnd();
        }

        /// <summary>
        /// Reads a fixed-width digit text field: "  120\0\0" gives 120, and a blank or all-NUL
        /// field gives 0, as does a range past the end of the array.
        /// </summary>
        static public int BytesToInt(byte[] bytData, int index, int count)
        {
            String strValue;  // 0원복
            int intValue;
            byte[] bytesToGet = new byte[count];

            if (bytData.Length < index + count)
            {
                return 0;
            }

            Buffer.BlockCopy(bytData, index, bytesToGet, 0, count);
            strValue = System.Text.Encoding.Default.GetString(bytesToGet).Trim((char)0).Trim();

            if (strValue.Length > 0)
            {
                // Convert.ToInt32 throws FormatException on non-numeric text, and this method does
                // not catch it.
                intValue = Convert.ToInt32(strValue);
            }
            else
            {
                intValue = 0;
            }

            return intValue;
        }

        static public byte[] BytesSplit(byte[] bytData, int index, int count)
        {
            byte[] bytesToGet = new byte[count];

            // A range past the end of the array returns count zero bytes, which cannot be told
            // apart from a real all-zero field.
            if (bytData.Length >= index + count)
            {
                Buffer.BlockCopy(bytData, index, bytesToGet, 0, count);
            }

            return bytesToGet;
        }

        static public String GetMyIPAddress()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());

            String szLocalIP = string.Empty;

            // The address is overwritten on each match, so the last IPv4 address in the host's
            // list wins; the result is "" when there is none.
            for (int i = 0; i < host.AddressList.Length; i++)
            {
                if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    szLocalIP = host.AddressList[i].ToString();
                }
            }

            return szLocalIP;
        }

        /// <summary>
        /// Builds a 14-character local timestamp; every part after the year is zero-padded to two
        /// digits (month 3 becomes "03"), while the year is padded with spaces.
        /// </summary>
        static public String GetTime_YYYYMMDDhhmmss()
        {
            DateTime date = DateTime.Now;
            String szTime = "";

            // YYYY
            szTime += date.Year.ToString().PadLeft(4);

            // MM
            szTime += date.Month.ToString().PadLeft(2, '0');

            // DD
            szTime += date.Day.ToString().PadLeft(2, '0');

            // hh
            szTime += date.Hour.ToString().PadLeft(2, '0');

            // mm
            szTime += date.Minute.ToString().PadLeft(2, '0');

            // ss
            szTime += date.Second.ToString().PadLeft(2, '0');

            return szTime;
        }

        /// <summary>
        /// Treats the last two bytes as the CRC16 of everything before them. The DLL writes its
        /// result into a 3-byte buffer, and only the first two bytes are compared, in order, with
        /// the trailer. For a 122-byte packet, bytes 0 to 119 are checked against bytes 120 and
        /// 121.
        /// </summary>
        static public bool CrcCheck(byte[] inData, int inDataLen)
        {
            // crcData : inData
            // crcDataSize : inDataLen-2

            byte[] bCrc16Source = new byte[3];

            DLLFuntion.MakeCRC16(inData, inDataLen - 2, bCrc16Source);
            if (bCrc16Source[0] != inData[inDataLen - 2] || bCrc16Source[1] != inData[inDataLen - 1])
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 on success, -1 when fileSize is not positive, and -2 when writing or
        /// extracting throws; the caller's array is read but not replaced.
        /// </summary>
        static public int UpdateFileGernerater_GZ(ref byte[] fileData, int fileSize, String fileName)
        {
            AgentLogPrint(String.Format("UpdateFileGernerater({0},{1},{2})", fileData, fileSize, fileName));

            // 실행 중 파일 생성을 위해 Temp 폴더에 zip / unzip 파일 경로를 설정
            string zipPath = Path.Combine(Util.GetAppDataPath(), fileName) + ".gz";
            AgentLogPrint(String.Format("zipPath = {0}\n", zipPath));

            string unzipPath = Path.Combine(Util.GetAppDataPath(), fileName);
            AgentLogPrint(String.Format("unzipPath = {0}\n", unzipPath));

            // 파일 생성용 Buffer 생성
            byte[] fileBuffer;
            if(fileSize > 0)
            {
                fileBuffer = new byte[fileSize];
                // Only the first fileSize bytes are kept, since the download buffer is sized per
                // block count and can be longer than the data.
                Buffer.BlockCopy(fileData, 0, fileBuffer, 0, fileSize);
            }
            else
            {
                AgentLogPrint("Err : UpdateFileGernerater");
                return -1;
            }
            
            // 업데이트용 파일 생성
            try
            {
                // FileMode.Create overwrites an archive left by an earlier run.
                using (FileStream file = new FileStream(zipPath, FileMode.Create))
                {
                    file.Write(fileBuffer, 0, fileSize);
                }

                // 파일 압축 해제
                GZipController.GZipController.DecompressToDirectory(zipPath, Path.Combine(Util.GetAppDataPath(), fileName));
                // Setting only the Directory attribute replaces any others, such as ReadOnly, on
                // the extracted folder.
                File.SetAttributes(Path.Combine(Util.GetAppDataPath(), fileName), System.IO.FileAttributes.Directory);

                return 0;
            }
            catch (Exception e)
            {
                AgentLogPrint(String.Format("Err : UpdateFileGernerater_GZ : {0}", e.Message));
                return -2;
            }
        }

        /// <summary>
        /// Attributes on every nested file are cleared first, since read-only files would make the
        /// recursive Directory.Delete fail; a missing folder is a no-op.
        /// </summary>
        static public void DirectoryDelete(String folderPath)
        {
            if(System.IO.Directory.Exists(folderPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                foreach (FileInfo fileInfo in dirInfo.GetFiles("*.*", System.IO.SearchOption.AllDirectories))
                {
                    fileInfo.Attributes = System.IO.FileAttributes.Normal;
                }
                System.IO.Directory.Delete(folderPath, true);
            }
        }

        /// <summary>
        /// Removes both outputs of UpdateFileGernerater_GZ for the same name: the .gz archive and
        /// the extracted directory.
        /// </summary>
        static public void UpdateFileRemove(String fileName)
        {
            String filePath = Path.Combine(Util.GetAppDataPath(), fileName) + ".gz";
            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                File.Delete(filePath);
            }

            filePath = Path.Combine(Util.GetAppDataPath(), fileName);
            DirectoryDelete(filePath);
        }

        /// <summary>
        /// Files with the same name in the destination are overwritten; subdirectories are copied
        /// recursively only when copySubDirs is true.
        /// </summary>
        static public void DirectoryCopy(String sourceDirName, String destDirName, bool copySubDirs)
        {
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Copies from the source only the top-level files and subdirectories whose names also
        /// exist in compareDirName, and each chosen subdirectory is copied in full. Example: the
        /// compare folder has a.dll and X/, and the source has a.dll, c.dll, X/ and Y/. Then a.dll
        /// is copied, and X/ with all its contents when copySubDirs is true.
        /// </summary>
        static public void CompareAndDirectoryCopy(String sourceDirName, String destDirName, bool copySubDirs, String compareDirName)
        {
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // target Directory -- compare Directory와 같은 파일만 복사
            DirectoryInfo dir = new DirectoryInfo(compareDirName);

            if (!dir.Exists)
            {
                // A missing or empty compare folder ends the call after the destination folder has
                // been created, so nothing is copied.
                return;
            }

            FileInfo[] filesTarget = dir.GetFiles();
            DirectoryInfo[] dirsTarget = dir.GetDirectories();

            if (0 >= filesTarget.Count() && 0 >= dirsTarget.Count())
            {
                return;
            }

            // Get the subdirectories for the specified directory.
            DirectoryInfo sourceDir = new DirectoryInfo(sourceDirName);

            if (!sourceDir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            FileInfo[] filesSource = sourceDir.GetFiles();

            List<FileInfo> diffFiles_target_base = new List<FileInfo>();

            foreach (FileInfo fileTarget in filesTarget)
            {
                // The name is used as a search pattern, and a match is taken only when exactly one
                // source entry answers it.
                FileInfo[] select_files = sourceDir.GetFiles(fileTarget.Name);
                if (1 == select_files.Count())
                {
                    diffFiles_target_base.Add(select_files[0]);
                }
            }

            foreach (FileInfo file in diffFiles_target_base)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            DirectoryInfo[] dirsSource = sourceDir.GetDirectories();
            List<DirectoryInfo> diffDirs_target_base = new List<DirectoryInfo>();

            foreach (DirectoryInfo dirTarget in dirsTarget)
            {
                DirectoryInfo[] select_dirs = sourceDir.GetDirectories(dirTarget.Name);
                if (1 == select_dirs.Count())
                {
                    diffDirs_target_base.Add(select_dirs[0]);
                }
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in diffDirs_target_base)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// An existing destination file is overwritten.
        /// </summary>
        static public void PatchFileCopy(String sourceFilePath, String destFilePath, bool isNewFile)
        {
            File.Copy(sourceFilePath, destFilePath, true);
        }
        
        /// <summary>
        /// Appends to the list without clearing it: each top-level file whose name contains ".ocx",
        /// or ".dll" when WithDLL is true. This is a substring test, so "x.dll.bak" also matches.
        /// </summary>
        static public bool GetModuleList(String _DirPath, ref List<String> _ModuleNames, bool WithDLL = true)
        {
            bool result = false;

            DirectoryInfo downloadDir = new DirectoryInfo(_DirPath);

            foreach (FileInfo file in downloadDir.GetFiles())
            {
                if (file.Name.Contains(".ocx") || (file.Name.Contains(".dll") && WithDLL))
                {
                    _ModuleNames.Add(file.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the module, calls its exported DllRegisterServer and reports whether that
        /// succeeded; a failed load, a missing export or an exception gives false.
        /// </summary>
        static public bool UpdateRegsvr32(String fileName)
        {
            bool ret = true;

            try
            {
                int handle = DLLFuntion.LoadLibrary(fileName);

                if (handle != 0)
                {
                    IntPtr pdllEntry = DLLFuntion.GetProcAddress(handle, "DllRegisterServer");

                    if (pdllEntry != IntPtr.Zero)
                    {
                        _DLLPROC dllEntry = (_DLLPROC)Marshal.GetDelegateForFunctionPointer(pdllEntry, typeof(_DLLPROC));
                        // DllRegisterServer 의 HRESULT: 음수이면 등록 실패
                        ret = 0 <= dllEntry();
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
                DLLFuntion.FreeLibrary(handle);
            }
            catch (Exception ex)
            {
                AgentLogPrint(string.Format("Err : UpdateRegsvr32 : {0}", ex.Message));
                ret = false;
            }

            return ret;
        }

        static public bool CallListDlls(String ModuleName, ref List<String> ProcessIDList)
        {
            bool result = false;

            // For an .ocx name whose part before the 4-character extension is longer than 8
            // characters, only the first 6 characters plus "~" are searched. "ABCDEFGHIJ.ocx" (10
            // + 4) becomes "ABCDEF~", while "SHORT.ocx" is used as is.
            string targetModuleName = ModuleName.Contains(".ocx") && (8 < (ModuleName.Length - 4)) ? ModuleName.Substring(0, 6) + "~" : ModuleName;
            Process p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "listdlls.exe",
                    Arguments = String.Format("{0} {1}", "-d", targetModuleName),
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    Verb = "runas",
                    CreateNoWindow = true,
                    ErrorDialog = true
                }

            };

            p.Start();
            Application.DoEvents();
            // The 50 ms wait does not limit reading: the loop below reads until the program closes
            // its output.
            p.WaitForExit(50);

            while (!p.StandardOutput.EndOfStream)
            {
                String chkRes = p.StandardOutput.ReadLine();

                // A line such as "foo.exe pid: 1234" yields "1234", which is added only if it is
                // new and isProcessByPID confirms it.
                if (chkRes.Contains("pid:"))
                {
                    int index = chkRes.IndexOf("pid:") + 4;
                    int symLength = chkRes.Length - index;
                    chkRes = chkRes.Substring(index, symLength).Trim();

                    if (!ProcessIDList.Contains(chkRes) && Util.isProcessByPID(chkRes))
                    {
                        ProcessIDList.Add(chkRes);
                    }

                    // The result becomes true once any "pid:" line is seen, even if no PID was
                    // added.
                    result = true;
                }
            }
            p.Dispose();

            return result;
        }

        /// <summary>
        /// Same PID collection as CallListDlls, run once for each top-level .exe in the folder,
        /// with all results going into one list.
        /// </summary>
        static public bool GetKillPIDByDirPath(String DirPath, ref List<String> ProcessIDList)
        {
            bool result = false;

            DirectoryInfo targetDir = new DirectoryInfo(DirPath);


            foreach (FileInfo file in targetDir.GetFiles("*.exe"))
            {
                Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "listdlls.exe",
                        Arguments = String.Format("{0} {1}", "-d", file.Name),
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                        Verb = "runas",
                        CreateNoWindow = true,
                        ErrorDialog = true
                    }

                };

                p.Start();
                Application.DoEvents();
                p.WaitForExit(50);

                while (!p.StandardOutput.EndOfStream)
                {
                    String chkRes = p.StandardOutput.ReadLine();

                    if (chkRes.Contains("pid:"))
                    {
                        int index = chkRes.IndexOf("pid:") + 4;
                        int symLength = chkRes.Length - index;
                        chkRes = chkRes.Substring(index, symLength).Trim();

                        if (!ProcessIDList.Contains(chkRes) && Util.isProcessByPID(chkRes))
                        {
                            ProcessIDList.Add(chkRes);
                        }

                        result = true;
                    }
                }
                p.Dispose();
            }
            return result;
        }

        /// <summary>
        /// PIDs for every module are gathered into the shared list; the per-module results are
        /// discarded.
        /// </summary>
        static public void GetKillPIDByMod(ref List<String> ModuleNameList, ref List<String> ProcessIDList)
        {
            foreach (String ModuleName in ModuleNameList)
            {
                Util.CallListDlls(ModuleName, ref ProcessIDList);
            }
        }

        /// <summary>
        /// Stops at the first PID that cannot be killed and returns false. PIDs no longer running
        /// are skipped and keep the previous result, so an empty list gives true.
        /// </summary>
        static public bool KillProcessByAppPID(ref List<String> PIDs)
        {
            bool result = true;

            foreach (String pid in PIDs)
            {
                // isProcessByPID also returns true for an unknown PID; the kill below then hits
                // ArgumentException and still counts as success.
                if (isProcessByPID(pid))
                {
                    result = KillProcessByAppPID(pid);
                }
                if (!result)    // PID가 하나라도 Kill을 못하면 Patch문제발생하므로 PID가 남아있다고 판단
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// True means the kill was requested or the process was already gone; Process.Kill does not
        /// wait for the process to exit.
        /// </summary>
        static public bool KillProcessByAppPID(String PID)
        {
            bool result = false;

            try
            {
                Process p = Process.GetProcessById(Util.Val(PID));
                p.Kill();
                result = true;
            }
            catch (System.ArgumentException e)
            {
                AgentLogPrint(String.Format("KillProcessByAppPID occurred error [ArgumentException] : {0}", e.Message));
                result = true;
            }
            catch (Exception ex)
            {
                // Other failures, such as being denied access, return false.
                AgentLogPrint(string.Format("Err : KillProcessByAppName : {0}", ex.ToString()));
            }

            return result;
        }
        public static bool IsAdministrator()
        {
            // Checks the current token's role membership; under UAC, a non-elevated process run by
            // an administrator reports false.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return identity != null && principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}

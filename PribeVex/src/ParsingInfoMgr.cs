/*
 * Reads ParsingInfo.xml from a patch data folder and turns it into a list of PatchInfo entries.
 * Each entry pairs a patch source folder, a target location on this machine and a backup folder.
 * The constructor does all the work in one forward XmlReader pass: PARSING_INFO sets the parsing
 * type and executable name, HOME_DIR_INFO, DOC_DIR_INFO and SYS_DIR_INFO each add at most one
 * directory entry and remember its list index, and each complete ETC_INFO adds another entry.
 * Problems are not thrown but left in eResultCode, so callers must check it after construction
 * before calling GetPatchInfoByDirType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace PribeVex
{
    /// <summary>
    /// ParsingInfo.xml 파일의 정보를 구하기 위한 Class
    /// </summary>
    public class ParsingInfoMgr
    {
        /// <summary>
        /// Set to success at the start of the constructor and afterwards only overwritten with
        /// error codes, so it holds the last error met while parsing.
        /// </summary>
        public Define.E_RESULT_CODE eResultCode { get; set; }
        public string rootPath { get; set; }
    
        /// <summary>
        /// Returns the EXE_NAME attribute of PARSING_INFO; it stays empty when no such element was
        /// read and becomes null when the element lacks the attribute.
        /// </summary>
        public string GetExeFileName()
        {
            return exeFileName;
        }

        #region 멤버
        /// <summary>
        /// Holds only the file name until the constructor joins it onto the patch data folder.
        /// </summary>
        private string filePath = "ParsingInfo.xml";
        private string exeFileName = "";
        /// <summary>
        /// Set while reading PARSING_INFO and read by the HOME_DIR_INFO branch, so it only takes
        /// effect when PARSING_INFO comes earlier in the file.
        /// </summary>
        public Define.ParsingType parsingType = Define.ParsingType.PTE_NONE;
        /// <summary>
        /// The home, document and system indexes point into PatchInfoList and stay -1 until their
        /// element yields a target path; while -1 the matching branch keeps accepting elements of
        /// that name, afterwards later ones are ignored.
        /// </summary>
        public int HomePatchInfoIdx = -1;
        public int DocPatchInfoIdx = -1;
        public int SysPatchInfoIdx = -1;
        public int FntPatchInfoIdx = -1;
        /// <summary>
        /// Entries are kept in the order their elements were read; directory entries are found
        /// through the indexes above, while ETC entries are only reachable by walking the list.
        /// </summary>
        public List<PatchInfo> PatchInfoList = new List<PatchInfo>();
        #endregion

        #region 초기화
        /// <summary>
        /// 패치에 필요한 경로를 ParsingInfo.xml에서 읽어서 PatcInfoList를 작성
        /// </summary>
        public ParsingInfoMgr(string PatchDataDirPath)
        {
            eResultCode = Define.E_RESULT_CODE.E_RC_SUCCESS;

            this.rootPath = PatchDataDirPath;
            // Example: a folder C:\Patch gives C:\Patch\ParsingInfo.xml.
            this.filePath = Path.Combine(PatchDataDirPath, this.filePath );


            // A missing file leaves the list empty and every index at -1.
            if (!File.Exists(filePath))
            {
                eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND;
                return;
            }


            XmlReader xmlReader;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();      
                settings.IgnoreComments = true;                            
                settings.IgnoreWhitespace = true;                          
                // Creating the reader opens the file, so I/O failures surface here; a malformed
                // document throws later from Read, which is outside this try.
                xmlReader = XmlReader.Create(filePath, settings);
            }
            catch(Exception e)
            {
                Util.AgentLogPrint(e.ToString());
                eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_CANT_LOAD;
                return;
            }

            // Every node is visited in document order, and element names are compared exactly, so
            // case matters.
            while (xmlReader.Read())
            {
                // The NodeType check stops the closing tag from resetting the type and name,
                // because GetAttribute returns null on an end element.
                if (xmlReader.Name.CompareTo("PARSING_INFO") == 0 && xmlReader.NodeType == XmlNodeType.Element)/// ParsingInfo.xml 파싱타입을 확인 (닫는 태그 제외)
                {
                    // Only the listed spellings are recognised; any other value, or a missing
                    // attribute, falls to PTE_NONE.
                    switch (xmlReader.GetAttribute("ParsingType"))
                    {
                        case "APP":
                        case "app":
                        case "Application":
                        case "application":
                            parsingType = Define.ParsingType.PTE_APP;
                            break;
                        case "MOD":
                        case "mod":
                            parsingType = Define.ParsingType.PTE_MOD;
                            break;
                        case "FW":
                        case "fw":
                            parsingType = Define.ParsingType.PTE_FW;
                            break;
                        default:
                            parsingType = Define.ParsingType.PTE_NONE;
                            break;
                    }
                    this.exeFileName = xmlReader.GetAttribute("EXE_NAME");
                }
                else if (xmlReader.Name.CompareTo("HOME_DIR_INFO") == 0 && -1 == HomePatchInfoIdx)/// HOME 설정
                {
                    // RelativePath wins over AbsolutePath when both are present; with neither, the
                    // target is empty and the element is reported as an error.
                    PatchInfo p = new PatchInfo();

                    string envPath = "";

                    if(null != xmlReader.GetAttribute("RelativePath") && string.Empty != xmlReader.GetAttribute("RelativePath"))
                    {                        
                        if (this.parsingType.Equals(Define.ParsingType.PTE_MOD))
                        {
                            // For MOD the RelativePath value itself is not used: the target is
                            // TMS_Downloader under the user's documents folder, named after the
                            // FILE_NAME of the currently selected target.
                            envPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            p.TargetPath = Path.Combine(envPath, "TMS_Downloader", InfoData.Instance.GetSelectedTargetElement("FILE_NAME"));
                        }                        
                        else if (this.parsingType.Equals(Define.ParsingType.PTE_APP)) 
                        {
                            // Environment 속성이 없으면 Auto 로 처리
                            if (null == xmlReader.GetAttribute("Environment") || xmlReader.GetAttribute("Environment").Equals("Auto") || !Environment.Is64BitOperatingSystem)
                            {
                                // A missing Environment, Auto, or a 32-bit OS all pick the default
                                // Program Files folder, while x86 on a 64-bit OS picks Program
                                // Files (x86).
                                envPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                            }
                            else if (xmlReader.GetAttribute("Environment").CompareTo("x86") == 0)
                            {
                                envPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                            }
                            else if (xmlReader.GetAttribute("Environment").CompareTo("x64") == 0)
                            {
                                envPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);                                
                            }
                            
                            // Any other Environment value leaves envPath empty, and Path.Combine
                            // then returns the relative path unchanged; with PTE_NONE neither
                            // branch runs and the target stays empty. Example: x86 on 64-bit
                            // Windows with RelativePath App\Bin gives the Program Files (x86)
                            // folder plus App\Bin.
                            p.TargetPath = Path.Combine(envPath, xmlReader.GetAttribute("RelativePath"));                            
                        }
                    }
                    else if (null != xmlReader.GetAttribute("AbsolutePath") && string.Empty != xmlReader.GetAttribute("AbsolutePath"))
                    {
                        p.TargetPath = xmlReader.GetAttribute("AbsolutePath");
                    }
                    else
                    {
                        p.TargetPath = "";
                    }
                    // Home, document and system entries share this shape: patch data comes from a
                    // fixed subfolder of the patch data folder, backups go to a fixed subfolder of
                    // the application data folder, and the entry is an existing directory.
                    if(!string.IsNullOrEmpty(p.TargetPath))
                    {
                        p.PatchDataPath = Path.Combine(PatchDataDirPath, Define.UPDATE_HOM_DIRECTORY);
                        p.BackupPath = Path.Combine(Util.GetAppDataPath(), Define.TEMP_HOMBACKUP_DIRECTORY);

                        p.FileType = "D";                 // Directory   
                        p.eOrderType = Define.ORDER_DIRECTORY_TYPE.HOME;
                        p.IsNew = false;               // 플래그

                        this.PatchInfoList.Add(p);
                        // IndexOf matches by reference because PatchInfo keeps default equality,
                        // so this is the position just added, Count - 1.
                        this.HomePatchInfoIdx = PatchInfoList.IndexOf(p);
                    }
                    else
                    { 
                        // Unlike the document and system branches, this one does not stop the
                        // loop, so later elements are still read and the home index stays -1.
                        this.eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING;
                    }
                }
                else if (xmlReader.Name.CompareTo("DOC_DIR_INFO") == 0 && -1 == DocPatchInfoIdx)/// DOCUMENT 설정
                {
                    PatchInfo p = new PatchInfo();

                    if (null != xmlReader.GetAttribute("RelativePath") && string.Empty != xmlReader.GetAttribute("RelativePath"))
                    {
                        // A relative document path is resolved under the user's documents folder;
                        // no Environment attribute is read here.
                        p.TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), xmlReader.GetAttribute("RelativePath"));
                    }
                    else if (null != xmlReader.GetAttribute("AbsolutePath") && string.Empty != xmlReader.GetAttribute("AbsolutePath"))
                    {
                        p.TargetPath = xmlReader.GetAttribute("AbsolutePath");
                    }
                    else
                    {
                        p.TargetPath = "";
                    }
                    if(!string.IsNullOrEmpty(p.TargetPath)) {
                        p.PatchDataPath = Path.Combine(PatchDataDirPath, Define.UPDATE_DOC_DIRECTORY);
                        p.BackupPath = Path.Combine(Util.GetAppDataPath(), Define.TEMP_DOCBACKUP_DIRECTORY);
                        p.FileType = "D";                 // Directory   
                        p.eOrderType = Define.ORDER_DIRECTORY_TYPE.DOCUMENTS;
                        p.IsNew = false;               // 플래그

                        this.PatchInfoList.Add(p);
                        this.DocPatchInfoIdx = PatchInfoList.IndexOf(p);
                    }
                    else
                    {
                        this.eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING;
                        // This leaves the while loop, not a switch, so nothing after this element
                        // is read, and xmlReader.Close still runs.
                        break;
                    }
                }
                else if (xmlReader.Name.CompareTo("SYS_DIR_INFO") == 0 && -1 == SysPatchInfoIdx)/// System 설정
                {
                    PatchInfo p = new PatchInfo();

                    string envPath = "";

                    if (null != xmlReader.GetAttribute("RelativePath") && string.Empty != xmlReader.GetAttribute("RelativePath"))
                    {
                        OperatingSystem osInfo = System.Environment.OSVersion;

                        // The system folder depends on OS bitness, on Windows XP (NT 5.1) and on
                        // Environment; a missing Environment compares unequal to both x86 and x64
                        // and falls to the System special folder.
                        if (true == Environment.Is64BitOperatingSystem)
                        {
                            if (osInfo.Platform.Equals(PlatformID.Win32NT) == true && osInfo.Version.Major.Equals(5) == true && osInfo.Version.Minor.Equals(1) == true)
                            {
                                if (String.Compare(xmlReader.GetAttribute("Environment"), "x86") == 0)
                                {
                                    envPath = System.Environment.ExpandEnvironmentVariables("%WinDir%\\SysWOW64\\");   // xp x64
                                }
                                else if (String.Compare(xmlReader.GetAttribute("Environment"), "x64") == 0)
                                {
                                    envPath = System.Environment.ExpandEnvironmentVariables("%windir%\\system32\\");  // xp x64
                                }
                                else
                                {
                                    envPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                                }
                            }
                            else
                            {
                                if (String.Compare(xmlReader.GetAttribute("Environment"), "x86") == 0)
                                {
                                    envPath = System.Environment.ExpandEnvironmentVariables("%WinDir%\\SysWOW64\\");    // x64
                                }
                                else if (String.Compare(xmlReader.GetAttribute("Environment"), "x64") == 0)
                                {
                                    // Sysnative is the alias through which a 32-bit process on
                                    // 64-bit Windows reaches the real 64-bit system32 without
                                    // WOW64 redirection; the XP branch uses system32 instead.
                                    envPath = System.Environment.ExpandEnvironmentVariables("%windir%\\Sysnative\\");  // x64
                                }
                                else
                                {
                                    envPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                                }
                            }
                        }
                        else
                        {
                            // On a 32-bit OS both branches give system32, and Environment is
                            // ignored.
                            if (osInfo.Platform.Equals(PlatformID.Win32NT) == true && osInfo.Version.Major.Equals(5) == true && osInfo.Version.Minor.Equals(1) == true)
                            {
                                envPath = System.Environment.ExpandEnvironmentVariables("%windir%\\system32\\");  //-- XP
                            }
                            else
                            {
                                envPath = System.Environment.ExpandEnvironmentVariables("%windir%\\system32\\");  // x86
                            }                         
                        }

                        if (null == xmlReader.GetAttribute("RelativePath") || string.Empty == xmlReader.GetAttribute("RelativePath"))
                        {
                            p.TargetPath = envPath;
                        }
                        else
                        {
                            p.TargetPath = Path.Combine(envPath, xmlReader.GetAttribute("RelativePath"));
                        }
                    }
                    else if (null != xmlReader.GetAttribute("AbsolutePath") && string.Empty != xmlReader.GetAttribute("AbsolutePath"))
                    {
                        p.TargetPath = xmlReader.GetAttribute("AbsolutePath");
                    }
                    else
                    {
                        p.TargetPath = "";
                    }

	                if(!string.IsNullOrEmpty(p.TargetPath)) 
                    {
                        p.PatchDataPath = Path.Combine(PatchDataDirPath, Define.UPDATE_SYS_DIRECTORY);
                        p.BackupPath = Path.Combine(Util.GetAppDataPath(), Define.TEMP_SYSBACKUP_DIRECTORY);
                        p.FileType = "D";                 // Directory   
                        p.eOrderType = Define.ORDER_DIRECTORY_TYPE.SYSTEM;
                        p.IsNew = false;               // 플래그
                        

                        this.PatchInfoList.Add(p);
                        this.SysPatchInfoIdx = PatchInfoList.IndexOf(p);
                    }
                    else
                    {
                        this.eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING;
                        // Ends parsing in the same way as the document branch.
                        break;
                    }
                }
                else if (xmlReader.Name.CompareTo("ETC_INFO") == 0 )
                {
                    // An ETC entry needs all three attributes; partial elements and closing tags,
                    // which carry no attributes, are skipped without touching eResultCode. There
                    // is no index guard, so each complete element adds an entry.
                    if( xmlReader.GetAttribute("AbsolutePath") != null && string.Empty != xmlReader.GetAttribute("AbsolutePath")
                        && xmlReader.GetAttribute("Position") != null && string.Empty != xmlReader.GetAttribute("Position")
                        && xmlReader.GetAttribute("Type") != null && string.Empty != xmlReader.GetAttribute("Type") )
                    {                        
                        PatchInfo p = new PatchInfo();

                        p.TargetPath = xmlReader.GetAttribute("AbsolutePath");

                        // Position names a subfolder under both the ETC patch data folder and the
                        // ETC backup folder; for example, Position cfg ends both paths in cfg.
                        p.PatchDataPath = Path.Combine(PatchDataDirPath, Define.UPDATE_ETC_DIRECTORY, xmlReader.GetAttribute("Position"));
                        p.BackupPath = Path.Combine(Util.GetAppDataPath(), Define.TEMP_ETCBACKUP_DIRECTORY, xmlReader.GetAttribute("Position"));
                        // Type is copied as written, unlike the directory branches, which use D.
                        p.FileType = xmlReader.GetAttribute("Type");                 // Directory 혹은 File
                        p.eOrderType = Define.ORDER_DIRECTORY_TYPE.ETC;
                        if (null == xmlReader.GetAttribute("IsNew") || string.Empty == xmlReader.GetAttribute("IsNew"))
                        {
                            p.IsNew = false;               // 플래그
                        }
                        else
                        {
                            // Only these four spellings mean true; any other text, such as yes,
                            // counts as false.
                            switch( xmlReader.GetAttribute("IsNew") ){
                            case "true":
                            case "TRUE":
                            case "True":
                            case "1":
                                p.IsNew = true;
                                break;

                            case "false":
                            case "FALSE":
                            case "False":
                            case "0":
                            default:
                                p.IsNew = false;
                                break;
                            }
                           
                        }

                        this.PatchInfoList.Add(p);
                    }
                }
            }

            // Reached both at the normal end of the document and after a break, releasing the
            // file.
            xmlReader.Close();

        }
        #endregion

        /// <summary>
        /// PatchInfoLsit에 있는 인덱스 번호를 타입으로 할당
        /// </summary>
        /// <param name="_eDirType"></param>
        /// <returns></returns>
        public PatchInfo GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE _eDirType)
        {
            // Fallback for ETC and any other type is the last entry, or null when the list is
            // empty; that entry need not be an ETC one.
            PatchInfo p = PatchInfoList.LastOrDefault();

            switch (_eDirType)
            {
                case Define.ORDER_DIRECTORY_TYPE.SYSTEM:
                    // An index still at -1 makes the list indexer throw
                    // ArgumentOutOfRangeException, so callers should only ask for directories the
                    // file defined.
                    p = this.PatchInfoList[SysPatchInfoIdx];
                    break;

                case Define.ORDER_DIRECTORY_TYPE.DOCUMENTS:
                    p = this.PatchInfoList[DocPatchInfoIdx];
                    break;

                case Define.ORDER_DIRECTORY_TYPE.HOME:
                    p = this.PatchInfoList[HomePatchInfoIdx];
                    break;

                case Define.ORDER_DIRECTORY_TYPE.ETC:
                    break;
            }

            return p;
        }
    }
}

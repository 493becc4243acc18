using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PribeVex
{
    class InfoData
    {
        // VerInfo.ini 파일에 저장되어 있는 FileType 중 사용자가 가장 마지막으로 Update or Patch 를 수행한 Type.
        // 이 데이터는 매번 갱신 되어야 함.
        // 이 데이터가 갱신되지 않으면 VerInfo.ini 파일만 참조하여 Update or Patch 를 수행하기에 현재 Update/Patch 가 수행중인
        // 프로그램에 대한 정보를 얻을 수 없음.
        public string LastSelectedFileType; // VarInfo.ini 에 저장되는 항목, KIS에 요청 결과 저장.

        // 설치 가능 파일(ex. NTMS.exe) 버전 비교시 예약 정보까지 적용하여 버전 비교를 할 것인지 여부.
        public Boolean ReservedVersionCheck;    // VarInfo.ini 에 저장되는 항목, KIS에 요청(PribeVex.ini) 결과 저장.

        // DRAVEZA 정책 등의 문제로 관련 프로그램(비트디펜더) 이벤트 동작을 중지하고 패치를 수행하기 위해PC 재부팅 후, DRAVEZA 재기동 신호를 받은 상황 확인.
        public Boolean Rebooted;    // VarInfo.ini 에 저장되는 항목, KIS에 요청(PribeVex.ini) 결과 저장.
        // App 재기동을 위한 패치 수행인지 여부(App 재기동을 위한 패치 : 비트디펜더 일시정지를 위한 DRAVEZA 정책 해제 후 패치 수행 및 End Process 및 재부팅 수행)
        public Boolean DoAppPatch;  // VarInfo.ini 에 저장되는 항목, KIS에 요청(PribeVex.ini) 결과 저장.

        // KIS간 관련 프로그램 종료 유무와 재부팅 유무에 대한 정보 공유. 값이 공란일 경우 기존 VarInfo.LastSelectedFileType 과 같은 값 설정.
        public String Args; // AppPatch 시 사용. VarInfo.ini에 저장안됨. KIS에 요청(PribeVex.App 참조) 결과 저장.

        // 사용자(.TMS_UserInfo.catId), 단말별(.TMS_CatId) 사용자 인증을 위한 계정 식별자
        public String CatID; // VarInfo.ini에 저장안됨. KIS에 요청(PribeVex.App 참조) 결과 저장.

        // TMS Log 작성 유무 확인. 
        public Boolean UseLog;  // VarInfo.ini 에 저장되는 항목, KIS에 요청(PribeVex.ini) 결과 저장.

        // VarInfo.ini 파일 저장정보 Get 변수선언
        // Key   : VarInfo.ini에 File File Index ex.'01', '02'...
        // Value : VarInfo.ini 내부에 해당 FileType 에 대한 모든 정보 저장
        public Dictionary<String, PatchTargetInfo> PatchTargetInfos;
         
        //Option 설정 Path
        private String VerInfoPath = "VerInfo.ini"; //버전정보
        private String FileListPath = "FileList.ini"; //확장자 정보


        // Singleton 패턴 적용
        static InfoData instance = null;
        public static InfoData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InfoData();
                }
                return instance;
            }
        }

        // 객체 변수 초기화
        private InfoData()
        {
            // Option Set 읽어오기.
            // PribeVex.exe 와 같은 경로에 저장
            String currentPath = Assembly.GetExecutingAssembly().Location;
            VerInfoPath = Path.Combine(Path.GetDirectoryName(currentPath), VerInfoPath);
            FileListPath = Path.Combine(Path.GetDirectoryName(currentPath), FileListPath);
            // VarInfo.ini 파일 갱신
            LastSelectedFileType = DLLFuntion.GetIniValue("Option", "LAST_SELECTEED_FILE_TYPE", "00", VerInfoPath);
            
            ReservedVersionCheck= String.Compare(DLLFuntion.GetIniValue("Option", "RESERVED_VERSION_CHECK", "False", VerInfoPath), "True") == 0;
            UseLog = String.Compare(DLLFuntion.GetIniValue("Option", "ACTIVATE_LOG", "True", VerInfoPath), "True") == 0;
            Rebooted = String.Compare(DLLFuntion.GetIniValue("Option", "REBOOTED", "False", VerInfoPath), "True") == 0;
            DoAppPatch = String.Compare(DLLFuntion.GetIniValue("Option", "DO_APP_PATCH", "False", VerInfoPath), "True") == 0;
            Args = DLLFuntion.GetIniValue("Option", "ARGS", "", VerInfoPath); // VarInfo.ini 파일에 해당 정보가 하나만 있으므로 Generic Method 만들지 않음.
            // 기존 VarInfo.ini 에 사용자 ID 정보가 없기 때문에 하드 코딩.
            CatID = "00000000  ";

            // PatchTargetInfo 갱신
            PatchTargetInfos = new Dictionary<String, PatchTargetInfo>();
            List<String> fileTypes;
            DLLFuntion.GetIniFileTypes(out fileTypes, FileListPath);

            if (fileTypes != null && 0 < fileTypes.Count)
            {
                foreach (var _FileType in fileTypes)
                {
                    LoadTargetAppInfo(_FileType);
                }
            }
        }


        // Singleton 객체에서 사용자가 선택한 Type 에 대한 Info 정보를 반환한다.
        public PatchTargetInfo GetSelectedTargetInfo()
        {
            // 구조 변경에 따라, 사용자가 최근 UP 한 파일의 TargetInfo만을 갖도록 정의.
            PatchTargetInfo targetInfo;
            PatchTargetInfos.TryGetValue(LastSelectedFileType, out targetInfo);
            return targetInfo;
        }

        // SelectedType 에 해당하는 targetInfo의 Element Value반환.
        public String GetSelectedTargetElement(String _ElemKey)
        {
            return GetSelectedTargetInfo().GetElement(_ElemKey);
        }
        public void SetSelectedTargetElement(String _ElemKey, String _ElemVal) {
            PatchTargetInfo targetInfo;
            if (PatchTargetInfos.TryGetValue(LastSelectedFileType, out targetInfo) && targetInfo != null) {
                targetInfo.SetElement(_ElemKey, _ElemVal);
            }
        }
        // LoadTargetAppInfo
        // 인덱스에 해당하는 파일타입의 정보를 VarInfo.ini & FileList.ini 파일에서 읽어와 PatchTargetInfos에 저장한다.
        public void LoadTargetAppInfo(String _TargetFileType)
        {
            if (_TargetFileType.Equals(String.Empty) || _TargetFileType.Equals("Option")) return;
            String FILE_NAME = DLLFuntion.GetIniValue(_TargetFileType, "FILE_NAME", "", FileListPath);

            String FILE_INDEX = DLLFuntion.GetIniValue(_TargetFileType, "FILE_INDEX", "", FileListPath);


            // PatchTargetInfo (VarInfo.ini 정보)
            PatchTargetInfo TargetInfo = new PatchTargetInfo(FILE_INDEX //FILE_INDEX => KIS로 부터 받아옴.
                , FILE_NAME
                , FILE_INDEX.Equals(Define.TOOL_TYPE) ? Properties.Settings.Default.FILE_SERIAL : DLLFuntion.GetIniValue(_TargetFileType, "FILE_SERIAL", "000000", VerInfoPath)
                , DLLFuntion.GetIniValue(_TargetFileType, "FILE_VERSION", "0000", VerInfoPath)
                , DLLFuntion.GetIniValue(_TargetFileType, "CHECK_SERIAL", "000000", VerInfoPath)
                , DLLFuntion.GetIniValue(_TargetFileType, "PREV_FILE_SERIAL", "000000", VerInfoPath)
                , DLLFuntion.GetIniValue(_TargetFileType, "PREV_FILE_VERSION", "0000", VerInfoPath));
            
            if (FILE_INDEX.Equals(String.Empty)) return;
            PatchTargetInfos.Add(FILE_INDEX, TargetInfo);
        }

        public void SaveOptionSet()
        {
            DLLFuntion.SetIniValue("Option", "LAST_SELECTEED_FILE_TYPE", this.LastSelectedFileType, VerInfoPath);
            DLLFuntion.SetIniValue("Option", "RESERVED_VERSION_CHECK", Convert.ToString(this.ReservedVersionCheck), VerInfoPath);
            DLLFuntion.SetIniValue("Option", "ACTIVATE_LOG", Convert.ToString(this.UseLog), VerInfoPath);
            DLLFuntion.SetIniValue("Option", "REBOOTED", Convert.ToString(this.Rebooted), VerInfoPath);
            DLLFuntion.SetIniValue("Option", "DO_APP_PATCH", Convert.ToString(this.DoAppPatch), VerInfoPath);
            DLLFuntion.SetIniValue("Option", "ARGS", this.Args, VerInfoPath);          
            SaveFilesSet(LastSelectedFileType);
        }
        public void SaveOptionSet_REBOOTED()
        {
            DLLFuntion.SetIniValue("Option", "REBOOTED", Convert.ToString(this.Rebooted), VerInfoPath);
        }

        public void SaveFilesSet(String _TargetFileType="")
        {
            if (_TargetFileType.Equals(""))
            {
                foreach (var eltTargetInfo in PatchTargetInfos)
                {
                    _SaveFileSet(eltTargetInfo.Key);
                }
            }
            else
            {
                _SaveFileSet(_TargetFileType);
            }
        }
        
        // 파일이 있는지 확인 후, 저장(덮어쓰기 방식 저장임.)
        // FILE_INDEX와 FILE_NAME은 FileList에서 가져오는 항목이기 때문에 쓸데없이 저장하지 않음.(VerInfo에서 [Option] Section을 제외한 항목은 전부 TargetInfo 정보임.)
        private void _SaveFileSet(String _TargetFileType)
        {
            PatchTargetInfo targetInfo;
            if (PatchTargetInfos.TryGetValue(_TargetFileType, out targetInfo) && targetInfo != null) {
                Dictionary<String, String> targetInfoAllElements;
                targetInfo.GetAllElements(out targetInfoAllElements);
                if (targetInfoAllElements != null) {
                    foreach (var _eltElem in targetInfoAllElements) {
                        if (!_eltElem.Key.Equals("FILE_INDEX") && !_eltElem.Key.Equals("FILE_NAME")) {
                            DLLFuntion.SetIniValue(_TargetFileType, _eltElem.Key, _eltElem.Value, VerInfoPath);
                        }
                    }
                }
            }
        }
        
        // 설치 GUI 프로그램을 통해 얻은 Update/Patch를 수행하고자 하는 파일에 대한 값을 Agent 구동을 위한 인자값과 VarInfo.ini에 반영한다.
        public Boolean ApplyArgsToVarInfo(String _Args)
        {
            Boolean isSucceed = true;
            try
            {
                // String.Split을 이용해서 인자값 분석. (ex. MD5_VALUE="1db5859f058ab88e85522dc496791c5d",FILE_INDEX="21",FILE_SERIAL="120330",FILE_VERSION="2075",TARGET_DIR_PATH="C:\\Program Files\\AhnLab\\V3Lite40"

                String[] tokens_in_comma = _Args.Split(',');
                foreach (String _subArg in tokens_in_comma)
                {
                    // ["File_INDEX", "01"]
                    String ArgName = _subArg.Split('=')[0];
                    // ["FILE_INDEX": "a", "FILE_VERSION": "1010", "FILE_SERIAL": "151201"]
                    String ArgVal = _subArg.Split('=')[1].Trim('"');
                    switch (ArgName)
                    {
                        // 구조 변경에 따라 PribeVex.exe 에서 넘어오는 TargetType과 Agent 전역 변수 값을 바로 갱신하지 않고,
                        // 실제 패치가 수행 되는 시점에 실행 되는 Agent에 대한 인자값으로 설정.
                        case "FILE_INDEX":
                            {
                                if (PatchTargetInfos.ContainsKey(ArgVal)) LastSelectedFileType = ArgVal;  // VarInfo.ini 에 저장되는 항목, KIS에 요청 결과 저장.
                                else { isSucceed = false;  continue; }                                 // TargetType key의 value가 없을 경우,(ex. 11)
                                break;
                            }
                        case "CAT_ID": CatID = ArgVal; break;                                       // VarInfo.ini 에 저장되는 항목, KIS에 요청 결과 저장.
                        case "FILE_SERIAL":
                        case "FILE_VERSION":
                        case "TARGET_DIR_PATH":
                            {
                                // After an unknown FILE_INDEX the values are dropped, not written onto the previously selected target.
                                if (isSucceed) PatchTargetInfos[LastSelectedFileType].SetElement(ArgName, ArgVal);
                                break;
                            }
                        default: break;
                    }
                }
                SaveOptionSet();
            }
            catch (Exception e)
            {
                isSucceed = false;
                Util.AgentLogPrint(e.ToString());
            }
            return isSucceed;
        }
        public String MakeArgsByVarInfo() // TargetFilePath 제외.
        {
            String _Args = "";
            int EltCount = 0;
            Dictionary<String, String> targetInfo;
            PatchTargetInfos[LastSelectedFileType].GetAllElements(out targetInfo);
            foreach (KeyValuePair<String, String> _eltElem in targetInfo)
            {
                if (0 != EltCount && !_eltElem.Key.Equals("TARGET_DIR_PATH"))
                {
                    _Args = String.Format("{0}{1}", _Args, ",");
                }
                if (!_eltElem.Key.Equals("TARGET_DIR_PATH"))
                {
                    _Args = String.Format("{0}{1}={2}", _Args, _eltElem.Key, "\"" + _eltElem.Value + "\"");
                    EltCount++;
                }
            }
            return _Args;
        }
        // Agent의 Environment.GetCommandLineArgs 값이 그대로 넘어 왔는지 확인, 아닐 경우 VarInfo.ini를 이용해 Args 재생성.
        public void SetArgs(Boolean _DoAppPatch)
        {
            this.DoAppPatch = _DoAppPatch;
            if (DoAppPatch)
            {
                // Agent 구동인자 파람에 사용.
                String[] args = Environment.GetCommandLineArgs();
                if (1 < args.Length) Args = args[1]; // Update_DravezaAgent FILE_INDEX%%SERIAL%%VERSION%%TARGET_DIR_PATH / 프로세스 시작에 대한 설명서에 의한
                else Args = this.MakeArgsByVarInfo();
            }
        }
    }
}

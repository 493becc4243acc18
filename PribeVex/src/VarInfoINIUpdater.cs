/*
 * Reads FileList.ini from the home update folder of a patch data folder into a map from FILE_INDEX
 * to FILE_NAME. ApplyVarInfoUpdateDatas then registers each index not yet known in the InfoData
 * patch target table with zeroed serials and versions, and saves the option and file sets. Call
 * order is constructor, check eResultCode, apply, then Dispose, which empties and drops the map.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PribeVex
{
    class VarInfoINIUpdater : IDisposable
    {

        #region 멤버
        public Define.E_RESULT_CODE eResultCode { get; set; }
        public string rootPath { get; set; }

        private string filePath = "FileList.ini";
        
        #endregion
        #region 초기화
        /// <summary>
        /// 패치에 필요한 경로를 FileList.ini에서 읽어서 DefaultItemList를 작성
        /// </summary>
        public VarInfoINIUpdater(string PatchDataDirPath)
        {             
            this.rootPath = PatchDataDirPath;
            this.filePath = Path.Combine(PatchDataDirPath, Define.UPDATE_HOM_DIRECTORY, this.filePath);
            // 목록은 파일이 없어도 비어 있는 채로 만든다 (적용과 Dispose 가 사용).
            DefaultItemList = new Dictionary<string, string>();


            // The missing-file case reuses the ParsingInfo.xml error code and leaves the map
            // empty, so applying adds nothing.
            if (!File.Exists(filePath))
            {
                eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND;
                return;
            }


            List<string> applicationList;

            DLLFuntion.GetIniFileTypes(out applicationList, filePath);

            // A null group list is reported as a load failure; an empty one counts as success with
            // no entries.
            if (null != applicationList)
            {
                foreach (string group in applicationList)
                {
                    string fileKey = DLLFuntion.GetIniValue(group, "FILE_INDEX", "", filePath);
                    string value = DLLFuntion.GetIniValue(group, "FILE_NAME", "", filePath);

                    // Groups missing either value are skipped; a FILE_INDEX repeated across groups
                    // makes Dictionary.Add throw ArgumentException.
                    if (!string.IsNullOrEmpty(fileKey) && !string.IsNullOrEmpty(value))
                    {
                        DefaultItemList.Add(fileKey, value);
                    }
                }
                this.eResultCode = Define.E_RESULT_CODE.E_RC_SUCCESS;
            }
            else
            {
                this.eResultCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_CANT_LOAD;
            }

        }
        #endregion

        /// <summary>
        /// Files.Set 에 옵션 및 파일정보를 입력
        /// </summary>
        /// <returns></returns>
        public Define.E_RESULT_CODE ApplyVarInfoUpdateDatas()
        {
            // Existing targets are left untouched, so only new indexes get the zeroed serial and
            // version fields; both sets are saved even when nothing was added, and the result is
            // always success. Calling this after Dispose fails because the map is then null.
            foreach (var item in DefaultItemList)
            {
                // Files.Set 기준으로 정보를 입력한다.
                if (false == InfoData.Instance.PatchTargetInfos.ContainsKey(item.Key))
                {
                    PatchTargetInfo target = new PatchTargetInfo();
                    InfoData.Instance.PatchTargetInfos.Add(item.Key, target);
                    target.SetElement("FILE_INDEX", item.Key);
                    target.SetElement("FILE_NAME", item.Value);
                    target.SetElement("FILE_SERIAL", "000000");
                    target.SetElement("FILE_VERSION", "0000");
                    target.SetElement("CHECK_SERIAL", "000000");
                    target.SetElement("PREV_FILE_SERIAL", "000000");
                    target.SetElement("PREV_FILE_VERSION", "0000");
                }
            }

            InfoData.Instance.SaveOptionSet();
            InfoData.Instance.SaveFilesSet("");            

            return Define.E_RESULT_CODE.E_RC_SUCCESS;
        } 
  

        #region IDisposable 멤버
        #region 멤버
        private Dictionary<string, string> DefaultItemList;
        #endregion

        #region 모듈화
        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only the disposing path releases the map, and disposedValue makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DefaultItemList.Clear();                    
                    DefaultItemList = null;
                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// This is an explicit implementation, so callers reach it through IDisposable, for example
        /// with a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
        #endregion
        #endregion
    }
}

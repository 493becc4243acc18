namespace PribeVex
{
    /// <summary>
    /// 1개의 파일 또는 Directory정보를 담은 구조체 같은 Class
    /// </summary>
    public class PatchInfo
    {
        /// <summary>
        /// Starts as UNDEFINED, so a PatchInfo whose order type is never assigned keeps that value.
        /// </summary>
        public Define.ORDER_DIRECTORY_TYPE eOrderType = Define.ORDER_DIRECTORY_TYPE.UNDEFINED;
        /// <summary>
        /// 배포용 데이터경로
        /// </summary>
        public string PatchDataPath = "";// 경로 (SVR)
        /// <summary>
        /// 적용 타겟의 경로
        /// </summary>
        public string TargetPath = "";// 적용하려는 타겟경로
        /// <summary>
        /// 백업경로 항상 절대경로를 요한다.(CLT)
        /// </summary>
        public string BackupPath = ""; // 항상 절대경로다.
        /// <summary>
        /// 배포타입
        /// </summary>
        public string FileType = "";
        /// <summary>
        /// 디렉토리가 처음생성되어야 하는지(Target Path를 없는 경로로 잡는 경우) : true / 생성되는경로가 아닌 경로인 경우 : false
        /// </summary>
        public bool IsNew = true;
        #region 선언  및 정의
        /// <summary>
        /// Leaves every path and FileType empty and IsNew true until the caller assigns them.
        /// </summary>
        public PatchInfo() { }
        #endregion
    }
}

/*
 * Runs backup, patch, dummy-delete, dummy-revert and rollback steps for a mod target over the
 * PatchInfo entries of the shared ParsingInfoMgr. Entries with FileType "D" are treated as
 * directories and "F" as files. The constructor can point every entry at one directory taken from
 * the selected target's TARGET_DIR_PATH. There is no FILE_INDEX / process check here, so Do_Patch
 * returns success after all copies, Make_BackUp does no renaming, and Rollback restores from
 * backups without a dummy-revert branch.
 */
using System;
using System.IO;

namespace PribeVex
{
    class DataParsingWorkForMod : DataParsingWorkBase
    {
        /// <summary>
        /// Holds the PatchInfoList position of the most recent entry a step failed on; every
        /// failure path sets it with IndexOf.
        /// </summary>
        int nStopedIndex = 0;

        /// <summary>
        /// When TARGET_DIR_PATH is non-empty, it overwrites TargetPath on every entry of the
        /// manager passed in, so all later backup, patch and restore steps use that one path. A
        /// null or empty value leaves the loaded paths unchanged.
        /// </summary>
        public DataParsingWorkForMod(ParsingInfoMgr _ParsingInfoMgr)
            : base(_ParsingInfoMgr)
        {
            string targetDir = InfoData.Instance.GetSelectedTargetElement("TARGET_DIR_PATH");
            if (false == string.IsNullOrEmpty(targetDir))
            {
                foreach(PatchInfo patchInfo in _ParsingInfoMgr.PatchInfoList)
                {
                    patchInfo.TargetPath = targetDir;
                }
            }
        }

        /// <summary>
        /// A false result from DeleteDummyFiles is recorded and the loop continues. An exception is
        /// logged and returns E_RC_P_ERROR_DELETE_DUMMY at once, without visiting later entries.
        /// </summary>
        public override Define.E_RESULT_CODE DeleteDummys()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("parsingProcess_DeleteDummys");

            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                try
                {
                    if (!DeleteDummyFiles(patchInfo.TargetPath, (0 == patchInfo.FileType.CompareTo("D"))))
                    {
                        nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                        ret = Define.E_RESULT_CODE.E_RC_P_ERROR_DELETE_DUMMY;
                        Util.AgentLogPrint(string.Format("Error occured in DeleteDummyFiles! Path : {0}", patchInfo.TargetPath));
                    }
                }
                catch (Exception e)
                {
                    Util.AgentLogPrint(e.Message);
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_DELETE_DUMMY;
                    Util.AgentLogPrint(string.Format("Error occured in DeleteDummyFiles! Path : {0}", patchInfo.TargetPath));
                    return ret;
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies each entry's PatchDataPath onto TargetPath in list order and returns at the first
        /// missing non-new source or failed copy. After a complete loop it returns E_RC_SUCCESS
        /// with no further check.
        /// </summary>
        public override Define.E_RESULT_CODE Do_Patch()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                bool bExists = false;
                if (0 == patchInfo.FileType.CompareTo("D"))
                {
                    // in case of Directory
                    bExists = Directory.Exists(patchInfo.PatchDataPath);
                }
                else if (0 == patchInfo.FileType.CompareTo("F"))
                {
                    // In case of File
                    bExists = File.Exists(patchInfo.PatchDataPath);
                }

                // IsNew entries may lack a source and still reach the copy. A FileType other than
                // "D" or "F" counts as missing.
                if (false == bExists && false == patchInfo.IsNew)
                {
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    Util.AgentLogPrint(string.Format("E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING : {0}", patchInfo.PatchDataPath));
                    return Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING;
                }

                try
                {
                    if (0 == patchInfo.FileType.CompareTo("D"))
                    {
                        // in case of Directory
                        Util.DirectoryCopy(patchInfo.PatchDataPath, patchInfo.TargetPath, true);
                    }
                    else if (0 == patchInfo.FileType.CompareTo("F"))
                    {
                        // In case of File
                        Util.PatchFileCopy(patchInfo.PatchDataPath, patchInfo.TargetPath, patchInfo.IsNew);
                    }
                }
                catch (Exception e)
                {
                    // Earlier entries remain patched when this returns, and the code tells
                    // Rollback which failure happened.
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    Util.AgentLogPrint(string.Format("E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL : {0} -> {1}" + Environment.NewLine + "{2}", patchInfo.PatchDataPath, patchInfo.TargetPath, e.Message));
                    return Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL;
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies each non-new entry's TargetPath to BackupPath and stops at the first copy that
        /// throws, returning E_RC_P_ERROR_MAKE_BACKUP.
        /// </summary>
        public override Define.E_RESULT_CODE Make_BackUp()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("DataParsingWorkForMod::Make_BackUp");

            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                if (false == patchInfo.IsNew)
                {
                    bool bExists = false;

                    if (0 == patchInfo.FileType.CompareTo("D"))
                    {
                        // in case of Directory
                        bExists = Directory.Exists(patchInfo.TargetPath);
                    }
                    else if (0 == patchInfo.FileType.CompareTo("F"))
                    {
                        // In case of File
                        bExists = File.Exists(patchInfo.TargetPath);
                    }

                    // A missing target is logged and recorded in nStopedIndex but does not change
                    // ret. A missing directory is created, and the backup copy below still runs on
                    // it.
                    if (false == bExists)
                    {
                        nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                        Util.AgentLogPrint(string.Format("E_RC_P_ERROR_ORIGINAL_DIR_NOT_FOUND : {0}", patchInfo.TargetPath));

                        if (0 == patchInfo.FileType.CompareTo("D"))
                        {
                            Directory.CreateDirectory(patchInfo.TargetPath);
                        }
                    }

                    try
                    {
                        // For MC_ORDER_TYPE_CHECK_FILE directories the copy goes through
                        // Util.CompareAndDirectoryCopy, with PatchDataPath as an extra argument.
                        // Other directories use Util.DirectoryCopy.
                        if (0 == patchInfo.FileType.CompareTo("D"))
                        {
                            // in case of Directory
                            if (patchInfo.eOrderType == Define.ORDER_TYPE.MC_ORDER_TYPE_CHECK_FILE)
                            {
                                Util.CompareAndDirectoryCopy(patchInfo.TargetPath, patchInfo.BackupPath, true, patchInfo.PatchDataPath);
                            }
                            else
                            {
                                Util.DirectoryCopy(patchInfo.TargetPath, patchInfo.BackupPath, true);
                            }
                        }
                        else if (0 == patchInfo.FileType.CompareTo("F"))
                        {
                            // In case of File
                            if (File.Exists(patchInfo.TargetPath))
                            {
                                // Reached only when TargetPath exists. File entries found missing
                                // above fall through with no backup and no error.
                                Util.PatchFileCopy(patchInfo.TargetPath, patchInfo.BackupPath, true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception message is logged before the backup path, so both reach
                        // the agent log.
                        Util.AgentLogPrint(e.Message);
                        nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                        Util.AgentLogPrint(string.Format("E_RC_P_ERROR_MAKE_BACKUP : {0}", patchInfo.BackupPath));
                        ret = Define.E_RESULT_CODE.E_RC_P_ERROR_MAKE_BACKUP;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Stops at the first non-new entry whose RevertDummyFiles call returns false or throws,
        /// and both cases give E_RC_P_ERROR_REVERT_DUMMY.
        /// </summary>
        public override Define.E_RESULT_CODE RevertDummyData()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("parsingProcess_RevertDummyData");
            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                try
                {
                    if ((false == patchInfo.IsNew) &&
                        (false == RevertDummyFiles(patchInfo.TargetPath, patchInfo.PatchDataPath, (0 == patchInfo.FileType.CompareTo("D")))))
                    {
                        nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                        ret = Define.E_RESULT_CODE.E_RC_P_ERROR_REVERT_DUMMY;
                        Util.AgentLogPrint(string.Format("Error occured in parsingProcess_RevertDummyData! Path : {0}", patchInfo.TargetPath));
                        break;
                    }
                }
                catch (Exception e)
                {
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_REVERT_DUMMY;
                    Util.AgentLogPrint(string.Format("Error occured in parsingProcess_RevertDummyData! : {0}", e.ToString()));
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Restores every non-new entry from BackupPath to TargetPath and continues past failures.
        /// Example: with E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING, a failed restore gives
        /// E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING. A later missing backup then
        /// matches neither case and becomes E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION.
        /// </summary>
        public override Define.E_RESULT_CODE Rollback(Define.E_RESULT_CODE ePatchResult)
        {
            Define.E_RESULT_CODE ret = ePatchResult;
            Util.AgentLogPrint("parsingProcess_Rollback");
            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                if (false == patchInfo.IsNew)
                {
                    // A FileType other than "D" or "F" leaves bExists false and is treated as a
                    // missing backup.
                    bool bExists = false;

                    if (0 == patchInfo.FileType.CompareTo("D"))
                    {
                        // in case of Directory
                        bExists = Directory.Exists(patchInfo.BackupPath);
                    }
                    else if (0 == patchInfo.FileType.CompareTo("F"))
                    {
                        // In case of File
                        bExists = File.Exists(patchInfo.BackupPath);
                    }

                    // ret starts as the patch error, so a full restore still reports it, and a
                    // missing backup or failed restore turns it into the matching rollback code.
                    // The final code reflects the last failing entry.
                    if (false == bExists)
                    {
                        if (ret == Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL)
                        {
                            ret = Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL;
                        }
                        else if (ret == Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING)
                        {
                            ret = Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING;
                        }
                        else
                        {
                            ret = Define.E_RESULT_CODE.E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION;
                        }
                    }
                    else
                    {
                        try
                        {
                            if (0 == patchInfo.FileType.CompareTo("D"))
                            {
                                // in case of Directory
                                Util.DirectoryCopy(patchInfo.BackupPath, patchInfo.TargetPath, true);
                            }
                            else if (0 == patchInfo.FileType.CompareTo("F"))
                            {
                                // In case of File
                                Util.PatchFileCopy(patchInfo.BackupPath, patchInfo.TargetPath, false);
                            }
                        }
                        catch (Exception e)
                        {
                            if (ret == Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL)
                            {
                                ret = Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_COPY_PATCH_TO_ORIGINAL;
                            }
                            else if (ret == Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING)
                            {
                                ret = Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING;
                            }
                            else
                            {
                                // Any other current ret, including E_RC_SUCCESS or a code set by
                                // an earlier entry, lands here.
                                ret = Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_PATCH_DIR_OR_FILE_MISSING;
                            }
                            // The logged code is the one just assigned, so the log shows the
                            // combined rollback code, not the incoming patch result.
                            Util.AgentLogPrint(string.Format("Err : Rollback {0} : {1}", ret.ToString(), e.Message));
                        }
                    }
                }
            }

            return ret;
        }
    }
}

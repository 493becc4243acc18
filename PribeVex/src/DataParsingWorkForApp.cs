/*
 * Runs the patch steps for an app target over the PatchInfo entries in the shared ParsingInfoMgr
 * list. Make_BackUp copies existing targets to their backup paths, Do_Patch copies patch data onto
 * the targets, and Rollback copies backups back after a failure. Entries with FileType "D" are
 * handled as directories and "F" as files, and IsNew entries are skipped by backup, rename, revert
 * and rollback. When FILE_INDEX equals Define.TOOL_TYPE or Util.isProcess is true for FILE_NAME,
 * backup also renames originals, Do_Patch reports E_RC_P_ERROR_REBOOTING_NOW, and Rollback reverts
 * dummy data instead of restoring backups.
 */
using System;
using System.IO;

namespace PribeVex
{
    /// <summary>
    /// DeleteDummyFiles, RevertDummyFiles and RenameWorkFunc come from DataParsingWorkBase, and
    /// each is passed a flag that is true when the entry's FileType compares equal to "D".
    /// </summary>
    class DataParsingWorkForApp : DataParsingWorkBase
    {
        /// <summary>
        /// Holds the PatchInfoList position of the most recent entry a step failed on; every
        /// failure path sets it with IndexOf, and it starts at 0.
        /// </summary>
        int nStopedIndex = 0;

        public DataParsingWorkForApp(ParsingInfoMgr _ParsingInfoMgr)
            : base(_ParsingInfoMgr)
        {
        }

        /// <summary>
        /// Calls DeleteDummyFiles for every entry, directories and files alike, and keeps going
        /// after a false result. Once any entry fails, ret stays E_RC_P_ERROR_DELETE_DUMMY and
        /// nStopedIndex ends at the last failing entry. An exception from DeleteDummyFiles is not
        /// caught here and leaves the method.
        /// </summary>
        public override Define.E_RESULT_CODE DeleteDummys()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("parsingProcess_DeleteDummys");

            foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
            {
                // The flag is true only for "D" entries, so "F" entries and any other type are
                // passed as false.
                if (!DeleteDummyFiles(patchInfo.TargetPath, (0 == patchInfo.FileType.CompareTo("D"))))
                {
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_DELETE_DUMMY;
                    Util.AgentLogPrint(string.Format("Error occured in DeleteDummyFiles! Path : {0}", patchInfo.TargetPath));
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies each entry's PatchDataPath onto its TargetPath in list order and returns at the
        /// first missing source or failed copy, so earlier entries remain patched. These two
        /// failure codes are the ones Rollback turns into combined rollback codes.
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

                // A missing source is tolerated for IsNew entries, which still go on to the copy.
                // A FileType other than "D" or "F" leaves bExists false, so such an entry stops
                // patching here unless it is IsNew.
                if (false == bExists && false == patchInfo.IsNew)
                {
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    Util.AgentLogPrint(string.Format("E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING : {0}", patchInfo.PatchDataPath));
                    return Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING;
                }

                try
                {
                    // For file entries, IsNew is passed to Util.PatchFileCopy as its third
                    // argument.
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
                    // The exception is logged with source, target and message, and the remaining
                    // entries are not attempted.
                    nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                    Util.AgentLogPrint(string.Format("E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL : {0} -> {1}" + Environment.NewLine + "{2}", patchInfo.PatchDataPath, patchInfo.TargetPath, e.Message));
                    return Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL;
                }
            }

            // Evaluated only after every entry was copied. If FILE_INDEX equals Define.TOOL_TYPE
            // or Util.isProcess returns true for FILE_NAME, the caller gets
            // E_RC_P_ERROR_REBOOTING_NOW instead of E_RC_SUCCESS. Make_BackUp and Rollback use the
            // same test.
            if (0 == InfoData.Instance.GetSelectedTargetElement("FILE_INDEX").CompareTo(Define.TOOL_TYPE) ||
                true == Util.isProcess(InfoData.Instance.GetSelectedTargetElement("FILE_NAME")))
            {
                ret = Define.E_RESULT_CODE.E_RC_P_ERROR_REBOOTING_NOW;
            }

            return ret;
        }

        /// <summary>
        /// Copies each non-new entry's current TargetPath to its BackupPath and stops at the first
        /// copy that throws, returning E_RC_P_ERROR_MAKE_BACKUP. A missing directory target is
        /// created empty and not backed up, and a missing file target is skipped without error.
        /// </summary>
        public override Define.E_RESULT_CODE Make_BackUp()
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;

            Util.AgentLogPrint("DataParsingWorkForApp::Make_BackUp");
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

                    // Directory.CreateDirectory sits outside the try, so an exception from it
                    // leaves the method instead of producing E_RC_P_ERROR_MAKE_BACKUP.
                    if (false == bExists)
                    {
                        if (0 == patchInfo.FileType.CompareTo("D"))
                        {
                            Directory.CreateDirectory(patchInfo.TargetPath);
                        }
                    }
                    else
                    {
                        try
                        {
                            // For MC_ORDER_TYPE_CHECK_FILE directories the backup goes through
                            // Util.CompareAndDirectoryCopy, with PatchDataPath as an extra
                            // argument. Other directories use Util.DirectoryCopy.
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
                                    Util.PatchFileCopy(patchInfo.TargetPath, patchInfo.BackupPath, true);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            nStopedIndex = parsingInfoMgr.PatchInfoList.IndexOf(patchInfo);
                            Util.AgentLogPrint(string.Format("E_RC_P_ERROR_MAKE_BACKUP : {0}", patchInfo.BackupPath));
                            ret = Define.E_RESULT_CODE.E_RC_P_ERROR_MAKE_BACKUP;
                            break;
                        }
                    }
                }
            }

            // Renaming runs only after every backup succeeded and only under the FILE_INDEX /
            // isProcess test. Its result replaces ret, so a rename failure is reported as
            // E_RC_P_ERROR_PATH_RENAME.
            if (Define.E_RESULT_CODE.E_RC_SUCCESS == ret)
            {
                if (0 == InfoData.Instance.GetSelectedTargetElement("FILE_INDEX").CompareTo(Define.TOOL_TYPE) ||
                    true == Util.isProcess(InfoData.Instance.GetSelectedTargetElement("FILE_NAME")))
                {
                    ret = RenameOriginalData(parsingInfoMgr);
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls RevertDummyFiles with target and patch paths for each non-new entry. It stops at
        /// the first entry that returns false or throws, and both cases give
        /// E_RC_P_ERROR_REVERT_DUMMY. Rollback calls this in the FILE_INDEX / isProcess case.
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
        /// Starts from the patch result passed in. When the FILE_INDEX / isProcess test fails, it
        /// copies each non-new entry's BackupPath back over TargetPath and does not stop on
        /// failure. Example: with E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL and one missing backup, the
        /// result is E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL. A second missing
        /// backup then matches neither case and gives E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION.
        /// </summary>
        public override Define.E_RESULT_CODE Rollback(Define.E_RESULT_CODE ePatchResult)
        {
            Define.E_RESULT_CODE ret = ePatchResult;

            // No backups are copied back in this branch; only RevertDummyData runs.
            if (0 == InfoData.Instance.GetSelectedTargetElement("FILE_INDEX").CompareTo(Define.TOOL_TYPE) ||
                    true == Util.isProcess(InfoData.Instance.GetSelectedTargetElement("FILE_NAME")))
            {
                // A revert that succeeds still reports the patch error.
                if (Define.E_RESULT_CODE.E_RC_SUCCESS != RevertDummyData())
                {
                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_REVERT_DUMMY;
                }
            }
            else
            {
                Util.AgentLogPrint("parsingProcess_Rollback");
                foreach (PatchInfo patchInfo in parsingInfoMgr.PatchInfoList)
                {
                    if (false == patchInfo.IsNew)
                    {
                        // A FileType other than "D" or "F" leaves bExists false and is treated as
                        // a missing backup.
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

                        if (false == bExists)
                        {
                            // ret starts as the patch error, so a full restore still reports it,
                            // and a missing backup turns it into the matching rollback code. A
                            // later entry's result can replace an earlier one.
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
                                // The restore failure is mapped from the current ret, then logged,
                                // and the loop moves on to the next entry.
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
                                    // Any other current ret, including E_RC_SUCCESS or a code set
                                    // by an earlier entry, lands here.
                                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_PATCH_DIR_OR_FILE_MISSING;
                                }
                                Util.AgentLogPrint(string.Format("Err : Rollback {0} : {1}", ret.ToString(), e.Message));
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls RenameWorkFunc for each non-new entry of the manager passed in, which need not be
        /// parsingInfoMgr. It stops at the first false result or exception with
        /// E_RC_P_ERROR_PATH_RENAME. Make_BackUp passes its own parsingInfoMgr after all backups
        /// succeed.
        /// </summary>
        public Define.E_RESULT_CODE RenameOriginalData(ParsingInfoMgr _ParsingInfoManager)
        {
            Define.E_RESULT_CODE ret = Define.E_RESULT_CODE.E_RC_SUCCESS;
            Util.AgentLogPrint("parsingProcess_RenameOriginalData");
            foreach (PatchInfo patchInfo in _ParsingInfoManager.PatchInfoList)
            {
                try
                {
                    if ((false == patchInfo.IsNew) &&
                        (false == RenameWorkFunc(patchInfo.TargetPath, patchInfo.PatchDataPath, (0 == patchInfo.FileType.CompareTo("D")))))
                    {
                        nStopedIndex = _ParsingInfoManager.PatchInfoList.IndexOf(patchInfo);
                        ret = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_RENAME;
                        Util.AgentLogPrint(string.Format("Error occured in parsingProcess_RenameOriginalData! Path : {0}", patchInfo.TargetPath));
                        break;
                    }
                }
                catch (Exception e)
                {
                    nStopedIndex = _ParsingInfoManager.PatchInfoList.IndexOf(patchInfo);
                    ret = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_RENAME;
                    Util.AgentLogPrint(string.Format("Error occured in parsingProcess_RenameOriginalData! : {0}", e.ToString()));
                    break;
                }
            }

            return ret;
        }
    }
}

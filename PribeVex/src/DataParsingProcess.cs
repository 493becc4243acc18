/*
 * Applies one update package on a BackgroundWorker thread. The constructor resolves the package
 * path under the app data folder, loads its parsing info and prepares an INI updater. DoWork then
 * picks an app or module worker by parsing type. After a reboot, only the leftover dummy files are
 * deleted. Otherwise a dialog must report the target as ready, and backup and patch run in that
 * order. Every path past the parsing-info check ends in parsingProcess_Concluding, which cleans
 * up, registers OCX modules, or rolls back depending on the result code kept in eResCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace PribeVex
{
	class DataParsingProcess : BackgroundWorker
	{
		private String updateFilePath;
		public ParsingInfoMgr ParsingInfoManager = null;

		private VarInfoINIUpdater cVarInfoINIUpdater = null;
		/// <summary>
		/// Set on the worker thread during DoWork; read it through GetResCode once the worker has
		/// finished.
		/// </summary>
		private Define.E_RESULT_CODE eResCode;
		private DataParsingWorkBase workingClass = null;

		public Define.E_RESULT_CODE GetResCode()
		{
			return eResCode;
		}

		public DataParsingProcess(String FilePath)
		{
			DoWork += new DoWorkEventHandler(parsingProcess_DoWork);
			// FilePath is taken as relative to the app data folder.
			updateFilePath = Path.Combine(Util.GetAppDataPath(), FilePath);
			ParsingInfoManager = new ParsingInfoMgr(updateFilePath);

			cVarInfoINIUpdater = new VarInfoINIUpdater(updateFilePath);
		}

		#region DataParsForDoWork
		private void parsingProcess_DoWork(object sender, DoWorkEventArgs e)
		{
			// A failed parsing-info load returns before Concluding, so no cleanup, rollback or OCX
			// registration runs.
			eResCode = ParsingInfoManager.eResultCode;
			if (eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
			{
				return;
			}

			switch (ParsingInfoManager.parsingType)
			{
				case Define.ParsingType.PTE_APP:
					workingClass = new DataParsingWorkForApp(ParsingInfoManager);
					break;
				case Define.ParsingType.PTE_MOD:
					workingClass = new DataParsingWorkForMod(ParsingInfoManager);
					break;
				// workingClass stays null here. This is harmless because Concluding does nothing
				// for this code.
				default:
					{
						eResCode = Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_UNDEFINED_PARSING_TYPE;
						parsingProcess_Concluding();
						return;
					}
			}

			// After a reboot, the patch is already in place, so only the dummies are removed; no
			// backup is made and no dialog is shown.
			if (InfoData.Instance.Rebooted == true)
			{
				eResCode = workingClass.DeleteDummys();
			}
			else
			{
				//TargetPath 가 Busy 일때 Skip 시킬수 있도록 팝업 띄우기
				frmItemMustBeClose viewer = new frmItemMustBeClose(ParsingInfoManager);
				// ShowDialog blocks the worker thread until the user closes the dialog.
				viewer.ShowDialog();

				if (viewer.IsReadyToWork() == true)
				{
					// The backup must succeed before patching. On failure, Concluding only removes
					// the temp backup folders.
					eResCode = workingClass.Make_BackUp();
					if (eResCode != Define.E_RESULT_CODE.E_RC_SUCCESS)
					{
						parsingProcess_Concluding();
						return;
					}

					eResCode = workingClass.Do_Patch();
				}
				else
				{
					eResCode = Define.E_RESULT_CODE.E_RC_P_ERROR_USER_CANCEL;
				}

				// The dialog is disposed on both the ready and the cancel path.
				viewer.Dispose();
			}
			parsingProcess_Concluding();
		}

		private void parsingProcess_Concluding()
		{

			Util.AgentLogPrint("parsingProcess_Concluding");

			switch (eResCode)
			{
				case Define.E_RESULT_CODE.E_RC_SUCCESS:
					{
						parsingProcess_RemoveTmp();
						// OCX registration reads the package's HOME_UPDATE, so it runs before the
						// package is removed below.
						parsingProcess_RegistOCX();
						if (InfoData.Instance.Rebooted == true)
						{
							// The package file is removed only after a rebooted run. A non-reboot
							// success keeps it.
							Util.UpdateFileRemove(updateFilePath);
						}
						break;
					}
				case Define.E_RESULT_CODE.E_RC_P_ERROR_MAKE_BACKUP:
					{
						parsingProcess_RemoveTmp();
						break;
					}
				case Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING:
				case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL:
					{
						// Rollback receives the patch error and its return code replaces eResCode,
						// so the caller sees the rollback outcome.
						eResCode = workingClass.Rollback(eResCode);
						parsingProcess_RemoveTmp();
						break;
					}

				case Define.E_RESULT_CODE.E_RC_P_ERROR_REBOOTING_NOW:
					{
						// 재부팅 버전정보 갱신...
						Define.E_RESULT_CODE errIniRes = cVarInfoINIUpdater.ApplyVarInfoUpdateDatas();
						// If the version info could not be written after a reboot-pending patch,
						// the dummy renames are undone.
						if (errIniRes != Define.E_RESULT_CODE.E_RC_SUCCESS)
						{
							//dummy 파일 되돌리기
							eResCode = errIniRes;
							// A revert that succeeds still reports the INI error; a failed one reports itself.
							if (Define.E_RESULT_CODE.E_RC_SUCCESS != workingClass.RevertDummyData())
							{
								eResCode = Define.E_RESULT_CODE.E_RC_P_ERROR_REVERT_DUMMY;
							}
						}
						break;
					}
				case Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_UNDEFINED_PARSING_TYPE:
					{
						break;
					}
				case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_PATCH_DIR_OR_FILE_MISSING:
				case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_COPY_PATCH_TO_ORIGINAL:
				case Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING:
				case Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL:
					{
						Util.AgentLogPrint(eResCode.ToString());
						break;
					}
				default:
					{
						Util.AgentLogPrint(eResCode.ToString());
						break;
					}
			}
		}

		/// <summary>
		/// TmpFilePath 폴더를 삭제함.
		/// </summary>
		private void parsingProcess_RemoveTmp()
		{
			Util.AgentLogPrint("parsingProcess_RemoveTmp");

			// Clears all four temp backup folders under the app data folder.
			Util.DirectoryDelete(Path.Combine(Util.GetAppDataPath(), Define.TEMP_SYSBACKUP_DIRECTORY));
			Util.DirectoryDelete(Path.Combine(Util.GetAppDataPath(), Define.TEMP_DOCBACKUP_DIRECTORY));
			Util.DirectoryDelete(Path.Combine(Util.GetAppDataPath(), Define.TEMP_HOMBACKUP_DIRECTORY));
			Util.DirectoryDelete(Path.Combine(Util.GetAppDataPath(), Define.TEMP_ETCBACKUP_DIRECTORY));
		}


		/// <summary>
		/// 파싱 프로시저가 정상적으로 완료되었을때 OCX 를 재등록한다.
		/// </summary>
		private bool parsingProcess_RegistOCX()
		{
			bool bResult = true;
			try
			{
				List<String> OCXList = new List<String>();
				// Only the HOME entry is used. Each module listed in its PatchDataPath is
				// registered at the same name under its TargetPath.
				PatchInfo patchinfo = ParsingInfoManager.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME);
				Util.GetModuleList(patchinfo.PatchDataPath, ref OCXList, false);

				foreach (String strOCX in OCXList)
				{
					Util.UpdateRegsvr32(Path.Combine(patchinfo.TargetPath, strOCX));
				}
			}
			catch (Exception e)
			{
				// Any exception stops the remaining registrations and makes the result false,
				// which Concluding does not check.
				Util.AgentLogPrint(e.ToString());
				bResult = false;
			}

			return bResult;
		}
		#endregion
	}
}

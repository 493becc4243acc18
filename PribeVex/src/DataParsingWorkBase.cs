/*
 * Base for the app and module patch workers. Subclasses implement backup, patch, rollback and the
 * dummy steps, and share three recursive helpers that compare a target tree with a patch tree.
 * RenameWorkFunc sets aside each target file that has a same-named patch file by prefixing
 * Define.RENAME_TAG. RevertDummyFiles deletes the patched copies and strips the tag again.
 * DeleteDummyFiles removes every tagged file under a path once the dummies are no longer needed.
 */
using System;
using System.IO;

namespace PribeVex
{
	abstract class DataParsingWorkBase
	{
		/// <summary>
		/// Set by the constructor and shared with the subclasses.
		/// </summary>
		public ParsingInfoMgr parsingInfoMgr = null;

		/// <summary>
		/// 작업 폴더를 백업 한다.
		/// </summary>
		public abstract Define.E_RESULT_CODE Make_BackUp();
		/// <summary>
		/// 작업 폴더에 파일 업데이트.
		/// </summary>
		public abstract Define.E_RESULT_CODE Do_Patch();
		/// <summary>
		/// 백업 폴더에 파일로 원 상복귀 시킨다.
		/// </summary>
		/// <param name="ePatchResult">복귀하게 된 패치 오류 코드</param>
		public abstract Define.E_RESULT_CODE Rollback(Define.E_RESULT_CODE ePatchResult);

		public abstract Define.E_RESULT_CODE RevertDummyData();

		public abstract Define.E_RESULT_CODE DeleteDummys();

		public DataParsingWorkBase(ParsingInfoMgr _ParsingInfoMgr)
		{
			parsingInfoMgr = _ParsingInfoMgr;
		}

		/// <summary>
		/// 파일, 폴더 Dummy 마킹 하기
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="comparePath"></param>
		/// <returns>마킹 결과</returns>
		public bool RenameWorkFunc(String sourcePath, String comparePath, bool isDir)
		{
			// The walk goes over the patch tree and recurses only into subdirectories and files
			// that also exist by name in the target; names absent from the target are skipped. No
			// branch sets result to false, so the method returns true or lets an IO exception
			// escape to the caller.
			bool result = true;
			if (isDir)
			{
				// If the target directory is missing, nothing is renamed.
				if (Directory.Exists(sourcePath) && Directory.Exists(comparePath))
				{
					DirectoryInfo sourceInfo = new DirectoryInfo(sourcePath);
					DirectoryInfo dirInfo = new DirectoryInfo(comparePath);

					foreach (DirectoryInfo comparedirInfo in dirInfo.GetDirectories())
					{
						// The name is used as a search pattern, so one match means the target has
						// that subdirectory and zero means it does not.
						DirectoryInfo[] findInfo = sourceInfo.GetDirectories(comparedirInfo.Name);
						if (findInfo.Length == 1)
						{
							result = RenameWorkFunc(findInfo[0].FullName, comparedirInfo.FullName, true);
							if (!result)
								break;
						}
						else if (findInfo.Length == 0)
						{
							result = true;
						}
					}

					FileInfo[] patchFiles = dirInfo.GetFiles();

					if (result)
					{
						foreach (FileInfo comparePathFileInfo in patchFiles)
						{
							FileInfo[] findFileInfo = sourceInfo.GetFiles(comparePathFileInfo.Name);
							if (findFileInfo.Length == 1)
							{
								result = RenameWorkFunc(findFileInfo[0].FullName, comparePathFileInfo.FullName, false);
								if (!result)
									break;
							}
							else if (findFileInfo.Length == 0)
							{
								result = true;
							}
						}
					}
				}
				else if (!Directory.Exists(sourcePath) && Directory.Exists(comparePath))
				{
					result = true;
				}
			}
			else
			{
				if (File.Exists(sourcePath) && File.Exists(comparePath))
				{
					FileInfo sourceFileInfo = new FileInfo(sourcePath);
					FileInfo patchFileInfo = new FileInfo(comparePath);

					// Names are compared without case, as Windows finds the file by name: a
					// case-only difference still sets the original aside.
					if ( String.Compare(patchFileInfo.Name, sourceFileInfo.Name, true) == 0 )
					{
						// For example, target a.dll becomes Define.RENAME_TAG + "a.dll". Any older
						// dummy with that name is deleted first so File.Move does not fail on an
						// existing destination.
						String tempDummyFileName = Define.RENAME_TAG + sourceFileInfo.Name;
						File.Delete(Path.Combine(sourceFileInfo.Directory.FullName, tempDummyFileName));
						File.Move(sourceFileInfo.FullName, Path.Combine(sourceFileInfo.Directory.FullName, tempDummyFileName));
						result = true;
					}
				}
				else if (!File.Exists(sourcePath) && File.Exists(comparePath))
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Dummy 파일을 original 파일로 원상복귀 시킨다.
		/// </summary>
		/// <param name="_TargetFilePath"></param>
		/// <param name="_PatchPath"></param>
		/// <param name="_isDir"></param>
		/// <returns></returns>
		public bool RevertDummyFiles(String _TargetFilePath, String _PatchPath, bool _isDir)
		{
			Util.AgentLogPrint("RevertDummyFiles");
			bool Result = true;
			try
			{
				if (_isDir)
				{
					DirectoryInfo TargetInfo = new DirectoryInfo(_TargetFilePath);
					DirectoryInfo PatchRootInfo = new DirectoryInfo(_PatchPath);

					foreach (DirectoryInfo PatchDirInfo in PatchRootInfo.GetDirectories())
					{
						DirectoryInfo[] findInfo = TargetInfo.GetDirectories(PatchDirInfo.Name);
						// This assumes every patch subdirectory exists in the target. If one is
						// missing, findInfo[0] throws, and the catch returns false.
						Result = RevertDummyFiles(findInfo[0].FullName, PatchDirInfo.FullName, true);
						if (!Result)
							break;
					}

					if (Result)
					{
						// First deletes every target file named in the patch directory. Then every
						// tagged file in the target directory is renamed back, whether or not the
						// patch named it.
						foreach (FileInfo PatchFileInfo in PatchRootInfo.GetFiles("*.*"))
						{
							FileInfo[] findFileInfo = TargetInfo.GetFiles(PatchFileInfo.Name);
							foreach (FileInfo info in findFileInfo)
							{
								File.Delete(info.FullName);
							}
						}

						FileInfo[] PatchDummyFiles = TargetInfo.GetFiles(Define.RENAME_TAG + "*.*");
						foreach (FileInfo info in PatchDummyFiles)
						{
							// Replace removes every occurrence of the tag in the name, not only
							// the leading one.
							File.Move(info.FullName, Path.Combine(info.Directory.FullName, info.Name.Replace(Define.RENAME_TAG, "")));
						}
					}
				}
				else
				{
					// A file set aside by RenameWorkFunc: the patched file goes, the dummy takes its name back.
					FileInfo TargetFileInfo = new FileInfo(_TargetFilePath);
					String dummyFilePath = Path.Combine(TargetFileInfo.Directory.FullName, Define.RENAME_TAG + TargetFileInfo.Name);
					// If no dummy exists, the target file is left in place.
					if (File.Exists(dummyFilePath))
					{
						File.Delete(TargetFileInfo.FullName);
						File.Move(dummyFilePath, TargetFileInfo.FullName);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception returns false, possibly after some files were already restored.
				Util.AgentLogPrint(String.Format("Error occured in RevertDummyFiles! : {0}", ex.ToString()));
				return false;
			}


			return Result;
		}

		/// <summary>
		/// Dummy 파일 지우기
		/// </summary>
		/// <param name="_FilePath"></param>
		/// <param name="_isDir"></param>
		/// <returns></returns>
		public bool DeleteDummyFiles(String _FilePath, bool _isDir)
		{
			Util.AgentLogPrint(String.Format("DeleteDummyFiles : {0}", _FilePath));
			bool Result = true;
			try
			{
				if (_isDir)
				{
					DirectoryInfo SourceInfo = new DirectoryInfo(_FilePath);

					// Subdirectories are cleared first, and a failure there skips this directory's
					// own dummies.
					foreach (DirectoryInfo info in SourceInfo.GetDirectories())
					{
						Result = DeleteDummyFiles(info.FullName, true);
						if (!Result)
							break;
					}

					FileInfo[] patchDummyFiles = SourceInfo.GetFiles(Define.RENAME_TAG + "*.*");
					if (Result)
					{
						foreach (FileInfo dummyInfo in patchDummyFiles)
						{
							if (File.Exists(dummyInfo.FullName))
							{
								// Attributes are reset to Normal so that read-only dummies can
								// still be deleted.
								File.SetAttributes(dummyInfo.FullName, FileAttributes.Normal);
								File.Delete(dummyInfo.FullName);
							}
						}
					}
				}
				else
				{
					FileInfo targetFileInfo = new FileInfo(_FilePath);
					String dummyFileName = Define.RENAME_TAG + targetFileInfo.Name;
					// In file mode, only the tagged copy of that one file in its own directory is
					// looked up.
					FileInfo[] dummyFileInfoList = targetFileInfo.Directory.GetFiles(dummyFileName);

					foreach (FileInfo dummyFileInfo in dummyFileInfoList)
					{
						if (File.Exists(dummyFileInfo.FullName))
						{
							File.SetAttributes(dummyFileInfo.FullName, FileAttributes.Normal);
							File.Delete(dummyFileInfo.FullName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and reported as false, and dummies already deleted stay
				// deleted.
				Util.AgentLogPrint(String.Format("Error occured in DeleteDummyFiles! : {0}", ex.ToString()));
				return false;
			}

			return Result;
		}
	}
}

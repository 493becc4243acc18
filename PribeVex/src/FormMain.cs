/*
 * Runs one update pass as a chain of background workers coordinated by this form. On load,
 * mainStartWorker checks for a running instance, warns if not elevated, and picks the first step:
 * parsing after a relaunch, or version check after command-line, stored or dialog options. It
 * hands that step to the UI thread with Invoke. Each NextStep_ method records the stage in nStep
 * and starts a worker; its _Completed handler checks the result codes held by InfoData.Instance
 * and DravezaSpec.Instance, then either starts the next step or calls StopStep. StopStep uses
 * nStep, the result code and strUpdateFilePath to decide whether to delete the downloaded file,
 * then closes the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

namespace PribeVex
{
    /// <summary>
    /// DRAVEZA Agent 업데이트 패치 로직을 담당합니다.
    /// </summary>
    public partial class FormMain : Form
    {
        // Delegate
        //Main Form
        MainFormDelegate mainDele;

        //Logic Form
        VersionCheckProcess versionProcess;
        /// <summary>
        /// Download worker kept from NextStep_Update until NextStep_Parsing has read its file path;
        /// its handlers are detached and the reference dropped there.
        /// </summary>
        UpgradeProcess upgradeProcess;
        DataParsingProcess parsingProcess;

        /// <summary>
        /// Used only by the already-running branch to Invoke StopStep with arguments; StopStep
        /// clears it.
        /// </summary>
        ExitAppDelegate exitAppDele;

        // Struct & Enums
        enum UpdateStep
        {
            /// <summary>
            /// Order matters: StopStep tests VersionCheck &lt; nStep, so only UpdateProcess and
            /// DataParsing allow the update file to be removed.
            /// </summary>
            Standby = 0,
            VersionCheck,
            UpdateProcess,
            DataParsing
        }

        /// <summary>
        /// Stays Standby until a NextStep_ method sets it, so stopping from the option dialog never
        /// counts as past the version check.
        /// </summary>
        UpdateStep nStep;

        // Etc
        String strUpdateFilePath;

        /// <summary>
        /// DRAVEZA Agent 업데이트 객체 생성자
        /// </summary>
        public FormMain()
        {
            // The log queue thread starts before the first log line and before any control exists;
            // OnClosed disposes it.
            LogWriteQueueManager.Instance.RunThread();
            Util.AgentLogPrint(@"========================== " + "PribeVex is start" + @" ==========================");

            // Besides building the controls, this wires Load to FormMain_Load and DoWork to
            // mainStartWorker_DoWork.
            this.InitializeComponent();
        }

        /// <summary>
        /// FormMain Load 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FormMain_Load(object sender, EventArgs e)
        {
            // The start checks run on a worker thread, so mainStartWorker_DoWork reaches the UI
            // only through Invoke.
            mainStartWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The closing line is logged before the log queue is disposed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Util.AgentLogPrint(@"========================== " + "PribeVex is Closed" + @" ==========================");
            LogWriteQueueManager.Instance.Dispose();
        }

        #region Process MainStart

        /// <summary>
        /// Main이 시작될때 선행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mainStartWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Util.AgentLogPrint("Run : mainStartWorker_DoWork");
            // Same singleton as InfoData.Instance used below; both names refer to one object.
            InfoData infoData = InfoData.Instance;

            // 1. PribeVex 가 동작중인지 판단후 종료
            if (Util.isProcess("DRAVEZA-NTMS"))
            {
                // Detection is by process name only. StopStep is invoked with no delay and a
                // success code, so nothing is removed.
                MessageBox.Show("이미 실행 중 입니다.");
                exitAppDele = new ExitAppDelegate(StopStep);
                // Invoke is synchronous: StopStep has closed the form before this return runs.
                this.Invoke(exitAppDele, 0, Define.E_RESULT_CODE.E_RC_SUCCESS);
                return;
            }

            // 1.5. Patch Running with Administrator
            if (!Util.IsAdministrator())
            {
                // Only a warning; the run continues without elevation.
                MessageBox.Show("해당 프로그램의 작업은 관리자 이상의 권한을 요구합니다." + System.Environment.NewLine + "관리자 모드로 실행하여 주시기 바랍니다.", "경고", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Util.CheckAndDeleteLogFile();

            // Set by the REBOOTING_NOW case of parsingProcess_Completed before the booter is
            // started. On that start, arguments and the option dialog are skipped and parsing
            // resumes directly.
            if (infoData.Rebooted)
            {
                // 패치 재부팅 후 실행중
                mainDele = new MainFormDelegate(NextStep_Parsing);
                this.Invoke(mainDele);
                Util.AgentLogPrint("End : mainStartWorker_DoWork");
                return;
            }

            // 2. Arg 받고 동작 옵션 선택
            String[] args = System.Environment.GetCommandLineArgs();
            // True means no usable arguments were applied, so the option dialog decides whether to
            // patch.
            bool bDoOption = true;

            // 자율점검의 경우
            if (1 < args.Length)
            {
                // args[0] is the program path, so args[1] is the first real argument; a true
                // return from ApplyArgsToVarInfo skips the dialog.
                String desArgs = args[1];
                bDoOption = !infoData.ApplyArgsToVarInfo(desArgs);
            }
            // Tool의 업데이트에 의한 경우
            else if (InfoData.Instance.DoAppPatch == true)
            {
                // Stored arguments from a tool update are applied once. The flag and the text are
                // then cleared in memory so a later pass does not reuse them.
                bDoOption = !infoData.ApplyArgsToVarInfo(InfoData.Instance.Args);
                InfoData.Instance.DoAppPatch = false;
                InfoData.Instance.Args = "";
            }

            if (bDoOption)
            {
                // Shown modally from the worker thread, so DoWork waits here until the dialog
                // closes.
                FormOption formOption = new FormOption();
                formOption.ShowDialog();
                formOption.Dispose();
    
                // The dialog's DoPatch selects between starting the version check and exiting.
                if (formOption.DoPatch)
                    mainDele = new MainFormDelegate(NextStep_VersionCheck);
                else
                    mainDele = new MainFormDelegate(ExitApplication);
            }
            else
            {
                mainDele = new MainFormDelegate(NextStep_VersionCheck);             
            }
            // Runs the chosen step on the UI thread. Workers started there raise their completion
            // events back on the UI thread, which lets the handlers set control text directly.
            this.Invoke(mainDele);

            Util.AgentLogPrint("End : mainStartWorker_DoWork");
        }

        /// <summary>
        /// 로직 중단 . timeDelay 만큼 기다린 후 창 닫음
        /// </summary>
        /// <param name="timeDelay"></param>
        private void StopStep(int timeDelay, Define.E_RESULT_CODE eResultCode = Define.E_RESULT_CODE.E_RC_SUCCESS)
        {
            // Reached from every failure, cancel and finish path; timeDelay is in the unit
            // Util.Delay expects, and eResultCode only affects file removal.
            Util.AgentLogPrint("Run : StopStep");
            // Detached first because ExitApplication calls StopStep; with the handler attached,
            // PerformClick below would re-enter ExitApplication and StopStep again.
            this.btnExit.Click -= btnExit_Click;

            if (btnExit != null)
            {
                if (timeDelay > 0)
                {
                    // Leaves the status text readable before closing: callers pass 1000, 3000 or
                    // 5000.
                    Util.Delay((uint)timeDelay, true);
                }
                
                btnExit.PerformClick();
            }
            
            // Example: a successful parse gives nStep DataParsing and a success code with the path
            // set, so the file is removed. REBOOTING_NOW keeps it because the relaunched run
            // rebuilds this path and parses it. After a failed version check nStep is VersionCheck
            // and the path is unset, so nothing is removed.
            if (null != strUpdateFilePath
                && Define.E_RESULT_CODE.E_RC_P_ERROR_REBOOTING_NOW != eResultCode
                && Define.E_RESULT_CODE.E_RC_DL_UNHANDLED_ERROR_OR_EXCEPTION != eResultCode
                && Define.E_RESULT_CODE.E_RC_ID_UNHANDLED_ERROR_OR_EXCEPTION != eResultCode
                && Define.E_RESULT_CODE.E_RC_P_UNHANDLED_ERROR_OR_EXCEPTION != eResultCode
                && UpdateStep.VersionCheck < nStep)
            {
                Util.UpdateFileRemove(strUpdateFilePath);
            }
            // References are cleared before Close, which raises OnClosed and disposes the log
            // queue.
            exitAppDele = null;
            btnExit = null;
            // Closing the form ends the update pass.
            Close();
        }

        #endregion Process MainStart

        #region Next Process

        /// <summary>
        /// 버전체크 처리
        /// </summary>
        private void NextStep_VersionCheck()
        {
            Util.AgentLogPrint("Run : NextStep_VersionCheck");
            // The Exit button is visible only from this stage until the download completes.
            this.btnExit.Visible = true;

            nStep = UpdateStep.VersionCheck;
            txtTopMsg.Text = "[버전체크]";

            // A new worker is created for each pass, and the completion handler is attached before
            // starting so the result is always handled.
            versionProcess = new VersionCheckProcess();
            versionProcess.RunWorkerCompleted += versionProcess_Completed;
            versionProcess.RunWorkerAsync();

            Util.AgentLogPrint("End : NextStep_VersionCheck");
        }        

        /// <summary>
        /// 버전 업데이트 처리
        /// </summary>
        private void NextStep_Update()
        {
            Util.AgentLogPrint("Run : NextStep_Update");
            nStep = UpdateStep.UpdateProcess;
            txtTopMsg.Text = "[파일 다운로드]";

            // The finished version worker is detached and released; versionProcess_Completed does
            // not use it after invoking this method.
            versionProcess.RunWorkerCompleted -= versionProcess_Completed;
            versionProcess = null;

            upgradeProcess = new UpgradeProcess();
            // Progress reports drive upgradeProcess_Changed; without WorkerReportsProgress,
            // ReportProgress on the worker would throw.
            upgradeProcess.WorkerReportsProgress = true;
            upgradeProcess.WorkerSupportsCancellation = true;
            upgradeProcess.ProgressChanged += upgradeProcess_Changed;
            upgradeProcess.RunWorkerCompleted += upgradeProcess_Completed;
            upgradeProcess.RunWorkerAsync();

            Util.AgentLogPrint("End : NextStep_Update");
        }

        /// <summary>
        /// 파싱 및 패치 처리 시작
        /// </summary>
        private void NextStep_Parsing()
        {
            Util.AgentLogPrint("Run : NextStep_Parsing");
            nStep = UpdateStep.DataParsing;
            txtTopMsg.Text = "[업데이트 진행]";

            String strFile = string.Empty;
            // After a relaunch there is no download worker, so the file path is rebuilt from
            // settings: app data path plus FILE_INDEX and FILE_SERIAL joined with no separator.
            // For example, index "7" and serial "12" give the file name "712". Storing it in
            // strUpdateFilePath lets StopStep remove it later.
            if (InfoData.Instance.Rebooted)
            {
                strUpdateFilePath = System.IO.Path.Combine(Util.GetAppDataPath(), 
                        InfoData.Instance.GetSelectedTargetElement("FILE_INDEX") +
                        InfoData.Instance.GetSelectedTargetElement("FILE_SERIAL"));
                strFile = strUpdateFilePath;
            }
            else
            {
                // The path is read before the worker reference is dropped; strUpdateFilePath was
                // already set from the same call in upgradeProcess_Completed.
                strFile = upgradeProcess.GetUpdateFilePath();
                upgradeProcess.ProgressChanged -= upgradeProcess_Changed;
                upgradeProcess.RunWorkerCompleted -= upgradeProcess_Completed;
                upgradeProcess = null;
            }

            // The parsing and patch worker receives the file path, and its completion handler is
            // attached before it starts.
            parsingProcess = new DataParsingProcess(strFile);
            parsingProcess.RunWorkerCompleted += parsingProcess_Completed;
            parsingProcess.RunWorkerAsync();

            Util.AgentLogPrint("End : NextStep_Parsing");
        }
        #endregion Next Process

        #region BackGround Process Event_Completed

        /// <summary>
        /// Version Check Complete Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void versionProcess_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Waits, pumping messages, until the worker no longer reports busy before its results
            // are read.
            while (versionProcess.IsBusy) { Application.DoEvents(); }
            Util.AgentLogPrint("Run : versionProcess_Completed");

            // Two failure levels: a transport result code, then the server's response code, where
            // "0000" means success. Both stop after 3000 with the default code, and nStep is
            // VersionCheck, so no file is touched.
            if(Define.E_RESULT_CODE.E_RC_SUCCESS != versionProcess.GetResultCode())
            {
                txtStateMsg.Text = "[버전체크실패]" + "\r\n" +
                         "통신실패!!" + "\r\n" +
                         "네트워크 확인요망" ;
                StopStep(3000);
                return;
            }

            if (DravezaSpec.Instance.VC_RESCODE != "0000")
            {
                txtStateMsg.Text = "[버전체크실패]" + "\r\n" +
                                    "관리자문의요망!!" + "\r\n" +
                                    "[" + DravezaSpec.Instance.VC_RESCODE + "]";
                StopStep(3000);
                return;
            }

            // Only a mandatory or an optional update goes on. Any other value means the installed
            // build is current.
            int nRetVal = versionProcess.UpdateCheck();
            if (Define.VERSION_CHECK_RESULT_ESSENTIAL_UPDATE == nRetVal || Define.VERSION_CHECK_RESULT_SELECT_UPDATE == nRetVal)
            {
                FormSelectExecutePatch formExecute = null;
                if (Define.VERSION_CHECK_RESULT_ESSENTIAL_UPDATE == nRetVal)
                {
                    txtStateMsg.Text = "필수 업데이트를 진행합니다.";
                    // For a mandatory update the dialog is shown, but its DoPatch is not checked,
                    // so the update always continues.
                    formExecute = new FormSelectExecutePatch();
                    formExecute.ShowDialog();
                }
                else
                {
                    txtStateMsg.Text = "[업데이트 여부 선택]";
                    formExecute = new FormSelectExecutePatch();
                    formExecute.ShowDialog();
                    if (formExecute.DoPatch == false)
                    {
                        txtStateMsg.Text = "[업데이트 취소]";
                        // Declining an optional update records the offered serial as CHECK_SERIAL
                        // and saves the settings before stopping.
                        InfoData.Instance.SetSelectedTargetElement("CHECK_SERIAL", DravezaSpec.Instance.VC_FILE_SERIAL);
                        InfoData.Instance.SaveOptionSet();
                        formExecute.Dispose();

                        StopStep(1000);
                        return;
                    }
                }

                formExecute.Dispose();

                // Already on the UI thread, so Invoke simply runs NextStep_Update synchronously.
                mainDele = new MainFormDelegate(NextStep_Update);
                this.Invoke(mainDele);
            }
            else
            {
                txtStateMsg.Text = "[최신버전]";
                StopStep(1000);
                return;
            }

            Util.AgentLogPrint("End : versionProcess_Completed");
        }

        /// <summary>
        /// 업데이트 진행률 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void upgradeProcess_Changed(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries a message code rather than a percentage. STATE_AU announces
            // the stage and STATE_DT reports a finished block.
            if (e.ProgressPercentage == Define.STATE_AU)
            {
                // The message depends on whether the worker reports a tool update or a program
                // update.
                if (upgradeProcess.ToolUpdateCheck())
                    txtStateMsg.Text = "[업데이트TOOL UPDATE]";
                else
                    txtStateMsg.Text = "[프로그램 UPDATE]";
            }
            else if (e.ProgressPercentage == Define.STATE_DT)
            {
                // Both counts must be positive; this also keeps the division from running with a
                // zero total.
                if ((upgradeProcess.GetBlockTotalCount() > 0) && DravezaSpec.Instance.blockIndex > 0)
                {
                    // Computed in float, then truncated: 3 of 8 blocks gives 0.375 * 100 = 37.5,
                    // shown as 37.
                    int progress = (int)((float)DravezaSpec.Instance.blockIndex / upgradeProcess.GetBlockTotalCount() * 100);
                    pgbUpdate.Value = progress;
                }
            }
        }

        /// <summary>
        /// 업데이트 완료 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void upgradeProcess_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checks run in order: transport result, then the AU response ("0000"), then the DT
            // response ("DT00"). The first failure stops after 1000. strUpdateFilePath is still
            // unset on these paths, so StopStep removes nothing.
            while (upgradeProcess.IsBusy) { Application.DoEvents(); }
            Util.AgentLogPrint("Run : upgradeProcess_Completed");

            if (Define.E_RESULT_CODE.E_RC_SUCCESS != upgradeProcess.GetResultCode())
            {
                Util.AgentLogPrint("Err : upgradeProcess.GetResultCode :"+ (int)upgradeProcess.GetResultCode());
                txtStateMsg.Text = "[인증실패]" + "\r\n" +
                                 "통신실패!!" + "\r\n" +
                                 "네트워크 확인요망" + "\r\n" +
                                 "[" + upgradeProcess.GetResultCode().ToString() + "]";
                StopStep(1000);
            }
            else if (DravezaSpec.Instance.AU_RESCODE != "0000")
            {
                Util.AgentLogPrint("Err : AU : " + DravezaSpec.Instance.AU_RESCODE);
                txtStateMsg.Text = "[인증실패]" + "\r\n" +
                                    "관리자문의요망!!" + "\r\n" +
                                    "[" + DravezaSpec.Instance.AU_RESCODE + "]";
                
                StopStep(1000);
            }
            else if (DravezaSpec.Instance.DT_RESCODE != "DT00")
            {
                Util.AgentLogPrint("Err : DT : " + DravezaSpec.Instance.DT_RESCODE);
                txtStateMsg.Text = "[데이터수신실패]" + "\r\n" +
                                    "관리자문의요망!!" + "\r\n" +
                                    "[" + DravezaSpec.Instance.DT_RESCODE + "]";

                StopStep(1000);
            }
            else
            {
                txtStateMsg.Text = "[데이터수신완료]";
                // Stored so StopStep can remove the downloaded file once patching finishes.
                strUpdateFilePath = upgradeProcess.GetUpdateFilePath();

                // Parsing starts synchronously here; the Exit button is then hidden and disabled,
                // so patching cannot be stopped from the form.
                mainDele = new MainFormDelegate(NextStep_Parsing);
                this.Invoke(mainDele);
                this.btnExit.Visible = false;
                this.btnExit.Enabled = false;
            }

            Util.AgentLogPrint("End : upgradeProcess_Completed");
        }

        /// <summary>
        /// 파싱및 패치 완료 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void parsingProcess_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // As with the other workers, the loop waits until it is no longer busy before reading
            // its result.
            while (parsingProcess.IsBusy) { Application.DoEvents(); }
            Util.AgentLogPrint("Run : parsingProcess_Completed");

            if (Define.E_RESULT_CODE.E_RC_SUCCESS == parsingProcess.GetResCode())
            {
                txtTopMsg.Text = "[업데이트 완료]";
                String strFin = "업데이트를 성공적으로 완료하였습니다." + "\r\n" + "대상 프로그램 명 : "
                                + InfoData.Instance.GetSelectedTargetElement("FILE_NAME");
                txtStateMsg.Text = strFin;

                // 재부팅 후 실행된 경우
                bool bDoNextProc = false;
                // After a relaunch, FILE_SERIAL and FILE_VERSION were already written before the
                // booter started, so only the flag is cleared. Otherwise the current values move
                // to PREV_ and the version check's values become current.
                if (InfoData.Instance.Rebooted)
                {
                    InfoData.Instance.Rebooted = false;
                    bDoNextProc = true;
                }
                else
                {
                    InfoData.Instance.SetSelectedTargetElement("PREV_FILE_SERIAL", InfoData.Instance.GetSelectedTargetElement("FILE_SERIAL"));
                    InfoData.Instance.SetSelectedTargetElement("PREV_FILE_VERSION", InfoData.Instance.GetSelectedTargetElement("FILE_VERSION"));

                    InfoData.Instance.SetSelectedTargetElement("FILE_SERIAL", DravezaSpec.Instance.VC_FILE_SERIAL);
                    InfoData.Instance.SetSelectedTargetElement("FILE_VERSION", DravezaSpec.Instance.VC_FILE_VERSION);
                }

                // This save persists the cleared flag or the shifted serial and version values.
                InfoData.Instance.SaveOptionSet();
                // A relaunched run with a tool-update patch still pending restarts the start logic
                // directly on this thread. Because Rebooted is now false, that pass goes through
                // the argument path and applies the stored Args.
                if (bDoNextProc && InfoData.Instance.DoAppPatch)
                {
                    Util.AgentLogPrint("End : parsingProcess_Completed");
                    Util.AgentLogPrint("Do : DoAppPatch");
                    mainStartWorker_DoWork(null,null);
                }
                else
                {
                    Util.AgentLogPrint("End : parsingProcess_Completed");
                    // StopStep closes the form before the patched program below is started, and keeps
                    // or removes the update file according to the result code.
                    StopStep(5000, parsingProcess.GetResCode());
                    // parsingProcess is still referenced after StopStep, so its parse result can
                    // be read here.
                    Define.ParsingType type = parsingProcess.ParsingInfoManager.parsingType;

                    // The patched program (EXE_NAME) is started only for APP patches whose last
                    // selected file type is not the tool's own, and only if it exists in the HOME target directory.
                    if (Define.ParsingType.PTE_APP == type && false == InfoData.Instance.LastSelectedFileType.Equals(Define.TOOL_TYPE))
                    {
                        String strExePath = System.IO.Path.Combine(
                            parsingProcess.ParsingInfoManager.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME).TargetPath,
                            parsingProcess.ParsingInfoManager.GetExeFileName());
                        if (File.Exists(strExePath))
                        {
                            // The executable is launched from the HOME target path with the file
                            // name reported by the parsing info.
                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            p.StartInfo = new System.Diagnostics.ProcessStartInfo()
                            {
                                FileName = strExePath,
                                UseShellExecute = false,
                                Verb = "runas"
                            };
                            p.Start();
                        }
                    }
                }
            }
            else
            {
                // The relaunch flag is cleared and persisted first so a failed run does not
                // re-enter the parsing step on the next start. REBOOTING_NOW below sets it again,
                // and an unidentified error of a relaunched run restores the previous values.
                bool bRebooted = InfoData.Instance.Rebooted;
                InfoData.Instance.Rebooted = false;
                InfoData.Instance.SaveOptionSet_REBOOTED();

                txtTopMsg.Text = "[업데이트 오류]";
                // Each known code gets its own message; only REBOOTING_NOW and default change
                // saved settings beyond the flag cleared above.
                switch (parsingProcess.GetResCode())
                {
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_USER_CANCEL:
                        txtTopMsg.Text = "[업데이트 취소]";
                        txtStateMsg.Text = "[중지]" + "\r\n" + "사용자 업데이트 취소";
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_ORIGINAL_DIR_NOT_FOUND:
                        txtStateMsg.Text = "[중지]" + "\r\n" + "원본 파일 식별 불가" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_MAKE_BACKUP:
                        txtStateMsg.Text = "[중지]" + "\r\n" + "Backup 파일 생성 불가" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "복원 완료" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING:
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "Backup 손실 및 복원 불가" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_PATCH_DIR_OR_FILE_MISSING:                        
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_BACKUP_TO_ORIGINAL_W_COPY_PATCH_TO_ORIGINAL:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "복원 실패" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "패치 파일 손실 발생" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "패치 경로 파일 식별 불가" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_CANT_LOAD:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "패치 경로 파일 손실 발생" + "\n" + parsingProcess.GetResCode();                            
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_RENAME:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "Dummy파일 생성 중 에러 발생" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_DELETE_DUMMY:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "Dummy파일 정리 중 에러 발생" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_REVERT_DUMMY:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "Rollback 중 에러 발생" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_VARINFO_UPDATE_FAIL:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "파일 패치 진행 불가" + "\r\n"
                                         + "VerInfo 파일 패치 중 에러 발생" + "\n" + parsingProcess.GetResCode();
                        break;
                    case Define.E_RESULT_CODE.E_RC_P_ERROR_REBOOTING_NOW:
                        txtTopMsg.Text = "[업데이트 진행]";
                        txtStateMsg.Text = "[재실행]" + "\r\n" + "TMS 업데이트를 마무리하기 위해 App 재실행 수행";

                        // Marks the relaunch and keeps the current serial and version as PREV_.
                        // FILE_VERSION is updated only when the AU and VC file types match, while
                        // FILE_SERIAL always takes the AU serial. This also changes the file name
                        // that NextStep_Parsing rebuilds from FILE_INDEX and FILE_SERIAL.
                        InfoData.Instance.Rebooted = true;
                        InfoData.Instance.SetSelectedTargetElement("PREV_FILE_SERIAL", InfoData.Instance.GetSelectedTargetElement("FILE_SERIAL"));
                        InfoData.Instance.SetSelectedTargetElement("PREV_FILE_VERSION", InfoData.Instance.GetSelectedTargetElement("FILE_VERSION"));

                        if (DravezaSpec.Instance.AU_FILE_TYPE == DravezaSpec.Instance.VC_FILE_TYPE)
                        { 
                            InfoData.Instance.SetSelectedTargetElement("FILE_VERSION", DravezaSpec.Instance.VC_FILE_VERSION);
                        }
                        InfoData.Instance.SetSelectedTargetElement("FILE_SERIAL", DravezaSpec.Instance.AU_FILE_SERIAL);
                        
                        // Saved before the booter starts so the relaunched process sees Rebooted
                        // and the new serial.
                        InfoData.Instance.SaveOptionSet();

                        string currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        // The booter is expected next to the running assembly and is started
                        // hidden with the runas verb.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                        {
                            FileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentPath), "DRAVEZA-NTMS-Booter.exe"),
                            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                            Verb = "runas",
                            CreateNoWindow = true
                        });                        
                        break;
                    default:
                        txtStateMsg.Text = "[실패]" + "\r\n" + "패치 진행 중 식별 불가능한 에러 발생" + "\n" + parsingProcess.GetResCode();
                        
                        // Only a relaunched run rolls back: PREV_ values return to current and
                        // PREV_ is reset to "000000" and "0000".
                        if (bRebooted)
                        {
                            InfoData.Instance.SetSelectedTargetElement("FILE_SERIAL", InfoData.Instance.GetSelectedTargetElement("PREV_FILE_SERIAL"));
                            InfoData.Instance.SetSelectedTargetElement("FILE_VERSION", InfoData.Instance.GetSelectedTargetElement("PREV_FILE_VERSION"));
                            InfoData.Instance.SetSelectedTargetElement("PREV_FILE_SERIAL", "000000");
                            InfoData.Instance.SetSelectedTargetElement("PREV_FILE_VERSION", "0000");
                            InfoData.Instance.Rebooted = false;
                        }

                        // For a non-relaunched run this saves unchanged values; the Rebooted flag
                        // was already saved above.
                        InfoData.Instance.SaveOptionSet();
                        break;
                }

                Util.AgentLogPrint("End : parsingProcess_Completed");
                // The result code reaches StopStep, so REBOOTING_NOW and the unhandled-error codes
                // keep the update file for the next run.
                StopStep(5000, parsingProcess.GetResCode());
            }
        }
        #endregion BackGround Process Event_Completed


        #region ExitApplication
        /// <summary>
        /// 업데이트 종료 버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnExit_Click(object sender, EventArgs e)
        {
            // Reachable only while the Exit button is visible and enabled: from the version check
            // until the download completes.
            ExitApplication();
        }

        /// <summary>
        /// 어플리케이션 종료
        /// </summary>
        private void ExitApplication()
        {
            // Also the step invoked when the option dialog declines patching; at that point nStep
            // is Standby, so StopStep removes nothing.
            txtStateMsg.Text = "[중지] 패치를 종료합니다. . .";
            btnExit.Enabled = false;
            StopStep(1000);
        }

        #endregion ExitApplication
    }
}

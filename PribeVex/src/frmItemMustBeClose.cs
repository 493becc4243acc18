/*
 * Runs a pre-patch check for processes tied to the HOME patch data folder and records whether
 * patching may go ahead. On Load, Check is bound to CheckApplication or CheckModules according to
 * parsingInfoMgr.parsingType. CallCheck then shows the waiting view and queues that check on the
 * UI message loop. The outcome lives in workStep, which callers read through IsReadyToWork once
 * the form closes. Retry reruns the same check, while Cancel or an unbound check closes the form
 * in the not-ready state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PribeVex
{
    public partial class frmItemMustBeClose : Form
    {
        /// <summary>
        /// Set only by the constructor that takes a ParsingInfoMgr; Load and both checks read it,
        /// so that constructor must be the one used.
        /// </summary>
        private readonly ParsingInfoMgr parsingInfoMgr;

        /// <summary>
        /// Spinner angle in degrees, stepped by 45 so it cycles through 0 to 315.
        /// </summary>
        private int RotationVal;

        #region ○ 전처리 윈도우 작업 플로우 관리 ==========================

        /// <summary>
        /// Only WSE_READY_TO_WORK means patching may proceed; every other value reads as not ready.
        /// </summary>
        private enum WorkStep
        {
            WSE_NONE,
            WSE_CHECK_ENVIRONMENT,
            WSE_ALERT_CANT_WORK,
            WSE_READY_TO_WORK
        }

        private delegate void WorkUnitHandler();

        /// <summary>
        /// Load leaves zero or one handler here; null means the parsing type has no check, and
        /// CallCheck treats that as not ready.
        /// </summary>
        private event WorkUnitHandler Check;
        private WorkStep workStep;

        /// <summary>
        /// Collects matching PIDs and kills them. If nothing matches or the kill succeeds, the form
        /// closes as ready; otherwise the alert view stays up for Retry or Cancel.
        /// </summary>
        private void CheckApplication()
        {
            ltbApps.Items.Clear();

            List<string> pidList = new List<string>();
            List<string> modulelist = new List<string>();

            PatchInfo pItem = parsingInfoMgr.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME);

            // Both calls add to the same pidList: first by folder path, then by the folder's
            // modules.
            Util.GetKillPIDByDirPath(pItem.PatchDataPath, ref pidList);
            Util.GetModuleList(pItem.PatchDataPath, ref modulelist, true);
            Util.GetKillPIDByMod(ref modulelist, ref pidList);

            if (0 < pidList.Count)
            {
                foreach (string pid in pidList)
                {
                    ltbApps.Items.Add(pid);
                }

                if (Util.KillProcessByAppPID(ref pidList))
                {
                    workStep = WorkStep.WSE_READY_TO_WORK;
                    Close();
                }
                else
                {
                    GUISet(WorkStep.WSE_ALERT_CANT_WORK);
                }
            }
            else
            {
                workStep = WorkStep.WSE_READY_TO_WORK;
                Close();
            }
        }

        /// <summary>
        /// Unlike CheckApplication, looks only at modules and never kills anything; any match shows
        /// the alert so the user can close those programs and press Retry.
        /// </summary>
        private void CheckModules()
        {
            ltbApps.Items.Clear();

            List<string> pidList = new List<string>();
            List<string> modulelist = new List<string>();

            Util.GetModuleList(parsingInfoMgr.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME).PatchDataPath, ref modulelist, true);
            Util.GetKillPIDByMod(ref modulelist, ref pidList);

            if (0 < pidList.Count)
            {
                foreach (string pid in pidList)
                {
                    ltbApps.Items.Add(pid);
                }
                GUISet(WorkStep.WSE_ALERT_CANT_WORK);
            }
            else
            {
                workStep = WorkStep.WSE_READY_TO_WORK;
                Close();
            }
        }

        /// <summary>
        /// Meant to be read after the dialog closes; it is false after Cancel, a failed kill, or a
        /// missing check.
        /// </summary>
        public bool IsReadyToWork()
        {
            return workStep.Equals(WorkStep.WSE_READY_TO_WORK);
        }

        #endregion ○ 전처리 윈도우 작업 플로우 관리 =========================


        public frmItemMustBeClose()
        {
            InitializeComponent();
        }

        public frmItemMustBeClose(ParsingInfoMgr _ParsingInfoMgr)
        {
            InitializeComponent();

            parsingInfoMgr = _ParsingInfoMgr;
        }

        /// <summary>
        /// Switches between the waiting view and the alert view; WSE_READY_TO_WORK changes nothing
        /// because the check closes the form right after setting it.
        /// </summary>
        private void GUISet(WorkStep _WS)
        {
            switch (_WS)
            {
                case WorkStep.WSE_NONE:
                case WorkStep.WSE_CHECK_ENVIRONMENT:
                    {
                        pbAlert.Visible = false;
                        lb_ForApp.Visible = false;
                        lb_RequestDo.Visible = false;

                        lb_CloseWait.Visible = false;
                        ltbApps.Items.Clear();
                        ltbApps.Visible = false;
                        btRetry.Visible = false;
                        btCancel.Visible = false;

                        // Redraws at 0 before the timer starts, so a retry does not resume from
                        // the last angle.
                        RotationVal = 0;

                        rotateLoadingImage(pbLoading.Image, RotationVal);

                        lb_CheckEnviroment.Visible = true;
                        pbLoading.Visible = true;

                        timer1.Enabled = true;

                        // Forces the waiting view to paint now, since the queued check then runs
                        // on this same UI thread.
                        this.Refresh();
                    }
                    break;
                case WorkStep.WSE_ALERT_CANT_WORK:
                    {
                        pbAlert.Visible = true;
                        lb_ForApp.Visible = true;

                        lb_CloseWait.Visible = false;
                        lb_RequestDo.Visible = true;
                        btRetry.Visible = true;
                        ltbApps.Visible = true;
                        btCancel.Visible = true;

                        lb_CheckEnviroment.Visible = false;
                        pbLoading.Visible = false;

                        timer1.Enabled = false;

                        this.Refresh();
                        Util.Delay(1000, true);
                    }
                    break;
                case WorkStep.WSE_READY_TO_WORK:
                default:
                    break;
            }
        }

        private void frmItemMustBeClose_Load(object sender, EventArgs e)
        {
            TopLevel = true;

            workStep = WorkStep.WSE_CHECK_ENVIRONMENT;

            // Clearing first ensures that at most one check handler is bound.
            Check = null;

            switch (parsingInfoMgr.parsingType)
            {
                case Define.ParsingType.PTE_APP:
                    Check += new WorkUnitHandler(CheckApplication);
                    break;
                case Define.ParsingType.PTE_MOD:
                    Check += new WorkUnitHandler(CheckModules);
                    break;
                // No check is bound here, so CallCheck closes the form as not ready.
                case Define.ParsingType.PTE_FW:
                    break;
            }


            CallCheck();

        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Wraps at a full turn: 315 + 45 = 360 becomes 0.
            RotationVal = ((RotationVal + 45) == 360) ? 0 : RotationVal + 45;

            rotateLoadingImage(pbLoading.Image, RotationVal);
            pbLoading.Refresh();
        }


        /// <summary>
        /// Draws over the given image in place, clearing it and redrawing the resource image
        /// rotated about its centre; a 120x120 image pivots at (60, 60).
        /// </summary>
        private void rotateLoadingImage(Image image, float angle)
        {
            Graphics g = Graphics.FromImage(image);

            System.Drawing.Drawing2D.Matrix mtx = new System.Drawing.Drawing2D.Matrix();

            Point p = new Point(image.Width / 2, image.Height / 2);

            mtx.RotateAt(angle, p);
            g.Transform = mtx;

            g.Clear(Color.Transparent);
            g.DrawImage(PribeVex.Properties.Resources.LoadngRotationImg, new PointF(0, 0));

            mtx.Dispose();
            g.Dispose();
        }


        private void btRetry_Click(object sender, EventArgs e)
        {
            // Going back to WSE_CHECK_ENVIRONMENT makes CallCheck show the waiting view again
            // before rechecking.
            workStep = WorkStep.WSE_CHECK_ENVIRONMENT;
            CallCheck();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Closing in WSE_ALERT_CANT_WORK makes IsReadyToWork return false.
            workStep = WorkStep.WSE_ALERT_CANT_WORK;
            Close();
        }

        private void CallCheck()
        {
            if (Check == null)
            {
                workStep = WorkStep.WSE_ALERT_CANT_WORK;
                Close();
            }
            else
            {
                GUISet(workStep);
                // Posts the check to the message queue, so the caller returns first and the check
                // runs later on the UI thread.
                BeginInvoke(Check);
            }
        }
    }
}

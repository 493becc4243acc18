using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace PribeVex
{
    partial class frmItemMustBeClose : System.Windows.Forms.Form
    {
        /// <summary>
        /// Windows Form 디자이너에서 필요합니다.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        private System.Windows.Forms.Button btRetry;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.ListBox ltbApps;
        private System.Windows.Forms.PictureBox pbAlert;
        private System.Windows.Forms.Label lb_ForApp;
        private System.Windows.Forms.Label lb_RequestDo;
        private System.Windows.Forms.PictureBox pbLoading;
        private System.Windows.Forms.Timer timer1;
        private Label lb_CheckEnviroment;
        private Label lb_CloseWait;

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmItemMustBeClose));
            this.ltbApps = new System.Windows.Forms.ListBox();
            this.lb_ForApp = new System.Windows.Forms.Label();
            this.lb_RequestDo = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lb_CheckEnviroment = new System.Windows.Forms.Label();
            this.lb_CloseWait = new System.Windows.Forms.Label();
            this.pbLoading = new System.Windows.Forms.PictureBox();
            this.pbAlert = new System.Windows.Forms.PictureBox();
            this.btCancel = new System.Windows.Forms.Button();
            this.btRetry = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbAlert)).BeginInit();
            this.SuspendLayout();
            // 
            // ltbApps
            // 
            this.ltbApps.FormattingEnabled = true;
            this.ltbApps.ItemHeight = 12;
            this.ltbApps.Location = new System.Drawing.Point(12, 119);
            this.ltbApps.Name = "ltbApps";
            this.ltbApps.Size = new System.Drawing.Size(294, 88);
            this.ltbApps.TabIndex = 2;
            // 
            // lb_ForApp
            // 
            this.lb_ForApp.Font = new System.Drawing.Font("나눔고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_ForApp.ForeColor = System.Drawing.Color.White;
            this.lb_ForApp.Location = new System.Drawing.Point(58, 12);
            this.lb_ForApp.Name = "lb_ForApp";
            this.lb_ForApp.Size = new System.Drawing.Size(248, 40);
            this.lb_ForApp.TabIndex = 4;
            this.lb_ForApp.Text = "업데이트 대상 Application이 구동 중이므로 업데이트를 진행할 수 없습니다.";
            this.lb_ForApp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb_RequestDo
            // 
            this.lb_RequestDo.Font = new System.Drawing.Font("나눔고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_RequestDo.ForeColor = System.Drawing.Color.White;
            this.lb_RequestDo.Location = new System.Drawing.Point(12, 64);
            this.lb_RequestDo.Name = "lb_RequestDo";
            this.lb_RequestDo.Size = new System.Drawing.Size(294, 40);
            this.lb_RequestDo.TabIndex = 5;
            this.lb_RequestDo.Text = "아래에 명시된 Application을 종료 후 패치를 수행하시려면 \"다시 시도\" 버튼을, 업데이트를 취소하려면 \"취소\" 버튼을 클릭하십시오.";
            this.lb_RequestDo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lb_CheckEnviroment
            // 
            this.lb_CheckEnviroment.Font = new System.Drawing.Font("나눔고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_CheckEnviroment.ForeColor = System.Drawing.Color.White;
            this.lb_CheckEnviroment.Location = new System.Drawing.Point(32, 24);
            this.lb_CheckEnviroment.Name = "lb_CheckEnviroment";
            this.lb_CheckEnviroment.Size = new System.Drawing.Size(257, 40);
            this.lb_CheckEnviroment.TabIndex = 7;
            this.lb_CheckEnviroment.Text = "업데이트 진행 가능 여부를 파악하고 있습니다. 잠시 기다려 주십시오.";
            this.lb_CheckEnviroment.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb_CloseWait
            // 
            this.lb_CloseWait.Font = new System.Drawing.Font("나눔고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_CloseWait.ForeColor = System.Drawing.Color.White;
            this.lb_CloseWait.Location = new System.Drawing.Point(12, 60);
            this.lb_CloseWait.Name = "lb_CloseWait";
            this.lb_CloseWait.Size = new System.Drawing.Size(294, 52);
            this.lb_CloseWait.TabIndex = 8;
            this.lb_CloseWait.Text = "아래의 프로그램을 종료 후 패치를 수행합니다.\r\n명시된 프로그램이 모두 종료되기를 기다리거나 직접 종료하여 주십시오.\r\n패치 진행을 원치 않는다면 \"취소\"버튼을 클릭하십시오.";
            this.lb_CloseWait.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbLoading
            // 
            this.pbLoading.BackColor = System.Drawing.Color.Transparent;
            this.pbLoading.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbLoading.Image = global::PribeVex.Properties.Resources.LoadngRotationImg;
            this.pbLoading.Location = new System.Drawing.Point(98, 94);
            this.pbLoading.Name = "pbLoading";
            this.pbLoading.Size = new System.Drawing.Size(120, 120);
            this.pbLoading.TabIndex = 6;
            this.pbLoading.TabStop = false;
            // 
            // pbAlert
            // 
            this.pbAlert.Image = global::PribeVex.Properties.Resources.주의경고40x40;
            this.pbAlert.Location = new System.Drawing.Point(12, 12);
            this.pbAlert.Name = "pbAlert";
            this.pbAlert.Size = new System.Drawing.Size(40, 40);
            this.pbAlert.TabIndex = 3;
            this.pbAlert.TabStop = false;
            // 
            // btCancel
            // 
            this.btCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundImage")));
            this.btCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btCancel.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btCancel.ForeColor = System.Drawing.Color.White;
            this.btCancel.Location = new System.Drawing.Point(175, 220);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(131, 37);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "취소";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btRetry
            // 
            this.btRetry.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btRetry.BackgroundImage")));
            this.btRetry.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btRetry.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btRetry.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btRetry.ForeColor = System.Drawing.Color.White;
            this.btRetry.Location = new System.Drawing.Point(12, 220);
            this.btRetry.Name = "btRetry";
            this.btRetry.Size = new System.Drawing.Size(131, 37);
            this.btRetry.TabIndex = 0;
            this.btRetry.Text = "다시 시도";
            this.btRetry.UseVisualStyleBackColor = true;
            this.btRetry.Click += new System.EventHandler(this.btRetry_Click);
            // 
            // frmItemMustBeClose
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.HotTrack;
            this.ClientSize = new System.Drawing.Size(318, 269);
            this.Controls.Add(this.lb_CloseWait);
            this.Controls.Add(this.lb_CheckEnviroment);
            this.Controls.Add(this.pbLoading);
            this.Controls.Add(this.lb_RequestDo);
            this.Controls.Add(this.lb_ForApp);
            this.Controls.Add(this.pbAlert);
            this.Controls.Add(this.ltbApps);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btRetry);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmItemMustBeClose";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DRAVEZA-NTMS";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmItemMustBeClose_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbLoading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbAlert)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}

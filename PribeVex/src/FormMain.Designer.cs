using System.Windows.Forms;

namespace PribeVex
{
    partial class FormMain
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.mainStartWorker = new System.ComponentModel.BackgroundWorker();
            this.pgbUpdate = new System.Windows.Forms.ProgressBar();
            this.txtStateMsg = new System.Windows.Forms.TextBox();
            this.txtTopMsg = new System.Windows.Forms.TextBox();
            this.button_CallOption = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // mainStartWorker
            // 
            this.mainStartWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.mainStartWorker_DoWork);
            // 
            // pgbUpdate
            // 
            this.pgbUpdate.Location = new System.Drawing.Point(12, 216);
            this.pgbUpdate.Name = "pgbUpdate";
            this.pgbUpdate.Size = new System.Drawing.Size(426, 31);
            this.pgbUpdate.TabIndex = 1;
            // 
            // txtStateMsg
            // 
            this.txtStateMsg.BackColor = System.Drawing.SystemColors.Menu;
            this.txtStateMsg.Font = new System.Drawing.Font("나눔고딕", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txtStateMsg.Location = new System.Drawing.Point(13, 55);
            this.txtStateMsg.Multiline = true;
            this.txtStateMsg.Name = "txtStateMsg";
            this.txtStateMsg.Size = new System.Drawing.Size(425, 153);
            this.txtStateMsg.TabIndex = 2;
            this.txtStateMsg.TabStop = false;
            this.txtStateMsg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtTopMsg
            // 
            this.txtTopMsg.BackColor = System.Drawing.SystemColors.HotTrack;
            this.txtTopMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtTopMsg.Font = new System.Drawing.Font("나눔고딕", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txtTopMsg.ForeColor = System.Drawing.SystemColors.Window;
            this.txtTopMsg.Location = new System.Drawing.Point(127, 9);
            this.txtTopMsg.Multiline = true;
            this.txtTopMsg.Name = "txtTopMsg";
            this.txtTopMsg.Size = new System.Drawing.Size(197, 44);
            this.txtTopMsg.TabIndex = 3;
            this.txtTopMsg.TabStop = false;
            this.txtTopMsg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // button_CallOption
            // 
            this.button_CallOption.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_CallOption.BackgroundImage")));
            this.button_CallOption.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_CallOption.FlatStyle = FlatStyle.Popup;
            this.button_CallOption.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.button_CallOption.ForeColor = System.Drawing.Color.White;
            this.button_CallOption.Location = new System.Drawing.Point(363, 14);
            this.button_CallOption.Name = "button_CallOption";
            this.button_CallOption.Size = new System.Drawing.Size(75, 27);
            this.button_CallOption.TabIndex = 4;
            this.button_CallOption.Text = "옵션";
            this.button_CallOption.UseVisualStyleBackColor = true;
            this.button_CallOption.Visible = false;
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.Transparent;
            this.btnExit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnExit.BackgroundImage")));
            this.btnExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnExit.FlatStyle = FlatStyle.Popup;
            this.btnExit.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btnExit.ForeColor = System.Drawing.Color.White;
            this.btnExit.Location = new System.Drawing.Point(324, 251);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(114, 42);
            this.btnExit.TabIndex = 0;
            this.btnExit.Text = "업데이트 중단";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Visible = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.HotTrack;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(452, 299);
            this.ControlBox = false;
            this.Controls.Add(this.button_CallOption);
            this.Controls.Add(this.txtTopMsg);
            this.Controls.Add(this.txtStateMsg);
            this.Controls.Add(this.pgbUpdate);
            this.Controls.Add(this.btnExit);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("나눔고딕", 8.999999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FormMain_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.ComponentModel.BackgroundWorker mainStartWorker;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.ProgressBar pgbUpdate;
        private System.Windows.Forms.TextBox txtStateMsg;
        private System.Windows.Forms.TextBox txtTopMsg;
        private System.Windows.Forms.Button button_CallOption;
    }
}

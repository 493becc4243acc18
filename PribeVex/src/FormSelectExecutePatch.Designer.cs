namespace PribeVex
{
    partial class FormSelectExecutePatch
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
            this.txtTopMsg = new System.Windows.Forms.TextBox();
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.btnPatch = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtTopMsg
            // 
            this.txtTopMsg.BackColor = System.Drawing.SystemColors.HotTrack;
            this.txtTopMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtTopMsg.Font = new System.Drawing.Font("나눔고딕", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txtTopMsg.ForeColor = System.Drawing.SystemColors.Window;
            this.txtTopMsg.Location = new System.Drawing.Point(12, 9);
            this.txtTopMsg.Name = "txtTopMsg";
            this.txtTopMsg.ReadOnly = true;
            this.txtTopMsg.Size = new System.Drawing.Size(294, 19);
            this.txtTopMsg.TabIndex = 3;
            this.txtTopMsg.Text = "[업데이트 안내]";
            this.txtTopMsg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtMessage
            // 
            this.txtMessage.BackColor = System.Drawing.SystemColors.Menu;
            this.txtMessage.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txtMessage.Location = new System.Drawing.Point(12, 38);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ReadOnly = true;
            this.txtMessage.Size = new System.Drawing.Size(294, 130);
            this.txtMessage.TabIndex = 0;
            this.txtMessage.TabStop = false;
            // 
            // btnPatch
            // 
            this.btnPatch.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnPatch.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btnPatch.ForeColor = System.Drawing.Color.White;
            this.btnPatch.Location = new System.Drawing.Point(12, 180);
            this.btnPatch.Name = "btnPatch";
            this.btnPatch.Size = new System.Drawing.Size(131, 37);
            this.btnPatch.TabIndex = 1;
            this.btnPatch.Text = "업데이트";
            this.btnPatch.Click += new System.EventHandler(this.btnPatch_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCancel.Font = new System.Drawing.Font("나눔고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(175, 180);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(131, 37);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "취소";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormSelectExecutePatch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.HotTrack;
            this.ClientSize = new System.Drawing.Size(318, 229);
            this.Controls.Add(this.txtTopMsg);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.btnPatch);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormSelectExecutePatch";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DRAVEZA-NTMS";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox txtTopMsg;
        private System.Windows.Forms.TextBox txtMessage;
        private System.Windows.Forms.Button btnPatch;
        private System.Windows.Forms.Button btnCancel;
    }
}

using System;
using System.Windows.Forms;

namespace PribeVex
{
    /// <summary>
    /// 버전체크에서 받은 업데이트 메시지를 보여주고 업데이트 여부를 묻는다.
    /// </summary>
    public partial class FormSelectExecutePatch : Form
    {
        /// <summary>
        /// 업데이트 버튼이면 true, 취소 버튼이면 false
        /// </summary>
        public bool DoPatch { get; private set; }

        public FormSelectExecutePatch()
        {
            InitializeComponent();

            DravezaSpec spec = DravezaSpec.Instance;
            txtMessage.Lines = new String[] { spec.VC_UPDATE_MESSAGE1, spec.VC_UPDATE_MESSAGE2, spec.VC_UPDATE_MESSAGE3, spec.VC_UPDATE_MESSAGE4, spec.VC_UPDATE_MESSAGE5 };
        }

        void btnPatch_Click(object sender, EventArgs e)
        {
            DoPatch = true;
            Close();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            DoPatch = false;
            Close();
        }
    }
}

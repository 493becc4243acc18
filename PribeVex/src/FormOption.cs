/*
 * Lets the user pick one update target from InfoData's patch targets, preselecting the last
 * choice; the update button saves that choice, sets DoPatch and closes, so callers read DoPatch
 * after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PribeVex
{
    /// <summary>
    /// 인자로 대상이 정해지지 않았을 때 FileList.ini 의 대상 중 업데이트할 프로그램을 선택한다.
    /// </summary>
    public partial class FormOption : Form
    {
        /// <summary>
        /// 업데이트 버튼으로 닫혔으면 true, 그 밖의 방법으로 닫혔으면 false
        /// </summary>
        public bool DoPatch { get; private set; }

        /// <summary>
        /// Keys in list-box order, so SelectedIndex maps back to a target key.
        /// </summary>
        private readonly List<String> fileIndexes = new List<String>();

        public FormOption()
        {
            InitializeComponent();

            foreach (var target in InfoData.Instance.PatchTargetInfos)
            {
                fileIndexes.Add(target.Key);
                ltbTargets.Items.Add(String.Format("[{0}] {1}", target.Key, target.Value.GetElement("FILE_NAME")));
            }
            // An unknown last choice gives IndexOf -1, which Math.Max turns into the first item;
            // with no targets the button is disabled.
            if (0 < fileIndexes.Count)
                ltbTargets.SelectedIndex = Math.Max(0, fileIndexes.IndexOf(InfoData.Instance.LastSelectedFileType));
            else
                btnPatch.Enabled = false;
        }

        void btnPatch_Click(object sender, EventArgs e)
        {
            InfoData.Instance.LastSelectedFileType = fileIndexes[ltbTargets.SelectedIndex];
            InfoData.Instance.SaveOptionSet();
            DoPatch = true;
            Close();
        }

        void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}

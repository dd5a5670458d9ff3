/*
 * A centered 400×60 window whose progress bar and status label are public for callers to update.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlriVex.View
{
    /// <summary>
    /// 下载窗口：进度条和状态
    /// </summary>
    public class DownloadForm : BaseForm
    {
        public ProgressBar ProgressBar { get; } = new ProgressBar { Dock = DockStyle.Top };
        public Label StatusLabel { get; } = new Label { Dock = DockStyle.Fill, Text = "Downloading..." };

        public DownloadForm()
        {
            ClientSize = new Size(400, 60);
            StartPosition = FormStartPosition.CenterScreen;
            // The label is added first so the bar docks to the top first and the label fills what
            // remains.
            Controls.Add(StatusLabel);
            Controls.Add(ProgressBar);
        }
    }
}

using System;

namespace AutorunApp
{
    public class ProgressForm : System.Windows.Forms.Form
    {
        public DelegateProgress m_DelegateProgress;
        private DateTime m_BeginTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DownloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelFile = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // DownloadProgressBar
            // 
            this.DownloadProgressBar.Location = new System.Drawing.Point(12, 37);
            this.DownloadProgressBar.Name = "DownloadProgressBar";
            this.DownloadProgressBar.Size = new System.Drawing.Size(225, 23);
            this.DownloadProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.DownloadProgressBar.TabIndex = 0;
            this.DownloadProgressBar.Click += new System.EventHandler(this.DownloadProgressBar_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(268, 34);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(85, 26);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "*Cancel*";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelFile
            // 
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(12, 9);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(20, 13);
            this.labelFile.TabIndex = 3;
            this.labelFile.Text = "file";
            this.labelFile.Click += new System.EventHandler(this.labelFile_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(12, 73);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(10, 13);
            this.labelStatus.TabIndex = 4;
            this.labelStatus.Text = "-";
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(365, 95);
            this.ControlBox = false;
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.DownloadProgressBar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public ProgressForm()
        {
            m_DelegateProgress = new DelegateProgress(UpdateProgress);
            m_BeginTime = DateTime.Now;

            InitializeComponent();

            this.buttonCancel.Text = Program.m_DB.GetLocalized("Cancel");
        }

        public void UpdateProgress(string strFile, long downloaded, long total)
        {
            labelFile.Text = strFile;
            // Bar and end in bytes: the download is over at its last byte, not its last whole KB
            long downloaded_bytes = downloaded, total_bytes = total;

            // Divide by 1024 to show kilobytes
            downloaded = downloaded / 1024;
            total = total / 1024;

            if (total_bytes > 0)
            {
                DownloadProgressBar.Value = (int)((100 * downloaded_bytes) / total_bytes);

                if (downloaded > 0)
                {
                    TimeSpan elapsed = DateTime.Now - m_BeginTime;
                    long total_time = (total * (long)elapsed.TotalSeconds) / downloaded;
                    long total_seconds = (long)elapsed.TotalSeconds;
                    long speed = total_seconds > 0 ? (downloaded / total_seconds) : 0;
                    long remaining_seconds = total_time - total_seconds;

                    labelStatus.Text = Program.m_DB.GetLocalized("DownloadStatus");
                    labelStatus.Text = labelStatus.Text.Replace("${DOWNLOADED}", downloaded.ToString());
                    labelStatus.Text = labelStatus.Text.Replace("${TOTAL}", total.ToString());
                    labelStatus.Text = labelStatus.Text.Replace("${SPEED}", speed.ToString());
                    labelStatus.Text = labelStatus.Text.Replace("${TIME}", remaining_seconds.ToString());
                }

                if (total_bytes == downloaded_bytes)
                {
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
            }
        }

        private void labelFile_Click(object sender, EventArgs e)
        {

        }

        private void DownloadProgressBar_Click(object sender, EventArgs e)
        {

        }
        
        #region private

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar DownloadProgressBar;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.Label labelStatus;

        #endregion

    }
}

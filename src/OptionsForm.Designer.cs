namespace AutorunApp
{
    partial class OptionsForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TabControl OptionsTabControl;
        private System.Windows.Forms.TabPage GraphicsTabPage;
        private System.Windows.Forms.TabPage tabPage2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.OptionsTabControl = new System.Windows.Forms.TabControl();
            this.GraphicsTabPage = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.OptionsTabControl.SuspendLayout();
            this.SuspendLayout();
            // OptionsTabControl
            this.OptionsTabControl.Controls.Add(this.GraphicsTabPage);
            this.OptionsTabControl.Controls.Add(this.tabPage2);
            this.OptionsTabControl.Location = new System.Drawing.Point(12, 12);
            this.OptionsTabControl.Name = "OptionsTabControl";
            this.OptionsTabControl.SelectedIndex = 0;
            this.OptionsTabControl.Size = new System.Drawing.Size(454, 258);
            this.OptionsTabControl.TabIndex = 0;
            // GraphicsTabPage
            this.GraphicsTabPage.Location = new System.Drawing.Point(4, 22);
            this.GraphicsTabPage.Name = "GraphicsTabPage";
            this.GraphicsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.GraphicsTabPage.Size = new System.Drawing.Size(446, 232);
            this.GraphicsTabPage.TabIndex = 0;
            this.GraphicsTabPage.Text = "*Graphiques*";
            this.GraphicsTabPage.UseVisualStyleBackColor = true;
            this.GraphicsTabPage.Click += new System.EventHandler(this.GraphicsTabPage_Click);
            // tabPage2
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(433, 234);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // OptionsForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 329);
            this.Controls.Add(this.OptionsTabControl);
            this.Name = "OptionsForm";
            this.Text = "OptionsForm";
            this.OptionsTabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

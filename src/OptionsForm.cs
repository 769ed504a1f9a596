/*
 * Options window whose constructor builds the tab control and its two tab pages through
 * InitializeComponent.
 */
using System;
using System.Windows.Forms;

namespace AutorunApp
{
    public partial class OptionsForm : Form
    {
        public OptionsForm()
        {
            InitializeComponent();
        }

        private void GraphicsTabPage_Click(object sender, EventArgs e)
        {
        }
    }
}

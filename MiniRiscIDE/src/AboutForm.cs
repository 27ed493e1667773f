/*
 * Shows the About dialog. The designer lays out the logo, the label and the Close button, and the
 * Load handler fills the label with the product and credit text.
 */
using System;
using System.Windows.Forms;

namespace MiniRisc_IDE
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AboutForm_Load(object sender, EventArgs e)
        {
            // The label auto-sizes to fit this text.
            aboutLabel.Text = "MiniRISC IDE RC1 for Logsys Spartan3E board\n\n     Kovács Anna\n     Szabó Péter\n     Tóth Gergely\n\n     2014";
        }
    }
}

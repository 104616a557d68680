using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class AboutBox1 : Form
    {
        /// <summary>
        /// Shows the program information MainForm keeps and the versions of the firmware files,
        /// in thousandths (3405 is shown as 3.405).
        /// </summary>
        public AboutBox1(int module_version, int master_version)
        {
            InitializeComponent();

            this.Text = "About " + Program.main_form.PROGRAM_NAME;
            labelProductName.Text = Program.main_form.PROGRAM_NAME;
            labelVersion.Text = "Master firmware: " + (master_version / 1000d).ToString("0.000") + "    Module firmware: " + (module_version / 1000d).ToString("0.000");
            labelCopyright.Text = Program.main_form.COPYRIGHT_INFO;
            labelCompanyName.Text = Program.main_form.COMPANY_NAME;
            textBoxDescription.Lines = Program.main_form.PROGRAM_DESCRIPTION;
        }

        /// <summary>
        /// The box is shown modeless, so OK closes it.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

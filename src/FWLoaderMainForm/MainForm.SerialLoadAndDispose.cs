/*
 * Holds two main-form button handlers. One reads the device serial number, connecting the
 * interface first if needed. The other lets the user pick a firmware archive and processes its
 * program and data parts. Both disable the form's buttons while they run, log any exception
 * instead of rethrowing it, and then re-enable the buttons.
 */
#pragma warning disable 1591

using System;
using System.Windows.Forms;
using System.IO;

namespace FWLoaderMainForm
{
	// Summary:
	//     Represents the main form of the application.
	public partial class MainForm : Form
	{

#region Device serial number

		private void GetDeviceSerial_button_Click(object sender, EventArgs e)
		{
			ButtonsEnable(this, false, ((Button)sender).Text);
			try
			{
				// Connects only when not already connected. On a failed connection the buttons are
				// re-enabled here, because the early return skips the final re-enable.
				if (interface_connected == false) if (SetInterface() == false)
					{
						Show_and_Save_Log("Cancel update\r\n", true);
						ButtonsEnable(this, true, ((Button)sender).Text);
						return;
					}
				Read_Serial_Device(get_address_ID(), true);
				EnableCreateDeviceIdButton();

				toolStripStatus_SN_Label.Text = "";
			}
			catch (Exception error)
			{
				Show_and_Save_Log("\r\n" + error.Message + "\r\n", true);
			}
			ButtonsEnable(this, true, ((Button)sender).Text);
		}

	#endregion

	#region Other

		public void Load_File_button_Click(object sender, EventArgs e)
		{
			ButtonsEnable(this, false, ((Button)sender).Text);
			try
			{

				// The Master radio button picks the master firmware folder and default name;
				// otherwise the module ones are used.
				if (Master_radioButton.Checked)
				{
					openFileDialog1.InitialDirectory = Application.StartupPath + "\\Master Firmware\\";
					openFileDialog1.FileName = master_main_file_name + ".a00";
					openFileDialog1.Filter = "out files (*.a00)|*.a00|All files (*.*)|*.*";
				}
				else
				{
					openFileDialog1.InitialDirectory = Application.StartupPath + "\\Module Firmware\\";
					openFileDialog1.FileName = module_main_file_name + ".a00";
					openFileDialog1.Filter = "out files (*.a00)|*.a00|All files (*.*)|*.*";
				}


				if (openFileDialog1.ShowDialog() == DialogResult.OK)
				{
					// The flag stays false if either archive step throws, so it is set true only
					// after both succeed.
					flag_file_ready = false;
					string workDir = Application.StartupPath;
					// Strips the file name from the full path, so "C:\fw\x.a00" minus "x.a00"
					// leaves "C:\fw\" as the current directory.
					System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
					ProcessProgramArchive();
					ProcessDataArchive();
					flag_file_ready = true;
				}
				else flag_file_ready = false;

			}
			catch (Exception error)
			{
				Show_and_Save_Log("\r\n" + error.Message + "\r\n", true);
			}
			ButtonsEnable(this, true, ((Button)sender).Text);
		}

		#endregion

		#region Form load


			private void MainForm_Load(object sender, EventArgs e)
		{
		}


		#endregion

		protected override void Dispose(bool disposing)
		{
			// Components are released only on explicit disposal, not during finalization.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
	}
}

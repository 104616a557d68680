/*
 * Keeps named snapshots of the working firmware and calibration files as subfolders of a Projects
 * folder beside the executable. The constructor lists those subfolders, one list entry per folder
 * name. Create and Update copy the eight working files (four firmware files from the Master
 * Firmware and Module Firmware folders and four CSV files from Calibration Files) into a snapshot.
 * Get copies a snapshot back over the working files and then has the main form re-read its
 * firmware versions. Get, Update and Delete build their folder path from the selected list entry,
 * so list entries must stay equal to folder names on disk.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace FWLoaderMainForm
{
    public partial class Form_Projects : Form
    {
        /// <summary>
        /// Builds the controls, creates the file dialog used by Import and Export, then fills the
        /// list from the Projects folder.
        /// </summary>
        public Form_Projects()
        {
            InitializeComponent();

            // InitializeComponent never assigns openFileDialog1, so it has to be created here
            // before Import or Export can call ShowDialog on it.
            openFileDialog1 = new OpenFileDialog();

            // If the Projects folder is missing or cannot be read, the exception is swallowed and
            // the list stays empty, so the form still opens.
            try
            {
                // GetDirectories returns full paths. GetFileName keeps only the last segment,
                // whole, so a name with a dot is listed as it is on disk.
                System.String[] folders = System.IO.Directory.GetDirectories(Application.StartupPath + "\\Projects\\");
                foreach (string folder in folders)
                {
                    checkedListBoxProjects.Items.Add(System.IO.Path.GetFileName(folder));
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// When the form is shown modally, setting DialogResult closes it. Get Project also returns
        /// OK, so the caller cannot use the result to tell whether any files were replaced.
        /// </summary>
        private void exit_project_button_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Asks for a name and turns it away if it is already listed or already on disk. Otherwise
        /// it creates the folder, snapshots the current working files into it and lists it.
        /// </summary>
        private void create_project_button_Click(object sender, EventArgs e)
        {
            try
            {
                // InputBox returns an empty string both on Cancel and on a blank entry, so the
                // check below ignores both.
                string new_project = Microsoft.VisualBasic.Interaction.InputBox("Please enter a project name", "Create New Project", "", -1, -1);
                if (new_project != "")
                {
                    // Dots are stored as underscores. For example, "v1.2" is stored and listed
                    // as "v1_2".
                    new_project = new_project.Replace('.', '_');

                    // The comparison runs after the dot replacement and is exact and
                    // case-sensitive. So "v1.2" matches an existing "v1_2", but "Alpha" does not
                    // match "alpha".
                    bool break_out = false;
                    for (int i = 0; i < checkedListBoxProjects.Items.Count; i++)
                    {
                        if (checkedListBoxProjects.Items[i].ToString() == new_project)
                        {
                            break_out = true;
                            MessageBox.Show("Folder: " + new_project + " already exits. Use [Delete Project] to remove first before creating a new one.");
                        }
                    }
                    if (!break_out)
                    {
                        string path = Application.StartupPath + "\\Projects\\" + new_project;

                        // This disk check catches folders the list does not show, for example ones
                        // created after the form opened. It also catches names that differ from a
                        // listed entry only in letter case, because Windows folder names ignore
                        // case.
                        if (!Directory.Exists(Application.StartupPath + "\\Projects\\" + new_project))
                        {
                            Directory.CreateDirectory(path);
                            // If CopyFiles reports missing files, the new folder stays on disk but
                            // gets no list entry until the form is reopened and rescans Projects.
                            if (CopyFiles(path))
                            {
                                checkedListBoxProjects.Items.Add(new_project);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Folder: " + new_project + " already exits. Use [Delete Project] to remove first before creating a new one.");
                        }
                    }
                }
            }
            catch
            {
                // Any exception ends here, for example one from Directory.CreateDirectory when the
                // name holds characters that are not allowed in a path.
                MessageBox.Show("Can not create the named new project");
            }
        }

        /// <summary>
        /// Copies the selected project's eight files over the working folders, has the main form
        /// re-read firmware versions from them, and closes the form with OK. With no selection
        /// nothing happens.
        /// </summary>
        private void get_project_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (checkedListBoxProjects.SelectedIndex != -1)
                {
                    // The list holds strings, so concatenating the item appends its folder name.
                    string path = Application.StartupPath + "\\Projects\\" + checkedListBoxProjects.Items[checkedListBoxProjects.SelectedIndex];

                    // The result is not checked. If a file is missing, UpdateFiles shows its
                    // message and the main form still re-reads and the form still closes. Files
                    // copied before the failing one have already been replaced.
                    UpdateFiles(path);

                    // This must run after UpdateFiles so that the main form reads the files just
                    // copied in.
                    Program.main_form.Read_Firmware_Version_From_Files();

                    this.DialogResult = DialogResult.OK;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the selected project folder with all its contents after a Yes/No confirmation,
        /// then removes its list entry.
        /// </summary>
        private void del_project_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (checkedListBoxProjects.SelectedIndex != -1)
                {
                    string path = Application.StartupPath + "\\Projects\\" + checkedListBoxProjects.Items[checkedListBoxProjects.SelectedIndex];

                    if (MessageBox.Show("Are you sure to delete this project:\r\n" + path, "Remove a Project", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                    // Recursive delete. If it throws, for example because a file is in use, the
                    // RemoveAt below is skipped, so the entry stays listed and the catch shows its
                    // message.
                    Directory.Delete(path, true);
                    // Removing the entry only after a successful delete keeps the list matching
                    // the folders on disk.
                    checkedListBoxProjects.Items.RemoveAt(checkedListBoxProjects.SelectedIndex);
                }
            }
            catch
            {
                MessageBox.Show("Can not delete the selected project");
            }
        }

        /// <summary>
        /// Overwrites the selected snapshot with the current working files. Any failure is reported
        /// by CopyFiles itself, and the result is ignored.
        /// </summary>
        private void update_project_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (checkedListBoxProjects.SelectedIndex != -1)
                {
                    string path = Application.StartupPath + "\\Projects\\" + checkedListBoxProjects.Items[checkedListBoxProjects.SelectedIndex];
                    CopyFiles(path);
                }
            }
            catch
            {
            }
        }

        private void checkedListBoxProjects_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Copies the eight working files into dest_dir, overwriting, and returns true only when
        /// nothing was reported missing. The first exception stops the remaining copies and
        /// replaces the report with its message. For example, if Master Firmware lacks the .a10
        /// file, the .a00 copy is kept, File.Copy throws FileNotFoundException, the six later files
        /// are not copied, and the user sees the exception text.
        /// </summary>
        private bool CopyFiles(string dest_dir)
        {
            // Gets one "\r\n" plus path for each file that is absent after copying. An empty
            // string means every file arrived.
            string missing_files = "";

            try
            {
                // The trailing separator lets each file name be appended directly.
                dest_dir += @"\";

                // File.Delete does not throw when the file is absent, so a newly created project
                // folder passes this step.
                File.Delete(dest_dir + MainForm.master_main_file_name + ".a00");
                File.Copy(Application.StartupPath + "\\Master Firmware\\" + MainForm.master_main_file_name + ".a00", dest_dir + MainForm.master_main_file_name + ".a00", true);

                if (!File.Exists(dest_dir + MainForm.master_main_file_name + ".a00"))
                {
                    missing_files += "\r\n" + dest_dir + MainForm.master_main_file_name + ".a00";
                }

                File.Delete(dest_dir + MainForm.master_main_file_name + ".a10");
                File.Copy(Application.StartupPath + "\\Master Firmware\\" + MainForm.master_main_file_name + ".a10", dest_dir + MainForm.master_main_file_name + ".a10", true);
                if (!File.Exists(dest_dir + MainForm.master_main_file_name + ".a10"))
                {
                    missing_files += "\r\n" + dest_dir + MainForm.master_main_file_name + ".a10";
                }

                File.Delete(dest_dir + MainForm.module_main_file_name + ".a00");
                File.Copy(Application.StartupPath + "\\Module Firmware\\" + MainForm.module_main_file_name + ".a00", dest_dir + MainForm.module_main_file_name + ".a00", true);
                if (!File.Exists(dest_dir + MainForm.module_main_file_name + ".a00"))
                {
                    missing_files += "\r\n" + dest_dir + MainForm.module_main_file_name + ".a00";
                }

                File.Delete(dest_dir + MainForm.module_main_file_name + ".a10");
                File.Copy(Application.StartupPath + "\\Module Firmware\\" + MainForm.module_main_file_name + ".a10", dest_dir + MainForm.module_main_file_name + ".a10", true);
                if (!File.Exists(dest_dir + MainForm.module_main_file_name + ".a10"))
                {
                    missing_files += "\r\n" + dest_dir + MainForm.module_main_file_name + ".a10";
                }

                File.Delete(dest_dir + "database_defaults_master.csv");
                File.Copy(Application.StartupPath + "\\Calibration Files\\database_defaults_master.csv", dest_dir + "database_defaults_master.csv", true);
                if (!File.Exists(dest_dir + "database_defaults_master.csv"))
                {
                    missing_files += "\r\n" + dest_dir + "database_defaults_master.csv";
                }

                File.Delete(dest_dir + "master_eeprom_struct.csv");
                File.Copy(Application.StartupPath + "\\Calibration Files\\master_eeprom_struct.csv", dest_dir + "master_eeprom_struct.csv", true);
                if (!File.Exists(dest_dir + "master_eeprom_struct.csv"))
                {
                    missing_files += "\r\n" + dest_dir + "master_eeprom_struct.csv";
                }

                File.Delete(dest_dir + "database_defaults_modules.csv");
                File.Copy(Application.StartupPath + "\\Calibration Files\\database_defaults_modules.csv", dest_dir + "database_defaults_modules.csv", true);
                if (!File.Exists(dest_dir + "database_defaults_modules.csv"))
                {
                    missing_files += "\r\n" + dest_dir + "database_defaults_modules.csv";
                }

                File.Delete(dest_dir + "modules_eeprom_struct.csv");
                File.Copy(Application.StartupPath + "\\Calibration Files\\modules_eeprom_struct.csv", dest_dir + "modules_eeprom_struct.csv", true);
                if (!File.Exists(dest_dir + "modules_eeprom_struct.csv"))
                {
                    missing_files += "\r\n" + dest_dir + "modules_eeprom_struct.csv";
                }

            }
            catch (Exception ex)
            {
                // Replaces any names collected so far with the exception text, so the message
                // shows only the error.
                missing_files = ex.Message;
            }

            if (missing_files != "")
            {
                MessageBox.Show("Missing file(s):" + missing_files);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the eight files from a snapshot folder over the working folders, in the same
        /// order as CopyFiles, overwriting without deleting first. A source file that is missing
        /// makes File.Copy throw. Copying then stops at that file, files earlier in the order are
        /// already replaced, and the message shows the exception text.
        /// </summary>
        private bool UpdateFiles(string src_dir)
        {
            string missing_files = "";

            try
            {
                src_dir += @"\";

                File.Copy(src_dir + MainForm.master_main_file_name + ".a00", Application.StartupPath + "\\Master Firmware\\" + MainForm.master_main_file_name + ".a00", true);
                if (!File.Exists(src_dir + MainForm.master_main_file_name + ".a00"))
                {
                    missing_files += "\r\n" + src_dir + MainForm.master_main_file_name + ".a00";
                }

                File.Copy(src_dir + MainForm.master_main_file_name + ".a10", Application.StartupPath + "\\Master Firmware\\" + MainForm.master_main_file_name + ".a10", true);
                if (!File.Exists(src_dir + MainForm.master_main_file_name + ".a10"))
                {
                    missing_files += "\r\n" + src_dir + MainForm.master_main_file_name + ".a10";
                }

                File.Copy(src_dir + MainForm.module_main_file_name + ".a00", Application.StartupPath + "\\Module Firmware\\" + MainForm.module_main_file_name + ".a00", true);
                if (!File.Exists(src_dir + MainForm.module_main_file_name + ".a00"))
                {
                    missing_files += "\r\n" + src_dir + MainForm.module_main_file_name + ".a00";
                }

                File.Copy(src_dir + MainForm.module_main_file_name + ".a10", Application.StartupPath + "\\Module Firmware\\" + MainForm.module_main_file_name + ".a10", true);
                if (!File.Exists(src_dir + MainForm.module_main_file_name + ".a10"))
                {
                    missing_files += "\r\n" + src_dir + MainForm.module_main_file_name + ".a10";
                }

                File.Copy(src_dir + "database_defaults_master.csv", Application.StartupPath + "\\Calibration Files\\database_defaults_master.csv", true);
                if (!File.Exists(src_dir + "database_defaults_master.csv"))
                {
                    missing_files += "\r\n" + src_dir + "database_defaults_master.csv";
                }

                File.Copy(src_dir + "master_eeprom_struct.csv", Application.StartupPath + "\\Calibration Files\\master_eeprom_struct.csv", true);
                if (!File.Exists(src_dir + "master_eeprom_struct.csv"))
                {
                    missing_files += "\r\n" + src_dir + "master_eeprom_struct.csv";
                }

                File.Copy(src_dir + "database_defaults_modules.csv", Application.StartupPath + "\\Calibration Files\\database_defaults_modules.csv", true);
                if (!File.Exists(src_dir + "database_defaults_modules.csv"))
                {
                    missing_files += "\r\n" + src_dir + "database_defaults_modules.csv";
                }

                File.Copy(src_dir + "modules_eeprom_struct.csv", Application.StartupPath + "\\Calibration Files\\modules_eeprom_struct.csv", true);
                if (!File.Exists(src_dir + "modules_eeprom_struct.csv"))
                {
                    missing_files += "\r\n" + src_dir + "modules_eeprom_struct.csv";
                }

            }
            catch (Exception ex) 
            {
                // As in CopyFiles, the exception text replaces the collected names.
                missing_files = ex.Message; 
            }

            if (missing_files != "")
            {
                MessageBox.Show("Missing file(s):" + missing_files);
                return false;
            }
            else
            {
                return true;
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the whole Projects folder, subfolders included, into the folder of whatever file
        /// the user picks. The button is created hidden in InitializeComponent.
        /// </summary>
        private void export_project_button_Click(object sender, EventArgs e)
        {
            //copy the main project to a selected dir, not used for now

            try
            {
                openFileDialog1.InitialDirectory = Application.StartupPath;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // Only the chosen file's folder is used; the file itself is never opened.
                    FileInfo file = new FileInfo(openFileDialog1.FileName);
                    string source_dir = Application.StartupPath + @"\Projects";

                    DirectoryInfo source = new DirectoryInfo(source_dir);
                    DirectoryInfo target = new DirectoryInfo(file.DirectoryName);


                    // If the chosen folder is Projects itself, CopyAll returns without copying. If
                    // it lies inside Projects, the project folder that holds it is skipped.
                    CopyAll(source, target);
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies everything in the chosen file's folder, subfolders included, into Projects. The
        /// list is not refreshed, so imported projects appear only after the form is reopened.
        /// </summary>
        private void import_project_button_Click(object sender, EventArgs e)
        {
            try
            {
                openFileDialog1.InitialDirectory = Application.StartupPath;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileInfo file = new FileInfo(openFileDialog1.FileName);
                    string target_dir = Application.StartupPath + @"\Projects";

                    DirectoryInfo source = new DirectoryInfo(file.DirectoryName);
                    DirectoryInfo target = new DirectoryInfo(target_dir);

                    CopyAll(source, target);
                }

            }
            catch { }
        }


        /// <summary>
        /// Copies the files and subfolders of source into target, overwriting files, so each
        /// project folder under Projects is copied whole.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Lower-casing both names makes the comparison case-insensitive, as Windows paths are,
            // so a folder is never copied onto itself.
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // Overwriting replaces files of the same name. Files that exist only in target are
                // kept.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subfolder the same way, except one that holds target, which would copy into itself.
            foreach (DirectoryInfo di in source.GetDirectories())
            {
                // A separator is appended to both sides so that a sibling with a longer name is
                // not taken for a parent. Example: source C:\L\Projects and target C:\L\Projects\A
                // give "c:\l\projects\a\". That string starts with "c:\l\projects\a\", so
                // subfolder A is skipped, but it does not start with "c:\l\projects\ab\", so
                // subfolder AB is copied.
                if (!(target.FullName + Path.DirectorySeparatorChar).ToLower().StartsWith(di.FullName.ToLower() + Path.DirectorySeparatorChar))
                    CopyAll(di, target.CreateSubdirectory(di.Name));
            }
        }
        /// <summary>
        /// Create, Delete and Update are enabled only when the main form's FULL_VERSION flag is
        /// set. Get and Exit are always available.
        /// </summary>
        private void Form_Projects_Load(object sender, EventArgs e)
        {
            if (!Program.main_form.FULL_VERSION)
            {
                create_project_button.Enabled = false;
                del_project_button.Enabled = false;
                update_project_button.Enabled = false;
            }
            else
            {
                create_project_button.Enabled = true;
                del_project_button.Enabled = true;
                update_project_button.Enabled = true;
            }
        }
    }
}

/*
 * Tests Load File, Get Firmware and Manage Projects > Get Project against the running program held
 * by the shared fixture, using firmware files made in temporary or working folders. Make_Out
 * writes a small .out file, and Make_Pair runs hex2000.exe under mono on it to produce an
 * .a00/.a10 pair. Each dialog is answered by registering an answer before the click that opens it,
 * because the click runs on the UI thread and only returns once its dialogs close. Tests that
 * change the working folders call Backup first and Restore in finally. Read_Versions sets up the
 * factory build with a versions file, and Factory_Off undoes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FWLoaderMainForm;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>Load File, Get Firmware and Manage Projects > Get Project, on files the tests make.</summary>
    [Collection("program")]
    public class FileTests
    {
        readonly ProgramFixture p;
        public FileTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// The program's working folders and latest_versions.txt sit here, so tests that write here
        /// must put the folders back.
        /// </summary>
        static string Startup => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Writes name.out whose first word is the version, as hex2000 reads it.</summary>
        static string Make_Out(string folder, string name, int version)
        {
            Directory.CreateDirectory(folder);
            string out_file = Path.Combine(folder, name + ".out");
            // The version goes in low byte first: 3450 is 0x0D7A, so the file starts 0x7A, 0x0D.
            File.WriteAllBytes(out_file, new byte[] { (byte)version, (byte)(version >> 8), 0x34, 0x12, 0x78, 0x56 });
            return out_file;
        }

        /// <summary>Makes name.a00/.a10 of that version in folder with the hex2000 stand-in.</summary>
        static void Make_Pair(string folder, string name, int version)
        {
            // Waiting for exit means the .a00/.a10 files are complete before the caller loads or
            // copies them.
            using (var hex = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Startup, "hex2000.exe") + "\" \"" + Make_Out(folder, name, version) + "\"") { UseShellExecute = false }))
                hex.WaitForExit();
        }

        /// <summary>Types the path in the file dialog's name box and presses its Open (or Save) button.</summary>
        internal static void Choose_File(Form dialog, string path)
        {
            var all = All(dialog).ToList();
            // The exact-type test and the DropDown style leave out the dialog's other combo boxes;
            // First throws if no such box exists.
            all.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            all.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        /// <summary>
        /// Pre-order walk: each child comes before its own descendants, down to every level.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Puts the working folders back from a copy and has the program read them again.</summary>
        void Restore(string backup)
        {
            foreach (string folder in new[] { "Master Firmware", "Module Firmware", "Calibration Files" })
            {
                // Deleting the whole folder also removes files the test added, which copying back
                // alone would leave behind.
                Directory.Delete(Path.Combine(Startup, folder), true);
                Directory.CreateDirectory(Path.Combine(Startup, folder));
                foreach (string f in Directory.GetFiles(Path.Combine(backup, folder)))
                    File.Copy(f, Path.Combine(Startup, folder, Path.GetFileName(f)));
            }
            Directory.Delete(backup, true);
            // Rereading on the UI thread makes the version boxes match the restored files for
            // later tests.
            p.Ui(() => p.Form.Read_Firmware_Version_From_Files());
        }

        string Backup()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each backup folder name is
            // unique.
            string backup = Path.Combine(Path.GetTempPath(), "fwloader_backup_" + Guid.NewGuid().ToString("N"));
            foreach (string folder in new[] { "Master Firmware", "Module Firmware", "Calibration Files" })
            {
                Directory.CreateDirectory(Path.Combine(backup, folder));
                // Only top-level files are copied, since GetFiles does not recurse; Restore puts
                // back exactly these.
                foreach (string f in Directory.GetFiles(Path.Combine(Startup, folder)))
                    File.Copy(f, Path.Combine(backup, folder, Path.GetFileName(f)));
            }
            return backup;
        }

        [Fact]
        public void Load_File_reads_the_chosen_pair_and_shows_its_name_and_version()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_load_" + Guid.NewGuid().ToString("N"));
            Make_Pair(folder, "SSG_master_test", 3450);
            try
            {
                // Load_File_button must be visible and enabled for Click, which needs the advanced
                // tools shown.
                p.ShowAdvanced();
                // With Master chosen, the loaded version goes to Version_Master_textBox.
                p.Ui(() => p.Get<RadioButton>("Master_radioButton").Checked = true);
                // The answer must be registered before the click, because the click blocks until
                // the file dialog closes.
                p.Answer("DialogForm", f => Choose_File(f, Path.Combine(folder, "SSG_master_test.a00")));
                p.Click("Load_File_button");
                Assert.Equal("SSG_master_test.a00", p.Get<TextBox>("fileName").Text);
                // The version 3450 written by Make_Pair is shown with three decimals as "3.450".
                Assert.Equal("3.450", p.Get<TextBox>("Version_Master_textBox").Text);
                // The six-byte .out written by Make_Out is expected to show up as a section of 3
                // words at 3f0000.
                Assert.Contains("Flash Program Section 3f0000  Words: 0x3", p.Log);
            }
            finally
            {
                Directory.Delete(folder, true);
                // The boxes go back to the working-folder versions, so later tests don't see this
                // file's version.
                p.Ui(() => p.Form.Read_Firmware_Version_From_Files());
            }
        }

        [Fact]
        public void Get_Firmware_converts_a_master_out_file_into_Master_Firmware_and_refuses_other_names()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_out_" + Guid.NewGuid().ToString("N"));
            string backup = Backup();
            // The finally deletes latest_versions.txt only when it was absent before, so a copy
            // the run leaves behind is removed.
            bool versions_file = File.Exists(Path.Combine(Startup, "latest_versions.txt"));
            try
            {
                p.ShowAdvanced();
                // Make_Out runs inside the answer, so the .out file is written only when the
                // dialog opens.
                p.Answer("DialogForm", f => Choose_File(f, Make_Out(folder, "SSG_master_x", 3460)));
                p.Click("generate_file_button");
                Assert.True(File.Exists(Path.Combine(Startup, "Master Firmware", "SSG_master_x.a00")));
                Assert.True(File.Exists(Path.Combine(Startup, "Master Firmware", "SSG_master_x.a10")));
                Assert.Equal("3.460", p.Get<TextBox>("Version_Master_textBox").Text);
                Assert.Contains("The files (*a00 *a10) for master were generated.", p.Log);

                p.Answer("DialogForm", f => Choose_File(f, Make_Out(folder, "firmware_x", 3470)));
                p.Click("generate_file_button");
                // EndsWith checks that the refusal is the last thing logged, so nothing was
                // generated after it.
                Assert.EndsWith("The file name should contain either \"SSG_master\" or \"SSG_module\", and \".out\" as parts of its file name \r\n", p.Log);
            }
            finally
            {
                // This static name outlives the test and is used by other tests to build paths, so
                // it is set back to SSG_master.
                MainForm.master_main_file_name = "SSG_master";
                if (!versions_file) File.Delete(Path.Combine(Startup, "latest_versions.txt"));
                Directory.Delete(folder, true);
                // Restore comes last so the rereading of versions sees the restored folders.
                Restore(backup);
            }
        }

        [Theory]
        [InlineData("misc_test")]
        [InlineData("misc.v2")]
        public void Get_Project_copies_the_project_into_the_working_folders_and_reads_the_versions_again(string name)
        {
            string project = Path.Combine(Startup, "Projects", name);
            // If Projects did not exist, the finally removes the whole folder that Make_Pair
            // creates here; otherwise it removes only this project.
            bool projects = Directory.Exists(Path.Combine(Startup, "Projects"));
            string backup = Backup();
            try
            {
                Make_Pair(project, "SSG_master", 3480);
                Make_Pair(project, "SSG_module", 3490);
                foreach (string f in Directory.GetFiles(Path.Combine(Startup, "Calibration Files")))
                    File.Copy(f, Path.Combine(project, Path.GetFileName(f)));
                File.WriteAllText(Path.Combine(project, "database_defaults_master.csv"),
                    File.ReadAllText(Path.Combine(project, "database_defaults_master.csv")).Replace(",65535,1,", ",65535,7,"));

                p.Answer("Form_Projects", f =>
                {
                    var list = (CheckedListBox)ProgramFixture.Member(f, "checkedListBoxProjects");
                    // IndexOf gives -1 for a missing name, which leaves no project selected.
                    list.SelectedIndex = list.Items.IndexOf(name);
                    // Press runs on the UI thread inside the timer tick, so Get Project finishes
                    // before Exit closes the dialog.
                    ProgramFixture.Press(f, "get_project_button");
                    ProgramFixture.Press(f, "exit_project_button");
                });
                p.Click("manageProjectsToolStripMenuItem");
                Assert.Equal("3.480", p.Get<TextBox>("Version_Master_textBox").Text);
                Assert.Equal("3.490", p.Get<TextBox>("Version_Module_textBox").Text);
                Assert.Equal("7", p.Get<TextBox>("Version_MasterDefault_textBox").Text);
                // The working copy of the module .a10 must match the project's file exactly.
                Assert.Equal(File.ReadAllText(Path.Combine(project, "SSG_module.a10")), File.ReadAllText(Path.Combine(Startup, "Module Firmware", "SSG_module.a10")));
            }
            finally
            {
                Directory.Delete(projects ? project : Path.Combine(Startup, "Projects"), true);
                Restore(backup);
            }
        }

        static string Versions => Path.Combine(Startup, "latest_versions.txt");

        /// <summary>A versions file of four lines, each "directory,date".</summary>
        static string Lines(string date) => string.Concat(Enumerable.Repeat("C:\\fw\\4551069-01," + date + "\r\n", 4));

        /// <summary>
        /// Makes this program the factory build with the public folder in use, writes the versions
        /// file (the shared folder is taken as there), and has Update All Masters read it (the interface choice that follows is cancelled).
        /// </summary>
        void Read_Versions(string text)
        {
            // share sets public_folder_exists, so the versions file in the program folder is used
            // as the shared one.
            p.Factory_Build(true, share: true);
            File.WriteAllText(Versions, text);
            // Messages is filled from the dialog timer on the UI thread, so it is locked here;
            // clearing it leaves only this run's message boxes.
            lock (p.Messages) p.Messages.Clear();
            p.Disconnect();
            p.ShowAdvanced();
            // Registered before the click, because Update_Master blocks until the interface dialog
            // is closed.
            p.Answer("form_Interface", f => ProgramFixture.Press(f, "cancel_button"));
            p.Click("Update_Master");
        }

        void Factory_Off()
        {
            p.Factory_Build(false);
            MainForm.master_main_file_name = "SSG_master";
            // File.Delete does not throw when the file is already gone.
            File.Delete(Versions);
        }

        [Fact]
        public void Get_Firmware_keeps_a_versions_file_whose_dates_could_not_be_read()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_out_" + Guid.NewGuid().ToString("N"));
            string backup = Backup();
            try
            {
                // Four lines whose date part cannot be parsed; the message checked next is the one
                // they produce.
                Read_Versions(Lines("no date"));
                Assert.Contains(p.Messages, m => m.Contains("Problem with the firmware or contant file(s)"));
                p.Answer("DialogForm", f => Choose_File(f, Make_Out(folder, "SSG_master", 3460)));
                p.Click("generate_file_button");
                // Get Firmware has to leave the unparsed versions file unchanged, character for
                // character.
                Assert.Equal(Lines("no date"), File.ReadAllText(Versions));
            }
            finally
            {
                Factory_Off();
                Directory.Delete(folder, true);
                Restore(backup);
            }
        }

        [Fact]
        public void Get_Firmware_says_when_the_versions_file_cannot_record_a_master_file_of_another_name()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_out_" + Guid.NewGuid().ToString("N"));
            string backup = Backup();
            try
            {
                // The date here parses, so the versions file is read, and the next master file's
                // name, SSG_master_x, differs from the name it records.
                Read_Versions(Lines("12/1/2026 8:00:00 AM"));
                p.Answer("DialogForm", f => Choose_File(f, Make_Out(folder, "SSG_master_x", 3460)));
                p.Click("generate_file_button");
                Assert.Contains(p.Messages, m => m.Contains("Filename does not match"));
            }
            finally
            {
                Factory_Off();
                Directory.Delete(folder, true);
                Restore(backup);
            }
        }

        [Fact]
        public void Load_File_reads_a_pair_of_one_section_each()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_one_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A hand-written pair: the .a00 is expected to log 2 words at 3f0000 and to show
            // version 3.450.
            File.WriteAllText(Path.Combine(folder, "SSG_master_one.a00"), "$A3F0000,\r\n0D 7A 00 01\r\n");
            File.WriteAllText(Path.Combine(folder, "SSG_master_one.a10"), "$A3EC000,\r\n0D 7A\r\n");
            try
            {
                p.ShowAdvanced();
                p.Ui(() => p.Get<RadioButton>("Master_radioButton").Checked = true);
                // Clearing the log makes the Contains check match only this load's output.
                p.Click("Clear_Log_button");
                p.Answer("DialogForm", f => Choose_File(f, Path.Combine(folder, "SSG_master_one.a00")));
                p.Click("Load_File_button");
                Assert.Contains("Flash Program Section 3f0000  Words: 0x2", p.Log);
                Assert.Equal("3.450", p.Get<TextBox>("Version_Master_textBox").Text);
            }
            finally
            {
                Directory.Delete(folder, true);
                p.Ui(() => p.Form.Read_Firmware_Version_From_Files());
            }
        }

        // A file Load File could not read can be mended and loaded again.
        [Theory]
        [InlineData(".a00")]
        [InlineData(".a10")]
        public void Load_File_lets_go_of_a_file_it_could_not_read(string extension)
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwloader_bad_" + Guid.NewGuid().ToString("N"));
            Make_Pair(folder, "SSG_master_bad", 3450);
            string file = Path.Combine(folder, "SSG_master_bad" + extension), good = File.ReadAllText(file);
            // Corrupting the section header of one file makes the first load fail.
            File.WriteAllText(file, good.Replace("$A3", "$A3X"));
            try
            {
                p.ShowAdvanced();
                p.Ui(() => p.Get<RadioButton>("Master_radioButton").Checked = true);
                p.Answer("DialogForm", f => Choose_File(f, Path.Combine(folder, "SSG_master_bad.a00")));
                p.Click("Load_File_button");
                // Writing the good text back and loading the same pair again must show 3.450, so
                // the failed load left nothing that blocks a later one.
                File.WriteAllText(file, good);
                p.Answer("DialogForm", f => Choose_File(f, Path.Combine(folder, "SSG_master_bad.a00")));
                p.Click("Load_File_button");
                Assert.Equal("3.450", p.Get<TextBox>("Version_Master_textBox").Text);
            }
            finally
            {
                Directory.Delete(folder, true);
                p.Ui(() => p.Form.Read_Firmware_Version_From_Files());
            }
        }
    }
}

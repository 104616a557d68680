using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    [Collection("program")]
    public class EepromTests
    {
        readonly ProgramFixture p;
        public EepromTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// Backups are looked for under the test run's base directory. Every backup test deletes
        /// its file in finally, so a file left by one test cannot satisfy the next.
        /// </summary>
        static string Backups => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calibration Files", "backups");
        /// <summary>
        /// The serial in each name matches the serial column the rows below expect: 21070001 for
        /// the master, 21070101 for module 1.
        /// </summary>
        const string MASTER_BACKUP = "Calibration_and_Default_Backup_master_21070001.csv";
        const string MODULE_BACKUP = "Calibration_and_Default_Backup_module_21070101.csv";

        /// <summary>A fresh unit over Ethernet (protocol 3), master or module 1 chosen, and a cleared log.</summary>
        void Start(bool master)
        {
            p.StartSim(false);
            p.ShowAdvanced();
            Assert.True(p.Connect(3));
            p.Ui(() =>
            {
                p.Get<RadioButton>(master ? "Master_radioButton" : "Module_radioButton").Checked = true;
                p.Get<TextBox>("InitCAN_IDtextBox").Text = "1";
                p.Get<TextBox>("EndCAN_IDtextBox").Text = "1";
            });
            // The log is cleared after connecting, so Count sees only lines from the steps the
            // test itself runs.
            p.Click("Clear_Log_button");
        }

        /// <summary>
        /// Regex.Escape makes the text match literally, so dots or brackets in a log line are not
        /// read as patterns. Non-overlapping matches are counted.
        /// </summary>
        static int Count(string text, string line) => Regex.Matches(text, Regex.Escape(line)).Count;

        /// <summary>The values of a backup row (size, calibrated, version, vout_trim, serial, ID, gains, limit), keyed by device ID.</summary>
        static double[] Row(string file, uint device_id) =>
            File.ReadAllLines(Path.Combine(Backups, file)).First(l => l.StartsWith(device_id.ToString("0000000000") + ","))
                .Split(',').Skip(4).Where(f => f != "").Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Row finds the line keyed by the ID as ten zero-padded digits plus a comma, e.g. 0x691 =
        /// 1681 gives "0000001681,". It then drops the key and the three time-stamp fields and
        /// drops empty fields such as the one after a trailing comma. If no line has the key, First
        /// throws.
        /// </summary>
        [Fact]
        public void Step2_writes_the_master_defaults_into_both_pages_and_a_backup_reads_them()
        {
            Start(true);
            p.Click("step2_button");
            // A master is written as two pages, and each page is read back and compared, so the
            // message appears twice.
            Assert.Equal(2, Count(p.Log, "Data verification successful"));
            Assert.DoesNotContain("incomplete", p.Log);
            try
            {
                p.Click("backup_constants_button");
                // Page 1 takes the defaults row 0x693, page 2 the row 0x691: version 1 and their current limits.
                Assert.Equal(new double[] { 16, 0, 1, 0, 21070001, 0x693, 0, 0, 0, 60000 }, Row(MASTER_BACKUP, 0x693));
                Assert.Equal(new double[] { 16, 0, 1, 0, 21070001, 0x691, 0, 0, 0, 80000 }, Row(MASTER_BACKUP, 0x691));
            }
            finally { File.Delete(Path.Combine(Backups, MASTER_BACKUP)); }
        }

        [Fact]
        public void Step2_writes_the_module_defaults_and_a_backup_reads_them()
        {
            Start(false);
            p.Click("step2_button");
            // A module has a single page, so it is verified once.
            Assert.Equal(1, Count(p.Log, "Data verification successful"));
            try
            {
                p.Click("backup_constants_button");
                Assert.Equal(new double[] { 16, 0, 1, 0, 21070101, 0xD1, 0, 0, 0, 20000 }, Row(MODULE_BACKUP, 0xD1));
            }
            finally { File.Delete(Path.Combine(Backups, MODULE_BACKUP)); }
        }

        [Fact]
        public void Step3_loads_the_Modbus_defaults_erases_the_FDR_and_clears_the_step3_flag()
        {
            Start(true);
            p.Click("step3_button");
            Assert.Contains("Modbus factory defaults OK.", p.Log);
            Assert.Contains("Erase FDR OK", p.Log);
            Assert.Contains("Device reset", p.Log);
            // 0xFFFFFFFB has every bit set except bit 2 (value 4). The check therefore says Step 3
            // cleared that one flag and left the others set. The method is private, so it is
            // reached through reflection.
            uint flags = p.Ui(() => (uint)typeof(FWLoaderMainForm.MainForm).GetMethod("Read_Flags_Status", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p.Form, new object[] { 255 }));
            Assert.Equal(0xFFFFFFFBu, flags);
        }

        [Fact]
        public void Backup_then_Restore_of_an_edited_backup_leaves_both_master_pages_equal_to_it()
        {
            Start(true);
            string edited = Path.Combine(Backups, "edited_master_21070001.csv");
            try
            {
                p.Click("backup_constants_button");
                // Before any Step 2 the fresh master's page 0x691 holds version 0 and limit 0.
                // Compare this with the 1 and 80000 that Step 2 writes.
                Assert.Equal(new double[] { 16, 0, 0, 0, 21070001, 0x691, 0, 0, 0, 0 }, Row(MASTER_BACKUP, 0x691));
                // The user's copy of the backup with new values for both pages.
                File.WriteAllLines(edited, File.ReadAllLines(Path.Combine(Backups, MASTER_BACKUP)).Select(l =>
                    l.StartsWith("0000001681,") ? "0000001681,12/13/2025,10:00:00,AM,16,0,7,-5,21070001,1681,1.5,0.25,1.0,11111," :
                    l.StartsWith("0000001683,") ? "0000001683,12/13/2025,10:00:00,AM,16,0,8,-6,21070001,1683,0.5,0.125,2.0,33333," : l));
                // The handler types the edited file's path into the open dialog and presses its
                // open button. It gets at the dialog's controls through non-public fields of
                // FileDialog.
                p.Answer("DialogForm", f =>
                {
                    object dialog = ProgramFixture.Member(f, "owner");
                    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic;
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", ANY).GetValue(dialog)).Text = edited;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", ANY).GetValue(dialog)).PerformClick();
                });
                p.Click("restore_constants_button");
                Assert.Equal(2, Count(p.Log, "Data verification successful"));

                p.Click("backup_constants_button");
                // The 1681 row of the edited file (7, -5, 1.5, 0.25, 1.0, 11111) comes back as
                // page 0x691. The 1683 row comes back as page 0x693, so each row reached its own
                // page.
                Assert.Equal(new double[] { 16, 0, 7, -5, 21070001, 0x691, 1.5, 0.25, 1.0, 11111 }, Row(MASTER_BACKUP, 0x691));
                Assert.Equal(new double[] { 16, 0, 8, -6, 21070001, 0x693, 0.5, 0.125, 2.0, 33333 }, Row(MASTER_BACKUP, 0x693));
            }
            finally
            {
                File.Delete(edited);
                File.Delete(Path.Combine(Backups, MASTER_BACKUP));
            }
        }

        static string Calibration_Files => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calibration Files");

        /// <summary>A unit of the stand-in: 0 is the master, 1 to 3 the modules.</summary>
        object Unit(int index) => ((System.Collections.IList)ProgramFixture.Member(p.Sim, "devices"))[index];

        [Fact]
        public void Backup_of_a_module_whose_EEPROM_read_fails_fails_and_writes_no_row()
        {
            Start(false);
            // Zeroing the first word of every page of module 1 makes its EEPROM report no words,
            // so the read fails before any row is written.
            foreach (ushort[] page in (ushort[][])ProgramFixture.Member(Unit(1), "eeprom")) page[0] = 0; // it reports no words
            try
            {
                p.Click("backup_constants_button");
                Assert.Contains("Reading defaults and calibration failed", p.Log);
                Assert.False(File.Exists(Path.Combine(Backups, MODULE_BACKUP)));
            }
            finally { File.Delete(Path.Combine(Backups, MODULE_BACKUP)); }
        }

        [Fact]
        public void Backup_that_cannot_write_its_file_is_reported_as_failed()
        {
            Start(false);
            string taken = Path.Combine(Backups, MODULE_BACKUP);
            // A folder with the backup's exact file name makes the file write fail. The test
            // expects the same failure message as a failed read.
            Directory.CreateDirectory(taken); // the backup's name is taken by a folder
            try
            {
                p.Click("backup_constants_button");
                Assert.Contains("Reading defaults and calibration failed", p.Log);
            }
            finally { Directory.Delete(taken); }
        }

        [Fact]
        public void Step2_of_a_module_whose_ID_has_zero_low_bits_finds_no_defaults_row_and_keeps_its_own_data()
        {
            Start(false);
            // 0x400 has all its low bits clear. The log then names ID 0000000000, and no defaults
            // row has that key.
            ProgramFixture.Set(Unit(1), "device_id", 0x400u);
            p.Click("step2_button");
            Assert.Contains("Not found the default data for the hardware device ID = 0000000000", p.Log);
            Assert.Equal(1, Count(p.Log, "Data verification successful"));
        }

        [Fact]
        public void Step2_of_a_master_reporting_its_ID_one_below_the_second_page_passes_the_reboot_check()
        {
            Start(true);
            // 0x690 is one below the second page's ID 0x691.
            ProgramFixture.Set(Unit(0), "device_id", 0x690u);
            p.Click("step2_button");
            Assert.Equal(2, Count(p.Log, "Data verification successful"));
            // The second page's ID is 0x691: its reboot check allows the difference of one.
            Assert.DoesNotContain("does not match", p.Log.Substring(p.Log.LastIndexOf("Step 1: done")));
        }

        [Fact]
        public void Step2_with_a_layout_line_of_unknown_type_keeps_the_next_constant_from_the_defaults()
        {
            Start(false);
            string layout = Path.Combine(Calibration_Files, "modules_eeprom_struct.csv"), defaults = Path.Combine(Calibration_Files, "database_defaults_modules.csv");
            string[] layout_lines = File.ReadAllLines(layout), defaults_lines = File.ReadAllLines(defaults);
            try
            {
                // The embedded "\n" makes WriteAllLines write an extra "char,spare" layout line
                // just before current_limit.
                File.WriteAllLines(layout, layout_lines.Select(l => l.StartsWith("long,current_limit,") ? "char,spare,false,false,0,1\n" + l : l));
                // A matching column goes before the last comma of each defaults line: "spare" in
                // the header line, an empty field elsewhere. The later assert still expects 20000,
                // so current_limit is read from its own column and not shifted onto the new one.
                File.WriteAllLines(defaults, defaults_lines.Select(l => l.Insert(l.LastIndexOf(','), l.StartsWith("device_id_key") ? ",spare" : ",")));
                p.Click("step2_button");
                Assert.Equal(1, Count(p.Log, "Data verification successful"));
                p.Click("backup_constants_button");
                Assert.Equal(new double[] { 16, 0, 1, 0, 21070101, 0xD1, 0, 0, 0, 20000 }, Row(MODULE_BACKUP, 0xD1));
            }
            finally
            {
                File.WriteAllLines(layout, layout_lines);
                File.WriteAllLines(defaults, defaults_lines);
                File.Delete(Path.Combine(Backups, MODULE_BACKUP));
            }
        }

        [Fact]
        public void A_layout_line_that_does_not_parse_leaves_the_layout_file_free_to_be_replaced()
        {
            Start(false);
            string layout = Path.Combine(Calibration_Files, "modules_eeprom_struct.csv");
            string[] layout_lines = File.ReadAllLines(layout);
            try
            {
                // "x" in a numeric column makes the layout unreadable, so the backup fails.
                File.WriteAllLines(layout, layout_lines.Select(l => l.StartsWith("int,vout_trim,") ? "int,vout_trim,false,false,x,1" : l));
                p.Click("backup_constants_button");
                Assert.Contains("Calibration data couldn't be backuped", p.Log);
                // The rewrite here succeeds only if the failed read left the layout file free.
                File.WriteAllLines(layout, layout_lines); // the corrected layout, as Load File copies it
            }
            finally
            {
                // Forcing a collection and waiting for finalizers lets any unreachable object
                // still holding the file close it before finally restores the layout.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                File.WriteAllLines(layout, layout_lines);
                File.Delete(Path.Combine(Backups, MODULE_BACKUP));
            }
        }

        [Fact]
        public void Restore_without_a_recent_backup_goes_on_when_Yes_answers_skip_backup()
        {
            Start(true);
            try
            {
                p.Click("backup_constants_button");
                // The backup just made is dated ten minutes back, so restore treats it as not
                // recent and asks. The Yes answer lets it go on.
                p.Ui(() => ProgramFixture.Set(p.Form, "lastBackupTime", DateTime.Now.AddMinutes(-10)));
                p.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
                p.Answer("DialogForm", f => FileTests.Choose_File(f, Path.Combine(Backups, MASTER_BACKUP)));
                p.Click("restore_constants_button");
                Assert.Equal(2, Count(p.Log, "Data verification successful"));
            }
            finally { File.Delete(Path.Combine(Backups, MASTER_BACKUP)); }
        }

        [Fact]
        public void Restore_writes_the_backup_only_to_the_module_whose_serial_is_in_the_file_name()
        {
            Start(false);
            // The folder carries module 1's serial but the file name carries module 2's. The
            // asserts show the file name decides which unit is written.
            string folder = Path.Combine(Backups, "21070101 old"), file = Path.Combine(folder, "Calibration_and_Default_Backup_module_21070102.csv");
            try
            {
                // First only Address_ID 2 is backed up. At 510 the range widens to 1..2 for the
                // restore.
                p.Ui(() => { p.Get<TextBox>("EndCAN_IDtextBox").Text = "2"; p.Get<TextBox>("InitCAN_IDtextBox").Text = "2"; });
                p.Click("backup_constants_button");
                Directory.CreateDirectory(folder);
                File.Move(Path.Combine(Backups, "Calibration_and_Default_Backup_module_21070102.csv"), file);
                p.Ui(() => p.Get<TextBox>("InitCAN_IDtextBox").Text = "1");
                p.Answer("DialogForm", f => FileTests.Choose_File(f, file));
                p.Click("restore_constants_button");
                Assert.DoesNotContain("Updating defaults and calibration for Address_ID: 0x001", p.Log);
                Assert.Contains("Updating defaults and calibration for Address_ID: 0x002", p.Log);
            }
            finally { Directory.Delete(folder, true); }
        }

        /// <summary>Picking the defaults file under the name with a capital B; the folder also holds it under the lower-case name, as Windows finds it.</summary>
        [Fact]
        public void Get_Public_Calibration_copies_the_master_defaults_picked_as_dataBase_defaults_master()
        {
            string startup = AppDomain.CurrentDomain.BaseDirectory, folder = Path.Combine(Path.GetTempPath(), "fwloader_public_" + Guid.NewGuid().ToString("N"));
            // The test remembers whether latest_versions.txt existed before it ran, so finally
            // deletes only a file that this test caused.
            bool versions_file = File.Exists(Path.Combine(startup, "latest_versions.txt"));
            Directory.CreateDirectory(folder);
            // Each copy comes from the lower-case name. For example
            // "dataBase_defaults_master.csv".ToLower() gives "database_defaults_master.csv", so
            // both names hold the same content.
            foreach (string name in new[] { "database_defaults_master.csv", "master_eeprom_struct.csv", "dataBase_defaults_master.csv" })
                File.Copy(Path.Combine(startup, "Calibration Files", name.ToLower()), Path.Combine(folder, name));
            p.ShowAdvanced();
            // Factory_Build(true) is set only for this test and reset in finally.
            p.Factory_Build(true);
            try
            {
                p.Click("Clear_Log_button");
                p.Answer("DialogForm", f => FileTests.Choose_File(f, Path.Combine(folder, "dataBase_defaults_master.csv")));
                p.Click("get_public_calibration_button");
                Assert.Contains("Master constant files succesfully copied", p.Log);
            }
            finally
            {
                p.Factory_Build(false);
                if (!versions_file) File.Delete(Path.Combine(startup, "latest_versions.txt"));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Read_Flags_Status_of_a_unit_that_does_not_answer_reports_every_flag_set()
        {
            Start(true);
            p.Click("GetDeviceSerial_button");
            // Address 9 has no answering unit in this run, and the read reports 0xFFFFFFFF, every
            // flag set.
            uint flags = p.Ui(() => (uint)typeof(FWLoaderMainForm.MainForm).GetMethod("Read_Flags_Status", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p.Form, new object[] { 9 }));
            Assert.Equal(0xFFFFFFFFu, flags);
        }

        [Fact]
        public void A_FlexASD40_55_master_whose_Vout_matches_no_type_is_a_FlexASD()
        {
            // No Start runs here: only the master choice and the write page are set before
            // GetDeviceType is called.
            p.Ui(() => { p.Get<RadioButton>("Master_radioButton").Checked = true; p.Form.currentWritePage = FWLoaderMainForm.MainForm.EEPROMPages.First; });
            Assert.Equal(FWLoaderMainForm.MainForm.DeviceType.FlexASD, p.Ui(() => p.Form.GetDeviceType(0x803)));
        }
    }
}

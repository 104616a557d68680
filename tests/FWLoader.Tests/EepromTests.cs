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

        static string Backups => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calibration Files", "backups");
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
            p.Click("Clear_Log_button");
        }

        static int Count(string text, string line) => Regex.Matches(text, Regex.Escape(line)).Count;

        /// <summary>The values of a backup row (size, calibrated, version, vout_trim, serial, ID, gains, limit), keyed by device ID.</summary>
        static double[] Row(string file, uint device_id) =>
            File.ReadAllLines(Path.Combine(Backups, file)).First(l => l.StartsWith(device_id.ToString("0000000000") + ","))
                .Split(',').Skip(4).Where(f => f != "").Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void Step2_writes_the_master_defaults_into_both_pages_and_a_backup_reads_them()
        {
            Start(true);
            p.Click("step2_button");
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
                Assert.Equal(new double[] { 16, 0, 0, 0, 21070001, 0x691, 0, 0, 0, 0 }, Row(MASTER_BACKUP, 0x691));
                // The user's copy of the backup with new values for both pages.
                File.WriteAllLines(edited, File.ReadAllLines(Path.Combine(Backups, MASTER_BACKUP)).Select(l =>
                    l.StartsWith("0000001681,") ? "0000001681,12/13/2025,10:00:00,AM,16,0,7,-5,21070001,1681,1.5,0.25,1.0,11111," :
                    l.StartsWith("0000001683,") ? "0000001683,12/13/2025,10:00:00,AM,16,0,8,-6,21070001,1683,0.5,0.125,2.0,33333," : l));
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
                Assert.Equal(new double[] { 16, 0, 7, -5, 21070001, 0x691, 1.5, 0.25, 1.0, 11111 }, Row(MASTER_BACKUP, 0x691));
                Assert.Equal(new double[] { 16, 0, 8, -6, 21070001, 0x693, 0.5, 0.125, 2.0, 33333 }, Row(MASTER_BACKUP, 0x693));
            }
            finally
            {
                File.Delete(edited);
                File.Delete(Path.Combine(Backups, MASTER_BACKUP));
            }
        }

        [Fact]
        public void Read_Flags_Status_of_a_unit_that_does_not_answer_reports_every_flag_set()
        {
            Start(true);
            p.Click("GetDeviceSerial_button");
            uint flags = p.Ui(() => (uint)typeof(FWLoaderMainForm.MainForm).GetMethod("Read_Flags_Status", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p.Form, new object[] { 9 }));
            Assert.Equal(0xFFFFFFFFu, flags);
        }

        [Fact]
        public void A_FlexASD40_55_master_whose_Vout_matches_no_type_is_a_FlexASD()
        {
            p.Ui(() => { p.Get<RadioButton>("Master_radioButton").Checked = true; p.Form.currentWritePage = FWLoaderMainForm.MainForm.EEPROMPages.First; });
            Assert.Equal(FWLoaderMainForm.MainForm.DeviceType.FlexASD, p.Ui(() => p.Form.GetDeviceType(0x803)));
        }
    }
}

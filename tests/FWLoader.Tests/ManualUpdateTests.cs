using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FWLoaderMainForm;
using Xunit;

namespace FWLoader.Tests
{
    [Collection("program")]
    public class ManualUpdateTests
    {
        const string TRACKING = "/temp/ASD LoadFirmware Tool/Firmware Tracking/";
        readonly ProgramFixture p;
        public ManualUpdateTests(ProgramFixture fixture) { p = fixture; }

        // Loads the shipped file as Load File does once its dialog returns OK (the dialog itself is
        // another test's job), the way Read_Firmware_Version_From_Files does at start-up: the file
        // name set, its folder made current, then both archives read. Start-up reads only the data
        // archive and leaves flag_file_ready false, so this is needed before Start.
        void Load_File(bool master)
        {
            p.Ui(() =>
            {
                var f = p.Form;
                var folder = Application.StartupPath + (master ? "\\Master Firmware\\" : "\\Module Firmware\\");
                ((RadioButton)ProgramFixture.Member(f, master ? "Master_radioButton" : "Module_radioButton")).Checked = true;
                ((OpenFileDialog)ProgramFixture.Member(f, "openFileDialog1")).FileName = folder + (master ? MainForm.master_main_file_name : MainForm.module_main_file_name) + ".a00";
                Directory.SetCurrentDirectory(folder);
                foreach (var m in new[] { "ProcessProgramArchive", "ProcessDataArchive" })
                    typeof(MainForm).GetMethod(m, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);
                f.flag_file_ready = true;
            });
        }

        // Updates unit 1 of the kind from its loaded file through Start (Manual Update group) and
        // returns the new lines of that kind's tracking file.
        string[] Update(int protocol, bool master)
        {
            var file = TRACKING + (master ? "masters/masters_tracking.csv" : "modules/modules_tracking.csv");
            int lines = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
            p.StartSim(false);
            p.ShowAdvanced();
            Assert.True(p.Connect(protocol));
            Load_File(master);
            p.Ui(() => { p.Form.InitCAN_IDtextBox.Text = "1"; p.Form.EndCAN_IDtextBox.Text = "1"; });
            p.Click("Clear_Log_button");
            p.Click("Start_Manual_Uploading_button");
            return File.ReadAllLines(file).Skip(lines).ToArray();
        }

        // Protocol 2 takes the protocol 3 path (address 255, protocol search); CANUSB addresses the master at 257.
        [Theory]
        [InlineData(3)]
        [InlineData(0)]
        public void Manual_update_of_a_master_leaves_it_reporting_the_file_version(int protocol)
        {
            var tracked = Update(protocol, true);
            Assert.Matches("restarting signal sent[^=]*Device ID: 0x00000691  Firmware Version: 3.401", p.Log);
            Assert.Contains(tracked, l => l.Contains(",21070001,3401,0x691,FirmwareUpdate Successful"));
        }

        // The module path has no protocol branch of its own.
        [Fact]
        public void Manual_update_of_a_module_leaves_it_reporting_the_file_version()
        {
            var tracked = Update(0, false);
            Assert.Matches("restart signal sent[^=]*Device ID: 0x000000D1  Firmware Version: 3.402", p.Log);
            Assert.Contains(tracked, l => l.Contains(",21070101,3402,0xd1,Firmware Update Successful"));
        }

        [Fact]
        public void Start_refuses_a_master_file_for_modules()
        {
            p.StartSim(false);
            p.ShowAdvanced();
            Assert.True(p.Connect(3));
            Load_File(true);
            p.Ui(() => ((RadioButton)ProgramFixture.Member(p.Form, "Module_radioButton")).Checked = true);
            p.Click("Clear_Log_button");
            string shown = null; // Mono's message box keeps its text in a field, not in a control
            p.Answer("MessageBoxForm", f => { shown = (string)ProgramFixture.Member(f, "msgbox_text"); f.DialogResult = DialogResult.OK; });
            p.Click("Start_Manual_Uploading_button");
            Assert.StartsWith("The selected file is not a module firmware file", shown);
            Assert.DoesNotContain("update starting", p.Log);
        }
    }
}

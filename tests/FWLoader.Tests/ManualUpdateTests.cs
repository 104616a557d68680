using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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

        // Loads the shipped file of the kind through Load File (advanced view), choosing it in the dialog.
        void Load_File(bool master)
        {
            p.Ui(() => ((RadioButton)ProgramFixture.Member(p.Form, master ? "Master_radioButton" : "Module_radioButton")).Checked = true);
            string file = master ? Path.Combine("Master Firmware", MainForm.master_main_file_name) : Path.Combine("Module Firmware", MainForm.module_main_file_name);
            p.Answer("DialogForm", f => FileTests.Choose_File(f, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file + ".a00")));
            p.Click("Load_File_button");
        }

        // Updates unit 1 of the kind from its loaded file through Start (Manual Update group) and
        // returns the new lines of that kind's tracking file.
        string[] Update(int protocol, bool master, uint serial = 21070001)
        {
            var file = TRACKING + (master ? "masters/masters_tracking.csv" : "modules/modules_tracking.csv");
            int lines = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
            p.StartSim(false);
            ProgramFixture.Set(ProgramFixture.Member(p.Sim, "master"), "serial", serial);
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

        // A master whose serial number reads all ones gets back the one its EEPROM holds, not an empty device entry's.
        [Fact]
        public void Manual_update_of_a_master_without_serial_number_recovers_it_from_the_EEPROM()
        {
            var tracked = Update(3, true, 0xFFFFFFFF);
            Assert.Contains("Recovering serial number and device ID from EEPROM OK", p.Log);
            Assert.Contains(tracked, l => l.Contains(",4294967295,3401,0x691,FirmwareUpdate Successful"));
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
            lock (p.Messages) p.Messages.Clear();
            p.Click("Start_Manual_Uploading_button");
            Assert.Contains(p.Messages, m => m.StartsWith("The selected file is not a module firmware file"));
            Assert.DoesNotContain("update starting", p.Log);
        }

        // Updates module 1 from the module file through Start over CANUSB, with the stand-in set up
        // as given; a run still going after 3 minutes is ended by stopping the stand-in.
        void Update_Module(Action<DeviceSim.Simulator> units)
        {
            p.StartSim(false);
            units(p.Sim);
            p.ShowAdvanced();
            Assert.True(p.Connect(0));
            Load_File(false);
            p.Ui(() => { p.Form.InitCAN_IDtextBox.Text = "1"; p.Form.EndCAN_IDtextBox.Text = "1"; });
            p.Click("Clear_Log_button");
            var run = Task.Run(() => p.Click("Start_Manual_Uploading_button"));
            if (!run.Wait(TimeSpan.FromMinutes(3))) p.Sim.Stop();
            run.Wait();
            Assert.Contains("Manual modules firmware update finished", p.Log);
            Assert.Matches("restart signal sent[^=]*Device ID: 0x000000D1  Firmware Version: 3.402", p.Log);
        }

        [Fact]
        public void Manual_update_of_a_module_answering_a_zero_firmware_version_updates_it()
        {
            Update_Module(sim => sim.Zero_Module_Version(false));
        }

        // A boot loader answering a zero version is taken for an older one.
        [Fact]
        public void Manual_update_of_a_module_whose_boot_loader_answers_a_zero_version_updates_it()
        {
            Update_Module(sim => sim.Zero_Module_Version(true));
        }

        [Fact]
        public void Manual_update_of_a_module_whose_erase_is_reported_done_on_the_fourth_poll_updates_it()
        {
            Update_Module(sim => sim.Slow_Erase(3));
        }
    }
}

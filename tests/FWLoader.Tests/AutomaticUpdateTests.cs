using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>
    /// Update All Masters and Update All Modules (the Automatic Update group of the main window) over
    /// Ethernet (ModBus-RTU over TCP): firmware, then Step 2 (defaults and calibration written to
    /// the EEPROM, read back and compared) and Step 3 (factory defaults, FDR erase and restart).
    /// </summary>
    [Collection("program")]
    public class AutomaticUpdateTests
    {
        readonly ProgramFixture p;
        public AutomaticUpdateTests(ProgramFixture fixture) { p = fixture; }

        static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

        string Run(string button)
        {
            p.Ui(() => p.Form.source.Text = "");
            lock (p.Messages) p.Messages.Clear();
            // Ethernet asks for the Modbus address once more before the update starts.
            p.Answer("form_modbus_address", f => ProgramFixture.Press(f, "ok_button"));
            p.Click(button);
            return p.Log;
        }

        [Fact]
        public void Update_All_Masters_asks_for_the_interface_updates_the_master_and_runs_Step_2_and_Step_3()
        {
            p.StartSim(false);
            p.Disconnect();
            p.Answer("form_Interface", f => { ((RadioButton)ProgramFixture.Member(f, "Ethernet_RTU_radioButton")).Checked = true; ProgramFixture.Press(f, "ok_button"); });
            p.Answer("form_EthernetSettings", f => ProgramFixture.Press(f, "ok_button"));
            p.Answer("form_modbus_address", f =>
            {
                p.Answer("form_modbus_address", g => ProgramFixture.Press(g, "ok_button"));
                ProgramFixture.Press(f, "ok_button");
            });
            p.Ui(() => p.Form.source.Text = "");
            p.Click("Update_Master");
            string log = p.Log;

            Assert.True(p.Get<bool>("interface_connected"));
            Assert.Contains("Protocol: ModBus-RTU over TCP auto detected", log);
            Assert.Contains("Address_ID: 0x0FF  Device ID: 1681  Serial: 21070001  Firmware: 3.400", log);
            Assert.Contains("Calibration_and_Default_Backup_master_21070001.csv", log);
            Assert.Contains("restarting signal sent...\r\nDevice ID: 0x00000691  Firmware Version: 3.401", log);
            Assert.Equal(2, Count(log, "Data verification successful"));
            Assert.Contains("Updating default and calibration constants complete", log);
            Assert.Contains("Restarting device\r\nDevice reset", log);
            Assert.DoesNotContain("Error writing flags", log);
            Assert.Contains("Firmware update OK", log);
        }

        [Fact]
        public void Update_All_Modules_updates_the_three_modules_and_runs_Step_2_and_Step_3()
        {
            p.StartSim(false);
            Assert.True(p.Connect(3));
            // As just after the program starts: no master version read yet, so a search waits 0.1 s
            // per silent Address_ID rather than the 1 s it waits once a master from 1343 on was seen.
            ProgramFixture.Set(p.Form, "master_active_version", 0u);
            string log = Run("Update_Modules");

            Assert.Contains("Search for connected modules complete, modules found: 3", log);
            for (int i = 1; i <= 3; i++)
            {
                Assert.Contains("Calibration_and_Default_Backup_module_2107010" + i + ".csv", log);
                Assert.Contains("Address ID: 0x00" + i + " restarting signal sent...\r\nDevice ID: 0x000000D1  Firmware Version: 3.402", log);
            }
            Assert.Equal(3, Count(log, "Data verification successful"));
            Assert.Equal(3, Count(log, "Restarting device\r\nDevice reset"));
            Assert.DoesNotContain("Error writing flags", log);
            Assert.Contains("Firmware update OK", log);
            Assert.Contains(p.Messages, m => m.Contains("Firmware Update Status"));

            // Run again: every module reports the file's version with its update flags clear.
            log = Run("Update_Modules");
            for (int i = 1; i <= 3; i++)
                Assert.Contains("Address_ID: 0x00" + i + "  Device ID: 209  Serial: 2107010" + i + "  Firmware: 3.402", log);
            Assert.Equal(3, Count(log, "Update firmware is not required for this device."));
            Assert.DoesNotContain("Updating default and calibration constants", log);
            Assert.Contains("Firmware update wasn't necessary", log);
        }
    }
}

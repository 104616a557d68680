using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>
    /// Advanced Tools > Interface Setting: what the Ethernet settings and Modbus address dialogs refuse,
    /// and Cancel in each; and a new serial number written through the master's serial/ID dialog.
    /// </summary>
    [Collection("program")]
    public class InterfaceSettingTests
    {
        readonly ProgramFixture p;
        bool stayed_open;
        public InterfaceSettingTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// Answers the next dialog of that type: types the text in the box and presses OK (the fixture
        /// closes the message box), notes whether the dialog stayed open, then presses Cancel.
        /// </summary>
        void Refuse_Then_Cancel(string dialog, string box, string text)
        {
            p.Answer(dialog, f =>
            {
                ((TextBox)ProgramFixture.Member(f, box)).Text = text;
                f.BeginInvoke(new Action(() =>
                {
                    ProgramFixture.Press(f, "ok_button");
                    stayed_open = f.Visible && f.DialogResult == DialogResult.None;
                    ProgramFixture.Press(f, "cancel_button");
                }));
            });
        }

        void Interface_Setting_Ethernet()
        {
            p.Disconnect();
            p.ShowAdvanced();
            lock (p.Messages) p.Messages.Clear();
            p.Answer("form_Interface", f => { ((RadioButton)ProgramFixture.Member(f, "Ethernet_RTU_radioButton")).Checked = true; ProgramFixture.Press(f, "ok_button"); });
            p.Click("interfaceSettingToolStripMenuItem");
        }

        [Fact]
        public void Ethernet_settings_refuse_text_that_is_not_an_address_and_Cancel_leaves_the_program_unconnected()
        {
            Refuse_Then_Cancel("form_EthernetSettings", "IP_textBox", "not an address");
            Interface_Setting_Ethernet();
            Assert.True(stayed_open);
            Assert.Contains(p.Messages, m => m.Contains("Invalid IP address: not an address"));
            Assert.False(p.Get<bool>("interface_connected"));
            Assert.EndsWith("Cancel interface setting \r\n", p.Log);
        }

        [Fact]
        public void Modbus_address_dialog_refuses_text_that_is_not_an_address_and_Cancel_leaves_the_program_unconnected()
        {
            p.Answer("form_EthernetSettings", f => ProgramFixture.Press(f, "ok_button"));
            Refuse_Then_Cancel("form_modbus_address", "address_textBox", "x");
            Interface_Setting_Ethernet();
            Assert.True(stayed_open);
            Assert.Contains(p.Messages, m => m.Contains("Invalid Modbus address: x"));
            Assert.False(p.Get<bool>("interface_connected"));
            Assert.EndsWith("Cancel interface setting \r\n", p.Log);
        }

        /// <summary>
        /// Neither button that opens a serial/ID dialog is shown in this build: Write never is, and
        /// Create Device ID only in the factory build (FULL_VERSION), with the local database box
        /// unticked. The test makes this program the factory build, with the factory's shared folder
        /// (which isn't here) found, for its run.
        /// </summary>
        [Fact]
        public void Create_Device_ID_writes_a_new_serial_number_that_Read_then_shows()
        {
            p.StartSim(false);
            p.ShowAdvanced();
            Assert.True(p.Connect(3));
            p.Factory_Build(true, share: true);
            try
            {
                p.Click("GetDeviceSerial_button");
                p.Answer("form_write_serial_master", f =>
                {
                    ((TextBox)ProgramFixture.Member(f, "Serial_textBox")).Text = "21079999";
                    ProgramFixture.Press(f, "ok_button");
                });
                p.Click("Create_Device_ID_button");
                Assert.True(p.Connect(0));
                p.Click("GetDeviceSerial_button");
                Assert.Equal("21079999", p.Get<TextBox>("Serial_textBox").Text);
                Assert.Equal(0x691u.ToString(), p.Get<TextBox>("DeviceID_texBox").Text);
            }
            finally
            {
                p.Factory_Build(false);
                p.Disconnect();
                p.StartSim(false);
            }
        }

        [Fact]
        public void Unticking_the_local_database_without_the_shared_folder_keeps_the_local_database()
        {
            lock (p.Messages) p.Messages.Clear();
            p.Factory_Build(true);
            p.Factory_Build(false);
            Assert.Contains(p.Messages, m => m.Contains("Public database not found, the program will continue using the local database"));
        }
    }
}

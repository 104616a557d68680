/*
 * Tests Interface Setting against the fixture's running program and device simulator: connecting
 * over two protocols and disconnecting, cancelling the interface dialog, and reading the unit's
 * serial number and device ID.
 */
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    [Collection("program")]
    public class InterfaceTests
    {
        readonly ProgramFixture p;
        public InterfaceTests(ProgramFixture fixture) { p = fixture; }

        [Fact]
        public void Interface_setting_connects_over_Ethernet_and_CANUSB_and_Disconnect_closes()
        {
            p.ShowAdvanced();
            // Protocol 3 is ModBus-RTU over TCP and 0 is CANUSB; Connect disconnects first, so
            // each pass starts unconnected.
            foreach (int protocol in new[] { 3, 0 })
            {
                Assert.True(p.Connect(protocol));
                p.Click("GetDeviceSerial_button");
                Assert.Equal("21070001", p.Get<TextBox>("Serial_textBox").Text);
                p.Click("disconnect_button");
                Assert.False(p.Get<bool>("interface_connected"));
            }
        }

        [Fact]
        public void Cancel_in_the_interface_dialog_leaves_the_program_unconnected()
        {
            p.Disconnect();
            // Registered before the click, because the menu click blocks until form_Interface
            // closes.
            p.Answer("form_Interface", f => ProgramFixture.Press(f, "cancel_button"));
            p.Click("interfaceSettingToolStripMenuItem");
            Assert.False(p.Get<bool>("interface_connected"));
        }

        [Fact]
        public void Read_shows_the_serial_number_and_device_ID_of_the_unit()
        {
            p.ShowAdvanced();
            Assert.True(p.Connect(3));
            p.Click("GetDeviceSerial_button");
            Assert.Equal("21070001", p.Get<TextBox>("Serial_textBox").Text);
            // The ID is shown in decimal: 0x691 appears as "1681".
            Assert.Equal(0x691u.ToString(), p.Get<TextBox>("DeviceID_texBox").Text);
        }
    }
}

using Xunit;

namespace FWLoader.Tests
{
    /// <summary>
    /// Read Status: every master and module of the unit, with serial, ID, version and state. The scan
    /// runs twice over 16 master and 48 module addresses and waits its full 1 s reply window at every
    /// address that does not answer, so it takes minutes (about 3.5 over Ethernet).
    /// </summary>
    [Collection("program")]
    public class StatusTests
    {
        readonly ProgramFixture p;
        public StatusTests(ProgramFixture fixture) { p = fixture; }

        static string Line(int address, int id, int serial, string version) =>
            string.Format("Address_ID: 0x{0:X3}  Device ID: {1}  Serial: {2}  Firmware: {3}  State: running in main firmware\r\n", address, id, serial, version);

        // Thirteen modules, so the scan fills more than twelve entries of the device table.
        [Fact]
        public void Read_Status_lists_the_master_and_every_module_with_serial_ID_version_and_state()
        {
            p.StartSim(false, 13);
            p.ShowAdvanced();
            Assert.True(p.Connect(3));
            p.Click("button_status");
            string bar = new string('=', 90) + "\r\n", modules = "";
            for (int i = 1; i <= 13; i++) modules += Line(i, 0xD1, 21070100 + i, "3.300");
            Assert.EndsWith("Found master:\r\n" + bar + Line(0xFF, 0x691, 21070001, "3.400") + bar
                + "\r\nFound modules:\r\n" + bar + modules + bar, p.Log);
        }
    }
}

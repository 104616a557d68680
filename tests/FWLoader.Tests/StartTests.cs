/*
 * Checks that, at start, the main window's four version text boxes show the shipped master and
 * module firmware versions and their defaults, read through the fixture that the "program"
 * collection shares.
 */
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    [Collection("program")]
    public class StartTests
    {
        readonly ProgramFixture p;
        public StartTests(ProgramFixture fixture) { p = fixture; }

        [Fact]
        public void Start_shows_the_versions_of_the_shipped_firmware_and_defaults()
        {
            Assert.Equal("3.401", p.Get<TextBox>("Version_Master_textBox").Text);
            Assert.Equal("3.402", p.Get<TextBox>("Version_Module_textBox").Text);
            Assert.Equal("1", p.Get<TextBox>("Version_MasterDefault_textBox").Text);
            Assert.Equal("1", p.Get<TextBox>("Version_ModuleDefault_textBox").Text);
        }
    }
}

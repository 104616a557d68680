/*
 * Drives the main window's menu items and log buttons through the shared program fixture and
 * checks what each leaves behind: the About box's version label, the advanced tools' visibility
 * and window size, a saved log file, an emptied log, the close reason Exit raises, and a disposed
 * projects window. Because every test uses one running program, Hide Advanced ends with the tools
 * shown again and Exit removes its handler afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>Help > About, Show/Hide Advanced, Save Log, Clear Log and Exit.</summary>
    [Collection("program")]
    public class WindowTests
    {
        readonly ProgramFixture p;
        public WindowTests(ProgramFixture fixture) { p = fixture; }

        [Fact]
        public void About_shows_the_master_and_module_versions_of_the_shipped_files()
        {
            p.Click("aboutToolStripMenuItem");
            string version = p.Ui(() =>
            {
                Form about = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "AboutBox1");
                string text = ((Label)ProgramFixture.Member(about, "labelVersion")).Text;
                ProgramFixture.Press(about, "okButton");
                return text;
            });
            Assert.Equal("Master firmware: 3.401    Module firmware: 3.402", version);
            // Open forms are listed again after OK, so an About box left open fails the test.
            Assert.DoesNotContain(p.Ui(() => Application.OpenForms.Cast<Form>().ToList()), f => f.GetType().Name == "AboutBox1");
        }

        [Fact]
        public void Hide_Advanced_hides_the_advanced_tools_and_Show_Advanced_brings_them_back()
        {
            p.ShowAdvanced();
            p.Click("showAdvancedToolStripMenuItem");
            // Both the group box and the Load File button must be hidden, and the window shrinks
            // from 820x640 to 660x460.
            Assert.False(p.Ui(() => p.Get<GroupBox>("Advanced_Tools_groupBox").Visible || p.Get<Button>("Load_File_button").Visible));
            Assert.Equal(new Size(660, 460), p.Ui(() => p.Form.Size));
            Assert.Equal("Show Advanced", p.Get<ToolStripMenuItem>("showAdvancedToolStripMenuItem").Text);
            // Showing them again leaves the shared window with the advanced tools visible.
            p.ShowAdvanced();
            Assert.True(p.Ui(() => p.Get<GroupBox>("Advanced_Tools_groupBox").Visible && p.Get<Button>("Load_File_button").Visible));
            Assert.Equal(new Size(820, 640), p.Ui(() => p.Form.Size));
        }

        [Fact]
        public void Save_Log_writes_the_log_to_the_chosen_file_and_Clear_Log_empties_it()
        {
            // A GUID in the name keeps each run's file apart, and the finally block deletes it.
            string file = Path.Combine(Path.GetTempPath(), "fwloader_log_" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                p.Ui(() => p.Form.source.Text = "line one\r\nline two\r\n");
                // The answer is set before the click because Save opens the file dialog that
                // chooses this path.
                p.Answer("DialogForm", f => FileTests.Choose_File(f, file));
                p.Click("save_screen_button");
                // The file holds the log text followed by one Environment.NewLine.
                Assert.Equal("line one\r\nline two\r\n" + Environment.NewLine, File.ReadAllText(file));
                p.Click("Clear_Log_button");
                Assert.Equal("", p.Log);
            }
            finally { File.Delete(file); }
        }

        /// <summary>
        /// Exit calls Application.Exit, which would end the program every test shares. The test lets
        /// Exit run and refuses the close it asks of the main window, as a FormClosing handler may.
        /// </summary>
        [Fact]
        public void Exit_asks_the_program_to_close()
        {
            p.Disconnect();
            CloseReason asked = CloseReason.None;
            // Records the close reason and cancels the close, so the shared main window stays
            // open.
            FormClosingEventHandler refuse = (s, e) => { asked = e.CloseReason; e.Cancel = true; };
            p.Ui(() => p.Form.FormClosing += refuse);
            try { p.Click("exit_button"); }
            finally { p.Ui(() => p.Form.FormClosing -= refuse); }
            Assert.Equal(CloseReason.ApplicationExitCall, asked);
            // After a pause, the window still takes text and clears its log, showing the program
            // kept running.
            System.Threading.Thread.Sleep(300);
            p.Ui(() => p.Form.source.Text = "still running");
            p.Click("Clear_Log_button");
            Assert.Equal("", p.Log);
        }

        [Fact]
        public void Manage_Projects_window_is_disposed_once_closed()
        {
            Form projects = null;
            // Pressing the projects window's exit button as soon as it opens closes it, and
            // IsDisposed shows that closing also disposed it.
            p.Answer("Form_Projects", f => { projects = f; ProgramFixture.Press(f, "exit_project_button"); });
            p.Click("manageProjectsToolStripMenuItem");
            Assert.True(projects.IsDisposed);
        }
    }
}

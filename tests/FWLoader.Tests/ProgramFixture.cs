using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FWLoaderMainForm;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>
    /// Starts the program as its Main does, on its own UI thread, and the device stand-in beside it.
    /// Tests run the program's handlers on that thread and answer the dialogs it opens.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public DeviceSim.Simulator Sim;
        public MainForm Form;
        public readonly List<string> Messages = new List<string>();
        readonly Dictionary<string, Action<Form>> answers = new Dictionary<string, Action<Form>>();
        System.Windows.Forms.Timer dialog_timer;

        // Mono takes the program's folder (Application.StartupPath) from the first command-line argument.
        [DllImport("__Internal")] static extern int mono_runtime_set_main_args(int argc, string[] argv);

        public ProgramFixture()
        {
            mono_runtime_set_main_args(1, new[] { System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FWLoader.exe") });
            StartSim(false);
            Program.main_form = null;
            Exception failed = null;
            var ui = new Thread(() =>
            {
                try { typeof(Program).GetMethod("Main", ANY).Invoke(null, null); }
                catch (Exception e) { failed = e; }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            for (int i = 0; i < 600 && failed == null && (Program.main_form == null || !Program.main_form.IsHandleCreated); i++) Thread.Sleep(100);
            if (failed != null) throw failed;
            Form = Program.main_form;
            Ui(() =>
            {
                dialog_timer = new System.Windows.Forms.Timer { Interval = 100 };
                dialog_timer.Tick += (s, e) => AnswerDialogs();
                dialog_timer.Start();
            });
        }

        public void StartSim(bool modbus_tcp, int modules = 3)
        {
            Sim?.Stop();
            Sim = new DeviceSim.Simulator(IPAddress.Loopback, MainForm.DEF_PORT, MainForm.DEF_PORT + 1, modbus_tcp, modules: modules);
            Sim.Start();
        }

        /// <summary>Runs f on the program's UI thread and waits for it.</summary>
        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);
        public void Ui(Action a) => Form.Invoke(a);

        public object Get(string member) => Ui(() => Member(Form, member));
        public T Get<T>(string member) => (T)Get(member);

        public static object Member(object o, string name)
        {
            var f = o.GetType().GetField(name, ANY);
            if (f != null) return f.GetValue(o);
            return o.GetType().GetProperty(name, ANY).GetValue(o);
        }

        public static void Set(object o, string name, object value) => o.GetType().GetField(name, ANY).SetValue(o, value);

        /// <summary>Clicks a button or menu item of the main window, as a user does; it must be shown and enabled.</summary>
        public void Click(string control)
        {
            Ui(() =>
            {
                object c = Member(Form, control);
                if (c is ToolStripItem item) item.PerformClick();
                else
                {
                    var b = (Button)c;
                    Assert.True(b.Visible && b.Enabled, control + " is not shown or not enabled");
                    b.PerformClick();
                }
            });
        }

        /// <summary>Answers the next dialog of this type (or a message box whose class is named) with the action.</summary>
        public void Answer(string form_type, Action<Form> fill) { lock (answers) answers[form_type] = fill; }

        void AnswerDialogs()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f == Form || !f.Visible || !f.Modal) continue;
                Action<Form> fill;
                lock (answers)
                {
                    if (!answers.TryGetValue(f.GetType().Name, out fill)) fill = null;
                    else answers.Remove(f.GetType().Name);
                }
                if (fill != null) fill(f);
                else if (f.GetType().Name == "MessageBoxForm")
                {
                    lock (Messages) Messages.Add(Member(f, "msgbox_text") + Texts(f)); // Mono draws the message itself: its text is a field
                    f.DialogResult = DialogResult.OK;
                }
            }
        }

        static string Texts(Control c) => c.Text + " " + string.Join(" ", c.Controls.Cast<Control>().Select(Texts));

        /// <summary>Sets a control of a dialog by field name and presses one of its buttons.</summary>
        public static void Press(Form f, string button)
        {
            var b = (Button)Member(f, button);
            b.PerformClick();
        }

        /// <summary>
        /// Connects as a user does, through Advanced Tools, Interface Setting: protocol 0 (CANUSB),
        /// 2 (Modbus-TCP) or 3 (ModBus-RTU over TCP), with the shown address and port.
        /// </summary>
        public bool Connect(int protocol)
        {
            Disconnect();
            string[] choice = { "CANUSB_radioButton", "Serial_radioButton", "Ethernet_TCP_radioButton", "Ethernet_RTU_radioButton" };
            Answer("form_Interface", f => { ((RadioButton)Member(f, choice[protocol])).Checked = true; Press(f, "ok_button"); });
            Answer("form_EthernetSettings", f => Press(f, "ok_button"));
            Answer("form_modbus_address", f => Press(f, "ok_button"));
            Click("interfaceSettingToolStripMenuItem");
            return Get<bool>("interface_connected");
        }

        public void Disconnect()
        {
            if (Get<bool>("interface_connected")) Ui(() => Form.Connect_Disconnect_To_Interface(false));
        }

        /// <summary>Shows the advanced tools, as the Advanced Tools menu does.</summary>
        public void ShowAdvanced()
        {
            Ui(() => Form.Activate()); // the handler resizes the active form: the user's click makes it active
            for (int i = 0; i < 50 && Ui(() => System.Windows.Forms.Form.ActiveForm) != Form; i++) Thread.Sleep(100);
            if (Get<ToolStripMenuItem>("showAdvancedToolStripMenuItem").Text == "Show Advanced") Click("showAdvancedToolStripMenuItem");
        }

        /// <summary>
        /// Makes this program the factory build (FULL_VERSION) with the local database box unticked, or
        /// the field build with it ticked again; share takes the factory's shared folder, which isn't here, as found.
        /// </summary>
        public void Factory_Build(bool on, bool share = false) => Ui(() =>
        {
            Form.FULL_VERSION = on;
            ((CheckBox)Member(Form, "choose_database_checkBox")).Checked = !on;
            if (share) Set(Form, "public_folder_exists", true);
        });

        public string Log => Ui(() => Form.source.Text);

        public void Dispose()
        {
            try { Ui(() => Application.ExitThread()); } catch (Exception) { }
            Sim?.Stop();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}

/*
 * Starts the application: builds the one MainForm, stores it in main_form, calls SetUSCulture on
 * it, then runs its message loop.
 */
using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public static class Program
    {
        /// <summary>
        /// The settings dialogs read and write this in their constructors, so it must be set before
        /// any of them is built.
        /// </summary>
        public static MainForm main_form;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            main_form = new MainForm();
            main_form.SetUSCulture();
            Application.Run(main_form);
        }
    }
}

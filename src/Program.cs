/*
 * Starts the program: sets up logging and the language, then runs the main window until it closes.
 */
namespace TelreBex
{
    using System;
    using System.Windows.Forms;
    using Queue.Helper;
    using RendaDex.Media.Localization;

    static class Program
    {
        /// <summary>
        /// Opens the main window, which starts the service.
        /// </summary>
        [STAThread]
        static void Main()
        {
            NTrace.AddFileListeners(App.AppName);
            // Set before MainForm exists, because its Load reads localized texts.
            LocalizationManager.Language = App.Language;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

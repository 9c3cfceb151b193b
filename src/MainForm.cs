namespace TelreBex
{
    using System;
    using System.Windows.Forms;
    using RendaDex.Media.Localization;

    /// <summary>
    /// The main window: the monitoring grid of the keypads, and the language button. Opening it
    /// starts the service; closing it stops the service and ends the process.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Text = string.Format("{0} v{1}", App.AppName, App.Ver);
            btnLanguage.Text = LocalizationManager.Get("languageTitle");
            MonitoringManager.Register(gridMonitor);
            SvcManager.StartThread();
        }

        private void btnLanguage_Click(object sender, EventArgs e)
        {
            using (SetLanguageForm form = new SetLanguageForm(LocalizationManager.Language))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    LocalizationManager.Language = form.SelectLangusge;
                    btnLanguage.Text = LocalizationManager.Get("languageTitle");
                }
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            SvcManager.StopThread();
            Environment.Exit(0);
        }
    }
}

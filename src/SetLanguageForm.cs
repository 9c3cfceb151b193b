/*
 * Shows a language picker whose entries come from LocalizationManager.Languages and hands the
 * choice back through SelectLangusge. The constructor stores the current code, Load fills the list
 * and preselects that code, and OK or a double-click copies the chosen code back and closes with
 * DialogResult.OK. Cancel closes with Cancel and leaves the field as it was passed in.
 */
namespace TelreBex
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using RendaDex.Media.Localization;
    public partial class SetLanguageForm : Form
    {
        public string SelectLangusge = ""; 
        public SetLanguageForm(string langusge)
        {
            InitializeComponent();
            SelectLangusge = langusge;
        }
        /// <summary>
        /// Parallel to the list box items: index i holds the code for the display name at item i,
        /// so SelectedIndex maps straight into this list.
        /// </summary>
        List<string> LangusgeEns = new List<string>();

        private void SetLanguageForm_Load(object sender, EventArgs e)
        {
            try
            {
                Text = LocalizationManager.Get("languageTitle");
                lbSLanguage.Text = LocalizationManager.Get("selLangusge");
                btnEnter.Text = LocalizationManager.Get("ok");
                btnEsc.Text = LocalizationManager.Get("cancel");

                LangusgeEns.Clear();
                List<string> langusges = LocalizationManager.Languages;
                for (int i = 0; i < langusges.Count; i++)
                {
                    // Each entry is read as "code|display name". An entry without a '|' makes
                    // lans[1] throw, the catch shows the error, and no later entries are added.
                    string[] lans = langusges[i].Split('|');
                    lvLangusge.Items.Add(lans[1]);
                    LangusgeEns.Add(lans[0]);
                    if (SelectLangusge == lans[0])
                    {
                        lvLangusge.SelectedIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void btnEnter_Click(object sender, EventArgs e)
        {
            try
            {
                // With nothing selected, the dialog stays open.
                if (lvLangusge.SelectedIndex < 0)
                    return;
                SelectLangusge = LangusgeEns[lvLangusge.SelectedIndex];
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void lvLangusge_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (lvLangusge.SelectedIndex < 0)
                    return;
                SelectLangusge = LangusgeEns[lvLangusge.SelectedIndex];
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}

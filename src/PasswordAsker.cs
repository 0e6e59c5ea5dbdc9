/*
 * Modal dialog that collects a password. With the constructor flag true only one box is shown;
 * with false the user must type the password twice.
 */
using ContentManager.Configuration;
using System;
using System.Windows.Forms;

namespace DataProxy
{
    public partial class PasswordAsker : Form
    {
        public PasswordAsker(bool _LoadOrSave)
        {
            InitializeComponent();

            LoadOrSave = _LoadOrSave;
            if (_LoadOrSave)
            {
                m_RetypePasswordTextBox.Visible = false;
                labelRetypePassword.Visible = false;
            }
            m_PasswordTextBox.Focus();

        }
        private bool LoadOrSave;

        private void OnButtonOK_Click(object sender, EventArgs e)
        {
            m_PasswordTextBox.Focus();
            // The retype check applies only when the flag is false. A mismatch clears both boxes
            // and keeps the dialog open.
            if (m_PasswordTextBox.Text != m_RetypePasswordTextBox.Text && !LoadOrSave)
            {
                MessageBox.Show(Localization.Properties.Resources.g_strPasswordDoesntMatchTryAgain, AppConfig.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                m_PasswordTextBox.Text = m_RetypePasswordTextBox.Text = string.Empty;
                return;
            }
            // An empty password is rejected in both modes.
            if (string.IsNullOrEmpty(m_PasswordTextBox.Text))
            {
                MessageBox.Show(Localization.Properties.Resources.g_strPasswordIsEmpty, AppConfig.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // Setting DialogResult closes the modal dialog with OK. Cancel closes it through the
            // button's own DialogResult.
            DialogResult = DialogResult.OK;
        }

        public string SelectedPassword
        {
            get { return m_PasswordTextBox.Text; }
        }
    }
}

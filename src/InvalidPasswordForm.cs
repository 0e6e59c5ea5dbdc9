/*
 * Dialog with two stacked panels: a wrong-password notice and recovery instructions. The
 * constructor shows one of them and shrinks the form by the hidden panel's height. Forgot Password
 * reveals the instructions and grows the form back. The public key is shown as text. The user's
 * reply is decoded from hex into ReturnedKey, and the dialog closes with OK only when decoding
 * succeeds. Both cancel buttons close it with Cancel.
 */
using System;
using System.Windows.Forms;

namespace DataProxy
{
	public class InvalidPasswordForm: Form
	{
		/// <summary>
		/// Stays null until OnTryToOpen decodes valid input, so ReturnedKey is meaningful only
		/// after an OK result.
		/// </summary>
		byte[] m_ReturnedKey;
		public byte[] ReturnedKey
		{
			get { return m_ReturnedKey; }
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Panel m_InstructionsPanel;
		private System.Windows.Forms.Button btnCancel2;
		private System.Windows.Forms.Button btnTryToOpen;
		private System.Windows.Forms.TextBox m_ReturnedStringTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textPublicKey;
		private System.Windows.Forms.Button btnForgotPassword;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panelWrongPassword;
		private System.Windows.Forms.Label labelMessage;
		private TextBox ContactAdminTextBox;
		/// <summary>
		/// If displayWrongPassword is true, the dialog opens on the notice with the instructions
		/// hidden. If false, only the instructions show, under the recovery title.
		/// </summary>
		public InvalidPasswordForm(byte[] publicKey, bool displayWrongPassword)
		{
			InitializeComponent();
			if (displayWrongPassword)
			{
				this.Height -= m_InstructionsPanel.Height;
				m_InstructionsPanel.Enabled = false;
				m_InstructionsPanel.Visible = false;
			}
			else
			{
				this.Height -= panelWrongPassword.Height;
				panelWrongPassword.Visible = false;
				m_InstructionsPanel.Enabled = true;
				m_InstructionsPanel.Visible = true;
				this.Text = Localization.Properties.Resources.g_strPasswordRecovery;
			}
			ContactAdminTextBox.Text = Localization.Properties.Resources.g_strContactAdminMessage;
			textPublicKey.Text = ContentManager.SafeUtils.BytesArrayToString(publicKey);
		}

		private void OnForgotPassword_Click(object sender, EventArgs e)
		{
			// This guard stops repeated clicks from growing the height more than once.
			if (m_InstructionsPanel.Visible)
				return;
			this.Height += m_InstructionsPanel.Height;
			m_InstructionsPanel.Enabled = true;
			m_InstructionsPanel.Visible = true;
			m_ReturnedStringTextBox.Focus();
		}
		private void OnTryToOpen_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(m_ReturnedStringTextBox.Text))
			{
				InvalidInputMsg();
				return;
			}
			// The decoder returns null for odd-length or non-hex input. The message then clears
			// the box.
			m_ReturnedKey = EncodeSpecialStringToBytes(m_ReturnedStringTextBox.Text);
			if (m_ReturnedKey == null)
			{
				InvalidInputMsg();
				return;
			}
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Keeps focus on a control that is visible: the reply box when the instructions show,
		/// otherwise Forgot Password.
		/// </summary>
		private void OnInstructionsPanel_VisibleChanged(object sender, EventArgs e)
		{
			if (m_InstructionsPanel.Visible)
			{
				m_ReturnedStringTextBox.Focus();
			}
			else
			{
				btnForgotPassword.Focus();
			}
		}
		private void InvalidInputMsg()
		{
			MessageBox.Show(Localization.Properties.Resources.g_strInvalidStringEntered,
				ContentManager.Configuration.AppConfig.Title,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			m_ReturnedStringTextBox.Text = string.Empty;
			m_ReturnedStringTextBox.Focus();
		}
		// convert from a string of hex digits
		// to a series of bytes, two chars per byte
		public static byte[] EncodeSpecialStringToBytes(string _Data)
		{
			// Each byte needs two characters, so odd lengths are rejected.
			if (string.IsNullOrEmpty(_Data) || _Data.Length % 2 != 0)
			{
				return null;
			}
			// Lowercasing lets 'A'–'F' pass the 'a'–'f' checks.
			_Data = _Data.ToLower();
			var rs = new byte[_Data.Length >> 1];
			for (int i = 0; i < _Data.Length; i = i + 2)
			{
				char hi = _Data[i];
				char lo = _Data[i + 1];
				int nybble0, nybble1;
				if (lo >= '0' && lo <= '9')
				{
					nybble0 = (int)lo - '0';
				}
				else
				{
					if (lo >= 'a' && lo <= 'f')
					{
						nybble0 = (int)lo - 'a' + 10;
					}
					else
					{
						return null;
					}
				}
				if (hi >= '0' && hi <= '9')
				{
					nybble1 = (int)hi - '0';
				}
				else
				{
					if (hi >= 'a' && hi <= 'f')
					{
						nybble1 = (int)hi - 'a' + 10;
					}
					else
					{
						return null;
					}
				}
				// For example, "3f" gives hi '3' = 3 and lo 'f' = 15, so the byte is 0x3F (63),
				// stored at index i/2.
				rs[i >> 1] = (byte)((nybble1 << 4) | nybble0);
			}

			return rs;
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvalidPasswordForm));
			this.m_InstructionsPanel = new System.Windows.Forms.Panel();
			this.ContactAdminTextBox = new System.Windows.Forms.TextBox();
			this.btnCancel2 = new System.Windows.Forms.Button();
			this.btnTryToOpen = new System.Windows.Forms.Button();
			this.m_ReturnedStringTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textPublicKey = new System.Windows.Forms.TextBox();
			this.btnForgotPassword = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panelWrongPassword = new System.Windows.Forms.Panel();
			this.labelMessage = new System.Windows.Forms.Label();
			this.m_InstructionsPanel.SuspendLayout();
			this.panelWrongPassword.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_InstructionsPanel
			// 
			this.m_InstructionsPanel.Controls.Add(this.ContactAdminTextBox);
			this.m_InstructionsPanel.Controls.Add(this.btnCancel2);
			this.m_InstructionsPanel.Controls.Add(this.btnTryToOpen);
			this.m_InstructionsPanel.Controls.Add(this.m_ReturnedStringTextBox);
			this.m_InstructionsPanel.Controls.Add(this.label3);
			this.m_InstructionsPanel.Controls.Add(this.textPublicKey);
			resources.ApplyResources(this.m_InstructionsPanel, "m_InstructionsPanel");
			this.m_InstructionsPanel.Name = "m_InstructionsPanel";
			this.m_InstructionsPanel.VisibleChanged += new System.EventHandler(this.OnInstructionsPanel_VisibleChanged);
			// 
			// ContactAdminTextBox
			// 
			this.ContactAdminTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.ContactAdminTextBox, "ContactAdminTextBox");
			this.ContactAdminTextBox.Name = "ContactAdminTextBox";
			this.ContactAdminTextBox.ReadOnly = true;
			// 
			// btnCancel2
			// 
			this.btnCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel2, "btnCancel2");
			this.btnCancel2.Name = "btnCancel2";
			this.btnCancel2.UseVisualStyleBackColor = true;
			// 
			// btnTryToOpen
			// 
			resources.ApplyResources(this.btnTryToOpen, "btnTryToOpen");
			this.btnTryToOpen.Name = "btnTryToOpen";
			this.btnTryToOpen.UseVisualStyleBackColor = true;
			this.btnTryToOpen.Click += new System.EventHandler(this.OnTryToOpen_Click);
			// 
			// m_ReturnedStringTextBox
			// 
			resources.ApplyResources(this.m_ReturnedStringTextBox, "m_ReturnedStringTextBox");
			this.m_ReturnedStringTextBox.Name = "m_ReturnedStringTextBox";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// textPublicKey
			// 
			resources.ApplyResources(this.textPublicKey, "textPublicKey");
			this.textPublicKey.Name = "textPublicKey";
			this.textPublicKey.ReadOnly = true;
			// 
			// btnForgotPassword
			// 
			resources.ApplyResources(this.btnForgotPassword, "btnForgotPassword");
			this.btnForgotPassword.Name = "btnForgotPassword";
			this.btnForgotPassword.UseVisualStyleBackColor = true;
			this.btnForgotPassword.Click += new System.EventHandler(this.OnForgotPassword_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// panelWrongPassword
			// 
			this.panelWrongPassword.Controls.Add(this.btnCancel);
			this.panelWrongPassword.Controls.Add(this.btnForgotPassword);
			this.panelWrongPassword.Controls.Add(this.labelMessage);
			resources.ApplyResources(this.panelWrongPassword, "panelWrongPassword");
			this.panelWrongPassword.Name = "panelWrongPassword";
			// 
			// labelMessage
			// 
			resources.ApplyResources(this.labelMessage, "labelMessage");
			this.labelMessage.Name = "labelMessage";
			// 
			// InvalidPasswordForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_InstructionsPanel);
			this.Controls.Add(this.panelWrongPassword);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InvalidPasswordForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.m_InstructionsPanel.ResumeLayout(false);
			this.m_InstructionsPanel.PerformLayout();
			this.panelWrongPassword.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}

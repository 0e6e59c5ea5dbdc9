namespace DataProxy
{
    partial class PasswordAsker
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordAsker));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.m_RetypePasswordTextBox = new System.Windows.Forms.TextBox();
            this.labelRetypePassword = new System.Windows.Forms.Label();
            this.m_PasswordTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.OnButtonOK_Click);
            // 
            // m_RetypePasswordTextBox
            // 
            resources.ApplyResources(this.m_RetypePasswordTextBox, "m_RetypePasswordTextBox");
            this.m_RetypePasswordTextBox.Name = "m_RetypePasswordTextBox";
            // 
            // labelRetypePassword
            // 
            resources.ApplyResources(this.labelRetypePassword, "labelRetypePassword");
            this.labelRetypePassword.Name = "labelRetypePassword";
            // 
            // m_PasswordTextBox
            // 
            resources.ApplyResources(this.m_PasswordTextBox, "m_PasswordTextBox");
            this.m_PasswordTextBox.Name = "m_PasswordTextBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PasswordAsker
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.m_RetypePasswordTextBox);
            this.Controls.Add(this.labelRetypePassword);
            this.Controls.Add(this.m_PasswordTextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordAsker";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox m_RetypePasswordTextBox;
        private System.Windows.Forms.Label labelRetypePassword;
        private System.Windows.Forms.TextBox m_PasswordTextBox;
        private System.Windows.Forms.Label label1;
    }
}

/*
 * Shows a fixed modal progress dialog for one device transfer and follows a shared
 * Link.TransferProgress that another thread updates. A timer, enabled in the designer, ticks every
 * 600 ms and copies the file name, progress and size from that object into the controls. When its
 * Terminate flag turns on, the dialog ends itself with OK. The Cancel button, also bound to Esc,
 * ends it with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace DataProxy
{
    public class SimpleTransferForm : Form
    {
        #region Data Member
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.TextBox m_TransferSizeTextBox;
        internal System.Windows.Forms.TextBox m_CurrentFileTextBox;
        internal System.Windows.Forms.Timer timerProgress;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.ProgressBar m_ProgressBar;
        internal System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.Label lblOpName;
        private System.Windows.Forms.PictureBox m_BackUpPictureBox;
        private System.Windows.Forms.PictureBox m_RestorePictureBox;
        internal System.Windows.Forms.Label labelTransferSize;
        #endregion

        #region Constructors/Destructor
        //响应传输进度和终止进度
        private Link.TransferProgress Progress { get; set; }

        /// <summary>
        /// The polling timer is created inside components, so disposing the form also disposes the
        /// timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //构造
        public SimpleTransferForm(bool isWrite, string text, Link.TransferProgress progress, UmeTrasfer transfer)
        {
            InitializeComponent();
            
            // Exactly one of the two pictures is shown: the restore picture for a write and the
            // backup picture for a read.
            this.m_RestorePictureBox.Visible = isWrite;
            this.m_BackUpPictureBox.Visible  = !isWrite;

            Progress  = progress;

            lblOpName.Text = text;
        }
        #endregion

        #region Event Handlers
        private void Form_Load(object sender, EventArgs e)
        {
            // Without a progress object there is nothing to poll, so the dialog is closed while it
            // loads and ShowDialog returns at once.
            if (Progress == null)
                Close();
        }

        /*****************************************
         * Timer
         *****************************************/
        private void timerProgress_Tick(object sender, EventArgs e)
        {
            if (Progress == null)
                return;

            // The worker sets Terminate when the session ends. Ending the dialog with OK returns
            // ShowDialog in Read or Write, which then take the session's result; Close would
            // return Cancel, which they count as true.
            if (Progress.Terminate)
            {
                DialogResult = DialogResult.OK;
                return;
            }

            m_CurrentFileTextBox.Text        = Progress.FileName;
            // The worker's value is clamped into the bar's range because ProgressBar.Value throws
            // outside it; for a bar from 0 to 100, a reported 130 shows as 100 and -4 shows as 0.
            m_ProgressBar.Value              = Math.Min(m_ProgressBar.Maximum, Math.Max(m_ProgressBar.Minimum, Progress.FileProgress));
            // A size of 0 leaves the box blank; otherwise the byte count is divided by 1024, so
            // 5120 shows as 5KB.
            m_TransferSizeTextBox.Text       = (Progress.FileSize == 0) ? string.Empty : ((Progress.FileSize / 1024) + "KB");
        }
        #endregion
        
        #region Windows Forms designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleTransferForm));
            this.m_TransferSizeTextBox = new System.Windows.Forms.TextBox();
            this.m_CurrentFileTextBox = new System.Windows.Forms.TextBox();
            this.timerProgress = new System.Windows.Forms.Timer(this.components);
            this.Label1 = new System.Windows.Forms.Label();
            this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblOpName = new System.Windows.Forms.Label();
            this.m_BackUpPictureBox = new System.Windows.Forms.PictureBox();
            this.m_RestorePictureBox = new System.Windows.Forms.PictureBox();
            this.labelTransferSize = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_BackUpPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_RestorePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_TransferSizeTextBox
            // 
            resources.ApplyResources(this.m_TransferSizeTextBox, "m_TransferSizeTextBox");
            this.m_TransferSizeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_TransferSizeTextBox.Name = "m_TransferSizeTextBox";
            this.m_TransferSizeTextBox.ReadOnly = true;
            // 
            // m_CurrentFileTextBox
            // 
            resources.ApplyResources(this.m_CurrentFileTextBox, "m_CurrentFileTextBox");
            this.m_CurrentFileTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_CurrentFileTextBox.Name = "m_CurrentFileTextBox";
            this.m_CurrentFileTextBox.ReadOnly = true;
            // 
            // timerProgress
            // 
            this.timerProgress.Enabled = true;
            this.timerProgress.Interval = 600;
            this.timerProgress.Tick += new System.EventHandler(this.timerProgress_Tick);
            // 
            // Label1
            // 
            resources.ApplyResources(this.Label1, "Label1");
            this.Label1.Name = "Label1";
            // 
            // m_ProgressBar
            // 
            resources.ApplyResources(this.m_ProgressBar, "m_ProgressBar");
            this.m_ProgressBar.Name = "m_ProgressBar";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            // 
            // lblOpName
            // 
            resources.ApplyResources(this.lblOpName, "lblOpName");
            this.lblOpName.Name = "lblOpName";
            // 
            // m_BackUpPictureBox
            // 
            resources.ApplyResources(this.m_BackUpPictureBox, "m_BackUpPictureBox");
            this.m_BackUpPictureBox.Name = "m_BackUpPictureBox";
            this.m_BackUpPictureBox.TabStop = false;
            // 
            // m_RestorePictureBox
            // 
            resources.ApplyResources(this.m_RestorePictureBox, "m_RestorePictureBox");
            this.m_RestorePictureBox.Name = "m_RestorePictureBox";
            this.m_RestorePictureBox.TabStop = false;
            // 
            // labelTransferSize
            // 
            resources.ApplyResources(this.labelTransferSize, "labelTransferSize");
            this.labelTransferSize.Name = "labelTransferSize";
            // 
            // SimpleTransferForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.labelTransferSize);
            this.Controls.Add(this.m_RestorePictureBox);
            this.Controls.Add(this.m_BackUpPictureBox);
            this.Controls.Add(this.m_TransferSizeTextBox);
            this.Controls.Add(this.m_CurrentFileTextBox);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.m_ProgressBar);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblOpName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimpleTransferForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.Form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.m_BackUpPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_RestorePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}//namespace DataProxy

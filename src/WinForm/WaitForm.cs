/*
 * Tracks the newest wait form in one static field guarded by a lock, so a worker thread can close
 * it. CloseIt posts Close to the form's thread when its handle exists; otherwise it sets a flag
 * that OnShown reads.
 */
using ContentManager.Configuration;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinForm
{
    /// <summary>
    /// Modal "please wait" form. The newest one made is the one that CloseIt closes, from any
    /// thread; when CloseIt comes before the form is on screen, the form closes as soon as it shows.
    /// </summary>
    public class WaitForm : Form
    {
        private static readonly object s_Sync = new object();
        private static WaitForm s_Current;
        /// <summary>
        /// Read and written only under s_Sync.
        /// </summary>
        private bool m_CloseRequested;
        private readonly Label m_MessageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public WaitForm()
        {
            Controls.Add(m_MessageLabel);
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = AppConfig.Title;
            lock (s_Sync)
                s_Current = this;
        }

        public string Message
        {
            get { return m_MessageLabel.Text; }
            set { m_MessageLabel.Text = value; }
        }

        public static void CloseIt()
        {
            lock (s_Sync)
            {
                if (s_Current == null)
                    return;
                // BeginInvoke needs a created handle; before then, only the flag can carry the
                // request.
                if (s_Current.IsHandleCreated)
                    s_Current.BeginInvoke(new MethodInvoker(s_Current.Close));
                else
                    s_Current.m_CloseRequested = true;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            lock (s_Sync)
            {
                // Posting the close instead of calling it lets the Shown handling finish first.
                if (m_CloseRequested)
                    BeginInvoke(new MethodInvoker(Close));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            lock (s_Sync)
            {
                // An older form that closes late must not clear the slot of a newer one that
                // CloseIt should still reach.
                if (s_Current == this)
                    s_Current = null;
            }
            base.OnFormClosed(e);
        }
    }
}

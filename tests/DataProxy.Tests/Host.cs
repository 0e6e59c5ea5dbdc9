using DirectoriesManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataProxy.Tests
{
    /// <summary>
    /// A dialog the user answers: which form it is and what the user does in it.
    /// </summary>
    internal class Step
    {
        public Func<Form, bool> Matches;
        public Action<Form> Act;
        public string Seen;

        public static Step Password(string password, string retype = null)
        {
            return new Step
            {
                Matches = form => form is PasswordAsker,
                Act = form =>
                {
                    form.Controls.Find("m_PasswordTextBox", true)[0].Text = password;
                    form.Controls.Find("m_RetypePasswordTextBox", true)[0].Text = retype ?? password;
                    Press(form, "buttonOK");
                }
            };
        }

        public static Step Click<T>(string button) where T : Form
        {
            return new Step { Matches = form => form is T, Act = form => Press(form, button) };
        }

        /// <summary>
        /// Clicks the button as the mouse does: the focus moves to it first. Mono's X11 driver has
        /// one text caret for all UI threads, and a dialog on a worker thread that closes while its
        /// text box holds the caret can crash the process when the UI thread repaints.
        /// </summary>
        public static void Press(Form form, string button)
        {
            var control = (Button)form.Controls.Find(button, true)[0];
            control.Focus();
            control.PerformClick();
        }

        /// <summary>
        /// A message box, answered with the given button; Seen holds its text.
        /// </summary>
        public static Step Message(DialogResult answer)
        {
            var step = new Step { Matches = form => form.GetType().Name == "MessageBoxForm" };
            step.Act = form =>
            {
                step.Seen = (string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance).GetValue(form);
                form.DialogResult = answer;
            };
            return step;
        }
    }

    /// <summary>
    /// Runs a call as the host program makes it: on a UI thread with the main form open. The
    /// dialogs that open meanwhile are answered by the steps, in order, once each is on top.
    /// </summary>
    internal static class Host
    {
        public static T Run<T>(Func<T> call, params Step[] steps)
        {
            T result = default(T);
            Exception error = null;
            var pending = new Queue<Step>(steps);
            var thread = new Thread(() =>
            {
                var main = new Form { Text = "Main" };
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    Form top;
                    try
                    {
                        top = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible && !(form is WinForm.WaitForm));
                    }
                    catch (InvalidOperationException)
                    {
                        return;
                    }
                    if (pending.Count > 0 && top != null && pending.Peek().Matches(top))
                        top.BeginInvoke(pending.Dequeue().Act, top);
                };
                main.Shown += (sender, e) =>
                {
                    timer.Start();
                    try
                    {
                        result = call();
                    }
                    catch (Exception exc)
                    {
                        error = exc;
                    }
                    timer.Stop();
                    main.Close();
                };
                Application.Run(main);
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the call did not end; dialogs left to answer: " + pending.Count);
            if (error != null)
                throw error;
            Assert.Empty(pending);
            return result;
        }

        public static DirectoryInfo Work
        {
            get { return DirManager.Instance.WorkingDir; }
        }

        public static string WorkFile(params string[] path)
        {
            return Path.Combine(new[] { Work.FullName }.Concat(path).ToArray());
        }

        /// <summary>
        /// A new empty folder for a test's own files.
        /// </summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "DataProxyTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes the text into dir/path, making its folders; returns the file's full name.
        /// </summary>
        public static string Put(string dir, string path, string text)
        {
            string file = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }
    }
}

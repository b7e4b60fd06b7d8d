// Drives MainForm as a user would: finds controls by their designer names, presses buttons and
// lets the form's timers run; a MessageBox that a press opens is read and closed by the driver.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HF_RFID_Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test parallelization is off for the assembly, so only one driver's form is open at a time.
    /// </summary>
    public class FormDriver : IDisposable
    {
        public readonly MainForm Form = new MainForm();

        public FormDriver()
        {
            Form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string name) where T : Control
        {
            // Find searches nested containers too; [0] throws when no control has the name.
            return (T)Form.Controls.Find(name, true)[0];
        }

        public string Text(string name)
        {
            return Get<Control>(name).Text;
        }

        public void Set(string name, string text)
        {
            Get<Control>(name).Text = text;
        }

        public void Click(string name)
        {
            Get<Button>(name).PerformClick();
            // PerformClick runs the handler before returning; DoEvents then handles the messages
            // it posted.
            Application.DoEvents();
        }

        public ListView List(string name)
        {
            return Get<ListView>(name);
        }

        public void Select(string list, string uid)
        {
            // Only the item whose text equals uid ends up selected, and none if no text matches.
            List(list).SelectedItems.Clear();
            foreach (ListViewItem item in List(list).Items)
                item.Selected = item.Text == uid;
            Application.DoEvents();
        }

        /// <summary>Lets the form's timers run until the condition holds, ten seconds at most by default.</summary>
        public bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The condition is checked once more after time runs out, so the result reflects the
            // last state. Until(() => false, n) just pumps messages for n ms.
            return condition();
        }

        /// <summary>Presses the button and returns the text of the MessageBox it opens, which it closes.</summary>
        public string ClickForMessage(string name)
        {
            string message = null;
            // A Windows Forms timer ticks on the UI thread, so it can close a modal box opened by
            // the click that would otherwise keep Click from returning. If no other form opens,
            // null is returned.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            closer.Interval = 100;
            closer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (open != Form)
                    {
                        message = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                        open.Close();
                        break;
                    }
            };
            closer.Start();
            Click(name);
            closer.Dispose();
            return message;
        }

        public void Dispose()
        {
            // Every Timer of MainForm is stopped so no tick runs after the test. Close is skipped
            // when the form is already disposed.
            foreach (FieldInfo field in typeof(MainForm).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (field.FieldType == typeof(System.Windows.Forms.Timer))
                    ((System.Windows.Forms.Timer)field.GetValue(Form)).Enabled = false;
            if (!Form.IsDisposed)
                Form.Close();
        }
    }
}

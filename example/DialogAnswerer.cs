using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// Plays the person in front of the add-in's dialogs, the message boxes and the check-in
    /// comment dialog, which are real WinForms windows. While one is open on this thread, it asks
    /// answerFor(message, buttons) for an answer, "BUTTON" or "BUTTON TEXT", types TEXT into the
    /// dialog's text box and presses BUTTON. An answer that names no button is asked for again.
    /// </summary>
    public class DialogAnswerer : IDisposable
    {
        readonly Func<string, string[], string> mAnswerFor;
        readonly Timer mTimer = new Timer();

        public DialogAnswerer(Func<string, string[], string> answerFor)
        {
            mAnswerFor = answerFor;
            mTimer.Interval = 50;
            mTimer.Tick += Tick;
            mTimer.Start();
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }

        void Tick(object sender, EventArgs e)
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (!form.Modal || !form.Visible)
                    continue;

                mTimer.Stop();
                try
                {
                    Answer(form);
                }
                finally
                {
                    mTimer.Start();
                }
            }
        }

        void Answer(Form form)
        {
            // Mono draws a message box's text itself and keeps it in this field.
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Button[] buttons = form.Controls.OfType<Button>().ToArray();
            string answer = mAnswerFor(
                form.Text + (text == null ? "" : ": " + text.GetValue(form)),
                buttons.Select(b => b.Text).ToArray());

            string[] parts = answer.Split(new[] { ' ' }, 2);
            Button button = buttons.FirstOrDefault(
                b => b.Text.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
            if (button == null)
                return;

            if (parts.Length > 1)
            {
                foreach (TextBox box in form.Controls.OfType<TextBox>())
                    box.Text = parts[1];
            }
            button.PerformClick();
        }
    }
}

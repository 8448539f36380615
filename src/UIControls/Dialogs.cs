/*
 * A dialog holds header and text; Ok asks the overridable CanOk, and only if it passes runs the ok
 * callback and then raises Closed, so a rejected Ok leaves the dialog open.
 */
using System;

namespace Battlehub.UIControls.Dialogs
{
    public delegate void DialogAction<T>(Dialog sender, T args);

    public class DialogInputArgs : EventArgs
    {
        public string Text { get; set; }
    }

    public class Dialog
    {
        private readonly Action<Dialog> m_ok;

        public Dialog(string headerText, string text, Action<Dialog> ok)
        {
            HeaderText = headerText;
            Text = text;
            m_ok = ok;
        }

        public event Action<Dialog> Closed;

        public string HeaderText { get; private set; }
        public string Text { get; set; }

        public void Ok()
        {
            if (CanOk())
            {
                m_ok?.Invoke(this);
                Closed?.Invoke(this);
            }
        }

        protected virtual bool CanOk() => true;
    }
}

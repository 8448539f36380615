using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.UIControls.Dialogs;

namespace Battlehub.RTEditor
{
    public class WindowManager : IWindowManager
    {
        private readonly List<Dialog> m_dialogs = new List<Dialog>();

        public Dialog ActiveDialog => m_dialogs.LastOrDefault();

        public void Prompt(string header, string text, DialogAction<DialogInputArgs> ok)
            => Open(new Dialog(header, text, dialog => ok(dialog, new DialogInputArgs { Text = dialog.Text })));

        public void MessageBox(string header, string text) => Open(new Dialog(header, text, null));

        /// <summary>
        /// The built-in windows are the file dialogs, each registered in IOC while it is open. The
        /// sizes are a renderer's and are not used here.
        /// </summary>
        public void CreateDialogWindow(string windowName, string header, DialogAction<EventArgs> ok, DialogAction<EventArgs> cancel,
            float minWidth, float minHeight, float preferredWidth, float preferredHeight, bool canResize)
        {
            FileDialog window = new FileDialog(header, windowName == BuiltInWindowNames.OpenFile, dialog => ok?.Invoke(dialog, EventArgs.Empty));
            if (window.MustExist)
            {
                IOC.Register<IOpenFileDialog>(window);
            }
            else
            {
                IOC.Register<ISaveFileDialog>(window);
            }
            window.Closed += dialog =>
            {
                IOC.Unregister<IOpenFileDialog>(window);
                IOC.Unregister<ISaveFileDialog>(window);
            };
            Open(window);
        }

        private void Open(Dialog dialog)
        {
            m_dialogs.Add(dialog);
            dialog.Closed += closed => m_dialogs.Remove(closed);
        }
    }

    /// <summary>
    /// The SaveFile and OpenFile windows: OK takes a path with one of the extensions, and the open
    /// one only a file that exists.
    /// </summary>
    public class FileDialog : Dialog, ISaveFileDialog, IOpenFileDialog
    {
        public FileDialog(string header, bool mustExist, Action<Dialog> ok) : base(header, null, ok) => MustExist = mustExist;

        public bool MustExist { get; private set; }
        public string[] Extensions { get; set; }

        public string Path
        {
            get => Text;
            set => Text = value;
        }

        protected override bool CanOk() => (Extensions == null || Extensions.Contains(System.IO.Path.GetExtension(Path))) && (!MustExist || File.Exists(Path));
    }
}

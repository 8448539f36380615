/*
 * Declares the editor-side contracts: the runtime editor as an asset database with a selection and
 * a busy scope returned as IDisposable, a window manager for prompts, message boxes and named
 * dialog windows, the built-in window names, and the extensions and path of the save and open file
 * dialogs.
 */
using System;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using Battlehub.UIControls.Dialogs;

namespace Battlehub.RTEditor
{
    public interface IRuntimeEditor : IAssetDatabaseModel
    {
        RuntimeSelection Selection { get; }

        IDisposable SetBusy();
    }

    public interface IWindowManager
    {
        void Prompt(string header, string text, DialogAction<DialogInputArgs> ok);
        void MessageBox(string header, string text);
        void CreateDialogWindow(string windowName, string header, DialogAction<EventArgs> ok, DialogAction<EventArgs> cancel,
            float minWidth, float minHeight, float preferredWidth, float preferredHeight, bool canResize);
    }

    public static class BuiltInWindowNames
    {
        public const string SaveFile = "SaveFile";
        public const string OpenFile = "OpenFile";
    }

    public interface ISaveFileDialog
    {
        string[] Extensions { get; set; }
        string Path { get; set; }
    }

    public interface IOpenFileDialog
    {
        string[] Extensions { get; set; }
        string Path { get; set; }
    }
}

// Stand-in for the dashboard host program's FolderBrowser (ctlcntrv): hands on to the Windows
// Forms folder dialog.
using System;
using System.Windows.Forms;

namespace ControlCenter
{
    public class FolderBrowser
    {
        [Flags]
        public enum BrowseFlags : uint
        {
            BIF_RETURNONLYFSDIRS = 0x1,
            BIF_STATUSTEXT = 0x4,
            BIF_NEWDIALOGSTYLE = 0x40,
            BIF_NONEWFOLDERBUTTON = 0x200
        }

        public string Title { get; set; }

        public BrowseFlags Flags { get; set; }

        public string DirectoryPath { get; set; }

        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                // Only BIF_NONEWFOLDERBUTTON is honoured here; the other Windows shell browse
                // flags have no effect in this stub.
                dialog.ShowNewFolderButton = (Flags & BrowseFlags.BIF_NONEWFOLDERBUTTON) == 0;
                DialogResult result = dialog.ShowDialog();
                DirectoryPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}

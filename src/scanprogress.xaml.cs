using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using QlClr;

using ControlCenter;

namespace SafeAsm
{
    /// <summary>
    /// Walks ScanPath and its subfolders off the UI thread and adds a record for each file safe
    /// found that the user's stored records don't hold. Folders and files that can't be read are
    /// skipped. The records are written back once, when the walk is done; closing the window
    /// before then stops the scan and writes nothing.
    /// </summary>
    public partial class ScanProgress : Window
    {
        private BackgroundWorker _worker = new BackgroundWorker();
        private List<MyFileSafeRecord> _records;
        private bool _added = false;

        public string ScanPath { get; set; }

        public IdentifiedUser User { get; set; }

        public ScanProgress()
        {
            InitializeComponent();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += delegate { Scan(); };
            _worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
                { FolderText.Text = (string)e.UserState; };
            _worker.RunWorkerCompleted += delegate
            {
                if (_worker.CancellationPending)
                    return;
                if (_added)
                    User.MyFileSafes = _records;
                Close();
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _records = User.MyFileSafes;
            _worker.RunWorkerAsync();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            _worker.CancelAsync();
        }

        private void Scan()
        {
            Stack<string> folders = new Stack<string>();
            folders.Push(ScanPath);
            while (folders.Count > 0 && !_worker.CancellationPending)
            {
                string folder = folders.Pop();
                _worker.ReportProgress(0, folder);
                string[] subfolders;
                string[] files;
                try
                {
                    subfolders = Directory.GetDirectories(folder);
                    files = Directory.GetFiles(folder);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string subfolder in subfolders)
                    folders.Push(subfolder);
                foreach (string file in files)
                {
                    try
                    {
                        byte[] guid = User.GetFileSafeGuid(file);
                        if (guid != null && !IsStored(file, guid))
                        {
                            MyFileSafeRecord record = new MyFileSafeRecord();
                            record.mPath = file;
                            record.mGuid = guid;
                            // Not yet updated, so that ResetData writes the backup password into it.
                            record.mBackupPasswordUpdated = false;
                            _records.Add(record);
                            _added = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private bool IsStored(string path, byte[] guid)
        {
            foreach (MyFileSafeRecord record in _records)
            {
                if (record.mPath == path && InfraTools.IsByteArrayEqual(record.mGuid, guid))
                    return true;
            }
            return false;
        }
    }
}

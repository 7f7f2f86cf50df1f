using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace RuntimeLanneria.View
{
    /// <summary>
    /// The Monitor window: the newest log file of the working directory's log folder, read-only,
    /// read again every two seconds while the window is open.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public MainWindow()
        {
            InitializeComponent();
            _timer.Tick += (sender, e) => ShowNewestLog();
            Closed += (sender, e) => _timer.Stop();
            ShowNewestLog();
            _timer.Start();
        }

        private void ShowNewestLog()
        {
            var folder = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "log"));
            var newest = folder.Exists ? folder.GetFiles().OrderByDescending(file => file.LastWriteTimeUtc).FirstOrDefault() : null;
            if (newest == null)
            {
                LogText.Text = "";
                return;
            }
            // NLog keeps the file open for writing, so it is read with sharing.
            using (var stream = new FileStream(newest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                LogText.Text = reader.ReadToEnd();
            }
            LogText.ScrollToEnd();
        }
    }
}

/*
 * A progress window that copies a directory tree from a source to a destination on a
 * BackgroundWorker thread. Dzialaj stores both paths and starts the worker. DoWork runs the
 * recursive DirectoryCopy, which reports percentages that ProgressChanged puts on the progress
 * bar. RunWorkerCompleted closes the window, and first shows a success message when no error
 * occurred. The Refresh extension forces a render pass by dispatching an empty delegate at Render
 * priority.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public BackgroundWorker worker = new BackgroundWorker();
        public StartWindow mainWindow;
        /// <summary>
        /// Set by Dzialaj before the worker starts and read by DirectoryCopy on the worker thread.
        /// </summary>
        String source, destination;
        public LoadingWindow()
        {
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Without this flag, the ReportProgress calls in DirectoryCopy would throw
            // InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerSupportsCancellation = true;


        }
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the context captured when RunWorkerAsync was called.
            ProgressBar.Value = e.ProgressPercentage;

        }

        /// <summary>
        /// After a failed copy DoWork has already shown the error, so the window only closes.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Close();
                return;
            }
            KomunikatLabel.Refresh();
            KomunikatLabel2.Content = "";
            KomunikatLabel2.Refresh();
            KomunikatLabel.Content = "Dostosowano program do podmiotu.";
            MessageBox.Show("Dostosowano program do podmiotu.", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();	
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Subdirectories are always copied too.
                DirectoryCopy(source, destination, true);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Nie można dostosować, ponieważ: \n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Rethrowing is what fills e.Error in the completion handler, so it closes the
                // window without the success message.
                throw;
            }
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }
        public void Dzialaj(String s, String d)
        {
            source = s;
            destination = d;
            // RunWorkerAsync throws if the worker is still busy, so only one copy can run at a
            // time per window.
            worker.RunWorkerAsync();
        }

        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            // Progress is the fraction of files done in this directory: 3 of 4 gives (int)(0.75 *
            // 100) = 75. With zero files the loop never runs, so there is no division by zero.
            decimal count = files.Count();
            decimal incr = 0;
            foreach (FileInfo file in files)
            {
                string temppath = System.IO.Path.Combine(destDirName, file.Name);
                // Existing files at the destination are overwritten.
                file.CopyTo(temppath, true);
                incr++;
                worker.ReportProgress((int)(decimal.Divide(incr, count) * 100));
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                // Count and percentage restart here, and each recursive call reports its own 0 to
                // 100 sequence, so the bar shows progress within the directory being copied rather
                // than across the whole tree.
                count = dirs.Count();
                incr = 0;
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    incr++;
                    worker.ReportProgress((int)(decimal.Divide(incr, count) * 100));
                }
            }
        }
    }
    public static class ExtensionMethods
    {
        /// <summary>
        /// One shared no-op delegate serves every Refresh call.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };

        public static void Refresh(this UIElement uiElement)
        {
            // Invoke blocks until the dispatcher reaches this Render-priority item, so pending
            // work of higher priority, such as layout, runs first.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}

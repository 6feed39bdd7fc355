/*
 * Shows a WPF window that downloads an update archive from the DownloadPath app setting into a
 * temp file, extracts it into the manifest accessor's ProgramDataLocation, deletes the archive and
 * closes itself. The XML document read in the constructor supplies the version and date shown in
 * the labels. Stages run in a fixed chain: Loaded, then download completed, then Unzip on a worker
 * thread, then Cleanup, then Finish. Each stage that touches controls from another thread
 * re-invokes itself through the Dispatcher. The Updating flag is the shared state: while true,
 * closing asks for confirmation; once false, the periodic timer closes the window.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using ElreNix.Interfaces;
using ElreNix.Services.DeployManifestAccessor;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System.Xml.Linq;

namespace ElreNix.UpdaterNew
{
    public partial class UpdateForm : Window, IDisposable
    {
        private readonly IDeployManifestAccessor deployManifestAccessor = new DeployManifestAccessor();
        /// <summary>
        /// Closes the window within about five seconds of any stage setting Updating to false, so
        /// failures end the updater without user action.
        /// </summary>
        private readonly Timer _timerCloseOnFailUpdating;
        private readonly ILog logger = LogManager.GetLogger(typeof(UpdateForm));
        /// <summary>
        /// Set in Loaded, read by Unzip and deleted by Cleanup.
        /// </summary>
        private string zipFile;
        private readonly XDocument document;

        // Set from the start, so that the close-on-fail timer can't close the window before it has loaded.
        private bool Updating { get; set; } = true;


        public UpdateForm()
        {
            InitializeComponent();

            Closing += UpdateForm_Closing;
            Loaded += UpdateForm_Loaded;

            // First tick comes after five seconds, then every five seconds. The form is passed as
            // the state argument because the callback is static.
            _timerCloseOnFailUpdating = new Timer(timerCloseOnFailUpdating_Tick, this, 
                new TimeSpan(0, 0, 5), new TimeSpan(0, 0, 5));

            document = deployManifestAccessor.GetRemoteDocument();
        }

        private static void timerCloseOnFailUpdating_Tick(object sender)
        {
            var form = (UpdateForm)sender;

            // Timer callbacks run on a thread-pool thread, but Close must run on the UI thread, so
            // the tick re-runs itself there synchronously.
            if (!form.Dispatcher.CheckAccess())
            {
                form.Dispatcher.Invoke(() => timerCloseOnFailUpdating_Tick(sender));
                return;
            }

            if (!form.Updating)
            {
                form.Close();
            }
        }

        private void UpdateForm_Loaded(object sender, EventArgs e)
        {
            Updating = true;
            try
            {
                // A fresh GUID per run gives each download its own temp file name.
                zipFile = Path.GetTempPath() + Guid.NewGuid() + ".zip";

                // The label's current text is used as the format string, so its {0} placeholder
                // receives the version. A missing date element makes the DateTime cast below
                // throw, which lands in the catch.
                lblInfo1.Content = string.Format(lblInfo1.Content as string, (string)document.Root.Element("version"));
                lblInfo2.Content = string.Format(lblInfo2.Content as string, (DateTime)document.Root.Element("date"));

                txtStatus.Content = "Downloading update...";
                picDownload.Visibility = Visibility.Visible;

                using (WebClient web = new WebClient())
                {
                    web.DownloadProgressChanged += delegate (object s, DownloadProgressChangedEventArgs args)
                    {
                        // The download fills only the first half of the bar: 40 percent downloaded
                        // shows as 20.
                        progressBar1.Value = args.ProgressPercentage/2d;
                    };
                    web.DownloadFileCompleted += web_DownloadFileCompleted;

                    logger.Info("Downloading update from: " + ConfigurationManager.AppSettings["DownloadPath"]);

                    // Returns at once; the result arrives later through web_DownloadFileCompleted.
                    web.DownloadFileAsync(new Uri(ConfigurationManager.AppSettings["DownloadPath"]), zipFile);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                txtStatus.Content = "Error: can't download file " + ConfigurationManager.AppSettings["DownloadPath"];
                logger.Error(txtStatus.Content as string + ex);

                // Clearing the flag lets the timer close the window and skips the close prompt.
                Updating = false;
            }
        }

        /// <summary>
        /// WebClient raises this through the synchronization context captured when the download
        /// started, here the UI thread, which is why controls are set directly.
        /// </summary>
        private void web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Thread.Sleep(400);
            if (e.Error != null)
            {
                Trace.WriteLine(e.Error);
                txtStatus.Content = "Error: can't download file ";
                logger.Error(txtStatus.Content + e.Error.Message, e.Error);

                Updating = false;

                return;
            }

            // The bar jumps from at most 50 to 60 as extraction starts.
            progressBar1.Value = 60d;
            txtStatus.Content = "Extracting files...";

            // Extraction runs off the UI thread so the window stays responsive; progress comes
            // back through UpdateProgress.
            new Thread(Unzip).Start();
        }

        private void UpdateForm_Closing(object sender, CancelEventArgs e)
        {
            // While updating, the close is cancelled unless the user answers Yes.
            if (Updating)
                e.Cancel = MessageBox.Show("Interrupt update and close?", "Updating", MessageBoxButton.YesNo) !=
                            MessageBoxResult.Yes;

            logger.Info("Update to version " + (string)document.Root.Element("version") + " finished");
        }

        /// <summary>
        /// Reads entries in archive order. An exception on any entry is logged and rethrown, which
        /// stops extraction, leaves files already written in place, and routes to UnzipFailed;
        /// success routes to UnzipFinished.
        /// </summary>
        private void Unzip()
        {
            try
            {
                using (
                    Stream inputStream = new FileStream(zipFile,
                        FileMode.Open, FileAccess.Read)
                    )
                {
                    using (ZipInputStream zipStream = new ZipInputStream(inputStream))
                    {
                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            try
                            {
                                // get full destination path
                                var destPath =
                                    GetDestinationPath(deployManifestAccessor.ProgramDataLocation, entry.Name);

                                // if the entry is a directory and doesn't exist, create directory
                                if (entry.IsDirectory)
                                {
                                    if (!Directory.Exists(destPath))
                                        Directory.CreateDirectory(destPath);
                                }
                                else
                                {
                                    // if the entry is a file, extract file
                                    var destFileName = GetDestinationPath(deployManifestAccessor.ProgramDataLocation, entry.Name);

                                    // If the file is read-only, then remove this flag.
                                    if (File.Exists(destFileName))
                                    {
                                        // Setting IsReadOnly clears the attribute on disk so
                                        // File.Create below can overwrite the file.
                                        new FileInfo(destFileName)
                                        {
                                            IsReadOnly = false
                                        };
                                    }

                                    using (
                                        Stream outputStream = File.Create(destFileName)
                                        )
                                    {
                                        var buffer = new byte[1024];
                                        var size = buffer.Length;

                                        while (true)
                                        {
                                            // Read returns data of the current entry only and 0 at
                                            // its end, which ends this loop before the next
                                            // GetNextEntry.
                                            size = zipStream.Read(buffer, 0, buffer.Length);
                                            if (size > 0)
                                                outputStream.Write(buffer, 0, size);
                                            else
                                                break;
                                        }
                                    }
                                }

                                // Progress is the zip stream position over the archive file's
                                // length, for example 500 of 1000 bytes gives 50, so it can drop
                                // below the 60 set before extraction.
                                UpdateProgress(zipStream.Position/((float) inputStream.Length)*100);

                                Thread.Sleep(300);
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Error unzipping file", ex);
                                throw;
                            }
                        }
                    }
                }

                UnzipFinished();
            }
            catch (Exception ex)
            {
                UnzipFailed(ex);
                return;
            }
        }

        /// <summary>
        /// Resolves an entry name under the base folder, using the current directory when the base
        /// is null or empty. A trailing separator is added so a root like C:\data can't match
        /// C:\database. With root C:\data\, entry a/b.txt gives C:\data\a\b.txt, while ../x
        /// resolves to C:\x and throws, failing the whole extraction.
        /// </summary>
        private static string GetDestinationPath(string baseFolder, string entryName)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(Path.Combine(root, entryName));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry points outside the target folder: " + entryName);

            return fullPath;
        }

        private void UpdateProgress(float percent)
        {
            // Called from the extraction thread, so it re-invokes itself synchronously on the UI
            // thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<float>(UpdateProgress), percent);
                return;
            }

            // The cast truncates: 57.9 shows as 57.
            progressBar1.Value = (int) percent;
        }

        private void UnzipFinished()
        {
            Cleanup();
        }

        /// <summary>
        /// Runs on the UI thread, shows the error and clears Updating so the timer will close the
        /// window, yet still starts Cleanup so the temp archive is deleted.
        /// </summary>
        private void UnzipFailed(Exception ex)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<Exception>(UnzipFailed), ex);
                return;
            }

            Trace.WriteLine(ex);
            txtStatus.Content = "Error: cannot unzip";
            logger.Error(txtStatus.Content + " " + ex, ex);
            Updating = false;

            picDownload.Visibility = Visibility.Visible;

            new Thread(Cleanup).Start();
        }

        /// <summary>
        /// Reached from the extraction thread or a new thread, so the deletion itself runs on the
        /// UI thread after re-invoking. A failed delete clears Updating but Finish still runs.
        /// </summary>
        private void Cleanup()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Cleanup));
                return;
            }

            txtStatus.Content = "Removing temporary files...";
            progressBar1.Value = 80d;

            try
            {
                File.Delete(zipFile);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                txtStatus.Content = "Error: can't remove temporary files";
                logger.Error(txtStatus.Content + ex.Message, ex);

                Updating = false;
            }

            // Finish starts on a new thread so its delay happens off the UI thread.
            new Thread(Finish).Start();
        }

        private void Finish()
        {
            if (!Dispatcher.CheckAccess())
            {
                // This pause runs on the worker thread, leaving the cleanup status visible before
                // Finish takes over the UI thread.
                Thread.Sleep(400);
                Dispatcher.Invoke(new Action(Finish));
                return;
            }

            try
            {
                progressBar1.Value = 100d;
                txtStatus.Content = "Launch service...";

                // This pause blocks the UI thread before the window closes.
                Thread.Sleep(300);
                
                // Cleared first so Close goes through without the confirmation prompt.
                Updating = false;
                Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                txtStatus.Content = "Error overriding manifest";
                logger.Error(txtStatus.Content + ex.Message, ex);
            }
        }

        private void ReleaseUnmanagedResources() { }

        /// <summary>
        /// Returns early only when the finalizer runs after an earlier dispose; otherwise it
        /// disposes the timer, which stops further ticks.
        /// </summary>
        private void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (!disposing && disposed)
                return;

            _timerCloseOnFailUpdating?.Dispose();
            disposed = true;
        }

        ~UpdateForm()
        {
            Dispose(false);
        }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            // The timer is already disposed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
    }
}

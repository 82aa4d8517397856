/*
 * Checks a remote version endpoint on a thread-pool thread, at most once every six hours unless
 * forced, and acts on the JSON reply. A timestamp file in the user's application data folder
 * carries that throttle across runs. Results reach the caller and the UI through the WPF
 * dispatcher. An optional update shows a banner on the main window. A mandatory one shows a
 * dialog, downloads an installer, starts it silently and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;

namespace SmartDoorManagementSystem.Services
{
    /// <summary>
    /// Background update service for DoorCAD.
    /// Checks the update API for new versions on application start.
    /// If update is optional, shows banner. If mandatory, forces update, downloads the setup .exe and runs it silently.
    /// </summary>
    public class UpdateService
    {
        // The server's base address comes from the DOORCAD_UPDATE_URL environment variable when it is set.
        private static string UpdateManifestUrl => (Environment.GetEnvironmentVariable("DOORCAD_UPDATE_URL") ?? "https://updates.example") + "/api/doorcad/version";
        private readonly string _folderPath;
        private readonly string _lastCheckFilePath;

        /// <summary>
        /// The folder is created if it is absent; the timestamp file inside it is written only
        /// after a reply has been parsed.
        /// </summary>
        public UpdateService()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _folderPath = Path.Combine(appData, "SmartDoorManagement");
            if (!Directory.Exists(_folderPath))
            {
                Directory.CreateDirectory(_folderPath);
            }
            _lastCheckFilePath = Path.Combine(_folderPath, "last_update_check.dat");
        }

        /// <summary>
        /// Checks if 6 hours have passed since last check, then queues asynchronous querying for updates.
        /// </summary>
        /// <param name="forceCheck">If true, bypasses the 6-hour throttle limit.</param>
        /// <param name="onComplete">Optional completion callback executed on UI thread with (bool updateFound, string version) arguments.</param>
        public void CheckAndApplyUpdatesAsync(bool forceCheck = false, Action<bool, string> onComplete = null)
        {
            // The method returns at once and all work, including network I/O, runs on a pool
            // thread; Dispatcher.Invoke blocks this worker until the UI thread has finished each
            // call.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // 1. Throttle Check
                    if (!forceCheck && File.Exists(_lastCheckFilePath))
                    {
                        string lastCheckStr = File.ReadAllText(_lastCheckFilePath);
                        if (DateTime.TryParse(lastCheckStr, out DateTime lastCheck))
                        {
                            // For example, a check 4 hours ago is skipped, while one 7 hours ago
                            // proceeds.
                            if ((DateTime.UtcNow - lastCheck).TotalHours < 6)
                            {
                                return;
                            }
                        }
                    }

                    // 2. Determine Running Version
                    string currentVersion = "2.1.6";
                    try
                    {
                        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                        var asmVersion = assembly.GetName().Version;
                        if (asmVersion != null)
                        {
                            currentVersion = $"{asmVersion.Major}.{asmVersion.Minor}.{asmVersion.Build}";
                        }
                    }
                    catch { }

                    // 3. Query Update Manifest URL
                    string url = $"{UpdateManifestUrl}?current_version={Uri.EscapeDataString(currentVersion)}&platform=win";
                    string jsonResult = string.Empty;

                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        // Network or HTTP errors throw here and land in the outer catch, which
                        // passes the exception message to onComplete as its second argument.
                        jsonResult = client.DownloadString(url);
                    }

                    // 4. Parse Response
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // A JSON object becomes a dictionary, while a JSON null reply yields null,
                    // which is handled next.
                    var updateResponse = serializer.Deserialize<Dictionary<string, object>>(jsonResult);

                    if (updateResponse == null)
                    {
                        if (onComplete != null)
                            Application.Current.Dispatcher.Invoke(new Action(() => onComplete(false, "Invalid response received from update server.")));
                        return;
                    }

                    bool updateAvailable = false;
                    // Only a real JSON boolean counts, so a string "true" leaves updateAvailable
                    // false.
                    if (updateResponse.ContainsKey("update_available") && updateResponse["update_available"] is bool)
                    {
                        updateAvailable = (bool)updateResponse["update_available"];
                    }

                    // Save New Last Check Timestamp
                    File.WriteAllText(_lastCheckFilePath, DateTime.UtcNow.ToString());

                    if (updateAvailable)
                    {
                        // The as cast leaves null when the value isn't a string.
                        string latestVersion = updateResponse.ContainsKey("latest_version") ? updateResponse["latest_version"] as string : string.Empty;
                        string downloadUrl = updateResponse.ContainsKey("download_url") ? updateResponse["download_url"] as string : string.Empty;
                        bool forceUpdate = false;

                        if (updateResponse.ContainsKey("force_update") && updateResponse["force_update"] is bool)
                        {
                            forceUpdate = (bool)updateResponse["force_update"];
                        }

                        // Because Invoke is synchronous, the callback finishes before the
                        // mandatory dialog or the banner appears.
                        if (onComplete != null)
                            Application.Current.Dispatcher.Invoke(new Action(() => onComplete(true, latestVersion)));

                        if (forceUpdate)
                        {
                            // Show blocking dialog and start the installer
                            PromptMandatoryUpdate(latestVersion, downloadUrl);
                        }
                        else
                        {
                            // Optional Update: Show banner on the UI thread
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The banner appears only when the main window is a TestRunner;
                                // otherwise nothing is shown for an optional update.
                                if (Application.Current.MainWindow is TestRunner runner)
                                {
                                    runner.ShowOptionalUpdateBanner(latestVersion, downloadUrl);
                                }
                            }));
                        }
                    }
                    else
                    {
                        if (onComplete != null)
                            Application.Current.Dispatcher.Invoke(new Action(() => onComplete(false, null)));
                    }
                }
                catch (Exception ex)
                {
                    if (onComplete != null)
                        Application.Current.Dispatcher.Invoke(new Action(() => onComplete(false, ex.Message)));
                }
            });
        }

        private void PromptMandatoryUpdate(string latestVersion, string downloadUrl)
        {
            // The dialog and the download both run on the UI thread, so the window doesn't respond
            // until the download ends; OK is the only button, so the code always goes on to
            // download.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(
                    $"A critical update (v{latestVersion}) is required to continue using DoorCAD. Click OK to download and install it now.",
                    "Critical Update Required",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

                DownloadAndExecuteInstaller(downloadUrl);
            }));
        }

        public void DownloadAndExecuteInstaller(string downloadUrl)
        {
            try
            {
                // The temp file name is fixed, so each download overwrites the previous one.
                string tempFilePath = Path.Combine(Path.GetTempPath(), "DoorCad-Update-Setup.exe");

                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(downloadUrl, tempFilePath);
                }

                // Execute installer setup.exe silently and exit host application
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = tempFilePath,
                    Arguments = "/SILENT",
                    UseShellExecute = true
                };
                Process.Start(psi);

                // The process exits right after launching the installer, without waiting for it to
                // finish.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Any failure in the download or the launch shows an error dialog and leaves the
                // application running.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(
                        "Failed to download update: " + ex.Message,
                        "Update Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }));
            }
        }
    }
}

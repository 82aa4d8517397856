/*
 * Signs the user in against an online subscription service, keeps the session on disk encrypted
 * for the current Windows user, and decides whether that session still counts. Authenticate posts
 * the user ID, email, machine name and a hardware hash, reads a loosely shaped JSON reply, and
 * writes a LicenseData record through SaveLicense. IsSessionValid and LoadLicense read that record
 * back and delete it once it expires. PerformBackgroundVerificationAsync rechecks the stored token
 * on a worker thread at most once a day. It relaunches the app on rejection and retries every
 * thirty minutes through one shared static timer when the network fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace SmartDoorManagementSystem.Services
{
    /// <summary>
    /// Session record, serialized to JSON and stored encrypted. LoginDate and LastOnlineCheck are
    /// written in UTC and compared against DateTime.UtcNow.
    /// </summary>
    public class LicenseData
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string DeviceLoginId { get; set; }
        public DateTime LoginDate { get; set; }
        public DateTime LastOnlineCheck { get; set; }
        public string AccessType { get; set; }
        /// <summary>
        /// Kept as the raw server string and parsed only when checked, so an unparseable value
        /// never ends a trial.
        /// </summary>
        public string TrialExpires { get; set; }
        public string Company { get; set; }
    }

    /// <summary>
    /// Stored as plain JSON apart from the session file, so it survives logout and expiry, which
    /// delete only the session.
    /// </summary>
    public class LastCredentials
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public DateTime SavedAt { get; set; }
    }

    public class LicensingService
    {
        /// <summary>
        /// The server's base address: the DOORCAD_LICENSING_URL environment variable when it is set,
        /// so that runs and tests can point it at this machine.
        /// </summary>
        private static string ServerUrl => Environment.GetEnvironmentVariable("DOORCAD_LICENSING_URL") ?? "https://licensing-portal.example";
        public static string RegisterUrl => ServerUrl + "/enterprise-access";
        public static string VerifyApiUrl => ServerUrl + "/api/doorcad/auth";

        /// <summary>
        /// Both files sit in the same per-user roaming AppData folder that StorageService uses.
        /// </summary>
        private readonly string _folderPath;
        private readonly string _filePath;
        private readonly string _credentialsPath;

        public LicensingService()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _folderPath = Path.Combine(appData, "SmartDoorManagement");
            if (!Directory.Exists(_folderPath))
            {
                Directory.CreateDirectory(_folderPath);
            }
            _filePath = Path.Combine(_folderPath, "license.dat");
            _credentialsPath = Path.Combine(_folderPath, "last_credentials.json");
        }

        /// <summary>
        /// Returns true only if the stored session is under fifteen days old and, for trial access,
        /// before the trial end. An expired session is deleted, so the next call fails too. data
        /// still holds the loaded record when false is returned for expiry.
        /// </summary>
        public bool IsSessionValid(out LicenseData data)
        {
            data = LoadLicense();
            if (data == null)
            {
                return false;
            }

            TimeSpan timeSinceLogin = DateTime.UtcNow - data.LoginDate;
            // A negative span, meaning the clock is set before the login time, also invalidates
            // the session. Example: a login 14.9 days ago passes, while at exactly 15.0 days the
            // file is deleted.
            if (timeSinceLogin.TotalDays < 0 || timeSinceLogin.TotalDays >= 15.0)
            {
                DeleteLicense();
                return false;
            }

            // The trial end is checked only when AccessType is trial in any casing and
            // TrialExpires parses. A missing or unparseable expiry leaves the session valid.
            // RoundtripKind keeps a trailing Z as a UTC value.
            DateTime trialEnd;
            if (string.Equals(data.AccessType, "trial", StringComparison.OrdinalIgnoreCase) &&
                DateTime.TryParse(data.TrialExpires, null, System.Globalization.DateTimeStyles.RoundtripKind, out trialEnd))
            {
                if (DateTime.UtcNow >= trialEnd)
                {
                    DeleteLicense();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores a new session only when the reply counts as both successful and active. Otherwise
        /// it returns false with errorMessage set for display. Network and parse failures are
        /// caught and never escape this method.
        /// </summary>
        public bool Authenticate(string userId, string email, out string errorMessage)
        {
            errorMessage = null;

            // Null and empty values are rejected locally without contacting the server, but
            // whitespace-only values still go through.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(email))
            {
                errorMessage = "User ID and Email are required.";
                return false;
            }

            try
            {
                string response = CallVerifyApi(userId, email);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The reply shape varies, so each field below is probed by key and type, with
                // fallbacks. A body that is not a JSON object, or that deserializes to null, ends
                // in the general catch with the exception message.
                var responseObj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(response);

                // The token comes from token, or else from jwt. A non-string value under either
                // key is ignored.
                string token = null;
                if (responseObj.ContainsKey("token") && responseObj["token"] is string)
                {
                    token = (string)responseObj["token"];
                }
                else if (responseObj.ContainsKey("jwt") && responseObj["jwt"] is string)
                {
                    token = (string)responseObj["jwt"];
                }

                // success and isActive both default to whether a token was found, and only a real
                // boolean overrides them. Example: jwt "x" with active false gives success true
                // and isActive false, so login fails.
                bool success = !string.IsNullOrEmpty(token);
                if (responseObj.ContainsKey("success") && responseObj["success"] is bool)
                {
                    success = (bool)responseObj["success"];
                }

                bool isActive = !string.IsNullOrEmpty(token);
                if (responseObj.ContainsKey("isActive") && responseObj["isActive"] is bool)
                {
                    isActive = (bool)responseObj["isActive"];
                }
                else if (responseObj.ContainsKey("active") && responseObj["active"] is bool)
                {
                    isActive = (bool)responseObj["active"];
                }

                // Read from a nested device object and left null when absent. It later decides how
                // the background check and logout identify this login.
                string deviceLoginId = null;
                if (responseObj.ContainsKey("device") && responseObj["device"] is System.Collections.IDictionary)
                {
                    var device = (System.Collections.IDictionary)responseObj["device"];
                    if (device.Contains("device_login_id"))
                    {
                        deviceLoginId = device["device_login_id"] as string;
                    }
                }

                string accessType = null;
                string trialExpires = null;
                // These feed the trial check in IsSessionValid. A non-string value becomes null
                // through as.
                if (responseObj.ContainsKey("subscription") && responseObj["subscription"] is System.Collections.IDictionary)
                {
                    var sub = (System.Collections.IDictionary)responseObj["subscription"];
                    if (sub.Contains("access_type"))
                    {
                        accessType = sub["access_type"] as string;
                    }
                    if (sub.Contains("trial_expires"))
                    {
                        trialExpires = sub["trial_expires"] as string;
                    }
                }

                // The company name is looked up in this order: a top-level company string, a
                // company_name string, a user object (company, then company_name), and finally a
                // company object's name. The user branch wins over a company object when both are
                // present.
                string companyName = null;
                if (responseObj.ContainsKey("company") && responseObj["company"] is string)
                {
                    companyName = (string)responseObj["company"];
                }
                else if (responseObj.ContainsKey("company_name") && responseObj["company_name"] is string)
                {
                    companyName = (string)responseObj["company_name"];
                }
                else if (responseObj.ContainsKey("user") && responseObj["user"] is System.Collections.IDictionary)
                {
                    var user = (System.Collections.IDictionary)responseObj["user"];
                    if (user.Contains("company"))
                    {
                        companyName = user["company"] as string;
                    }
                    else if (user.Contains("company_name"))
                    {
                        companyName = user["company_name"] as string;
                    }
                }
                else if (responseObj.ContainsKey("company") && responseObj["company"] is System.Collections.IDictionary)
                {
                    var comp = (System.Collections.IDictionary)responseObj["company"];
                    if (comp.Contains("name"))
                    {
                        companyName = comp["name"] as string;
                    }
                }

                // On failure the server's message takes priority over the generic text. Nothing is
                // saved or deleted, so any existing session file is left as it was.
                if (!success || !isActive)
                {
                    if (responseObj.ContainsKey("message") && responseObj["message"] is string)
                    {
                        errorMessage = (string)responseObj["message"];
                    }
                    else
                    {
                        errorMessage = "Invalid login credentials or inactive subscription.";
                    }
                    return false;
                }

                // LoginDate starts the fifteen-day window and LastOnlineCheck starts the 24-hour
                // gap between background checks.
                var licenseData = new LicenseData
                {
                    UserId = userId,
                    Email = email,
                    Token = token,
                    DeviceLoginId = deviceLoginId,
                    AccessType = accessType,
                    TrialExpires = trialExpires,
                    LoginDate = DateTime.UtcNow,
                    LastOnlineCheck = DateTime.UtcNow,
                    Company = companyName
                };

                SaveLicense(licenseData);
                return true;
            }
            catch (WebException webEx)
            {
                // Starts as the exception's own message and is replaced below by the server body
                // when one can be read.
                string finalErrString = webEx.Message;
                bool isWebException = false;

                // A response object means the server answered with an error status. Without one,
                // as with a refused connection or timeout, the generic connectivity text is shown
                // instead.
                if (webEx.Response != null)
                {
                    isWebException = true;
                    try
                    {
                        using (var stream = webEx.Response.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    string resText = reader.ReadToEnd();
                                    if (!string.IsNullOrEmpty(resText))
                                    {
                                        // If the body is not JSON, this catch leaves resText as
                                        // the raw body, and that body becomes the message.
                                        try
                                        {
                                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                                            var resObj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(resText);
                                            if (resObj != null)
                                            {
                                                string msg = null;
                                                if (resObj.ContainsKey("message") && resObj["message"] is string)
                                                {
                                                    msg = (string)resObj["message"];
                                                }

                                                string errCode = null;
                                                if (resObj.ContainsKey("error") && resObj["error"] is string)
                                                {
                                                    errCode = (string)resObj["error"];
                                                }
                                                else if (resObj.ContainsKey("code") && resObj["code"] is string)
                                                {
                                                    errCode = (string)resObj["code"];
                                                }
                                                else if (resObj.ContainsKey("error_code") && resObj["error_code"] is string)
                                                {
                                                    errCode = (string)resObj["error_code"];
                                                }

                                                // Example: error E1 with message Bad gives [E1] Bad.
                                                // If only one of them is present, that one is used
                                                // alone. If neither is present, the body's JSON text
                                                // is kept as it is.
                                                if (msg != null && errCode != null)
                                                {
                                                    resText = "[" + errCode + "] " + msg;
                                                }
                                                else if (msg != null)
                                                {
                                                    resText = msg;
                                                }
                                                else if (errCode != null)
                                                {
                                                    resText = errCode;
                                                }
                                            }
                                        }
                                        catch { }
                                        finalErrString = resText;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                if (isWebException)
                {
                    errorMessage = finalErrString;
                }
                else
                {
                    errorMessage = "Unable to connect to the server. Please check your internet connection and try again.";
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure, including a malformed success body, reports the exception
                // text.
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Static, so every LicensingService instance shares one retry timer. The lock keeps start
        /// and stop from different threads from creating or disposing it twice.
        /// </summary>
        private static readonly object _timerLock = new object();
        private static System.Timers.Timer _retryTimer;

        /// <summary>
        /// Creates a timer only if none exists, so repeated failures never stack timers. The
        /// interval is 30 * 60 * 1000 = 1,800,000 ms, which is thirty minutes. AutoReset repeats it
        /// until StopRetryTimer runs.
        /// </summary>
        private void StartRetryTimer()
        {
            lock (_timerLock)
            {
                if (_retryTimer == null)
                {
                    _retryTimer = new System.Timers.Timer(30 * 60 * 1000);
                    // Each tick queues a fresh verification. A failed check leaves LastOnlineCheck
                    // unchanged, so the 24-hour guard lets every tick try again.
                    _retryTimer.Elapsed += (s, e) =>
                    {
                        PerformBackgroundVerificationAsync();
                    };
                    _retryTimer.AutoReset = true;
                    _retryTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs after a successful check. It disposes the timer and clears the field, so a later
        /// failure can start a new timer.
        /// </summary>
        private void StopRetryTimer()
        {
            lock (_timerLock)
            {
                if (_retryTimer != null)
                {
                    _retryTimer.Stop();
                    _retryTimer.Dispose();
                    _retryTimer = null;
                }
            }
        }

        /// <summary>
        /// Returns immediately and runs the check on the thread pool, so a caller on the UI thread
        /// is not blocked by the network call.
        /// </summary>
        public void PerformBackgroundVerificationAsync()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                RunBackgroundVerification();
            });
        }

        /// <summary>
        /// Skips the check when there is no session, when the last check was under 24 hours ago, or
        /// when there is no token. It deletes the session and relaunches when the server rejects
        /// it, refreshes and saves on acceptance, and starts the retry timer on other network
        /// errors. Any other exception is swallowed.
        /// </summary>
        private void RunBackgroundVerification()
        {
            try
            {
                LicenseData data = LoadLicense();
                if (data == null) return;

                // Example: a last check 23.5 hours ago returns without contacting the server,
                // while 24 hours or more proceeds.
                if ((DateTime.UtcNow - data.LastOnlineCheck).TotalHours < 24.0) return;

                if (string.IsNullOrEmpty(data.Token)) return;

                string result = CallSilentVerifyApi(data.Token, data.DeviceLoginId);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var obj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(result);

                // Unlike Authenticate, both flags default to false here, so a reply without
                // explicit success and active booleans counts as a rejection.
                bool success = false;
                if (obj.ContainsKey("success") && obj["success"] is bool)
                {
                    success = (bool)obj["success"];
                }

                bool active = false;
                if (obj.ContainsKey("active") && obj["active"] is bool)
                {
                    active = (bool)obj["active"];
                }

                if (!success || !active)
                {
                    // The license is deleted before the prompt, so the relaunched process finds no
                    // session and asks for sign-in.
                    DeleteLicense();
                    // Invoke moves the work onto the UI thread, which MessageBox and Shutdown
                    // need. It blocks this worker until the delegate finishes.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Windows.MessageBox.Show("Your DoorCad session was logged out or expired. Please login again.",
                            "Session Expired", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                        // A new instance of the same executable starts before this one shuts down.
                        System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        System.Windows.Application.Current.Shutdown();
                    });
                }
                else
                {
                    // Only an accepted check moves LastOnlineCheck and restarts the 24-hour gap.
                    // LoginDate is left alone, so the fifteen-day limit is not extended.
                    // Subscription fields are refreshed when present, so a changed trial end
                    // reaches the next IsSessionValid.
                    data.LastOnlineCheck = DateTime.UtcNow;
                    if (obj.ContainsKey("subscription") && obj["subscription"] is System.Collections.IDictionary)
                    {
                        var sub = (System.Collections.IDictionary)obj["subscription"];
                        if (sub.Contains("access_type"))
                        {
                            data.AccessType = sub["access_type"] as string;
                        }
                        if (sub.Contains("trial_expires"))
                        {
                            data.TrialExpires = sub["trial_expires"] as string;
                        }
                    }
                    SaveLicense(data);
                    StopRetryTimer();
                }
            }
            catch (WebException webEx)
            {
                // Only 401, 403 and 404 count as a revoked session. Other status codes, and
                // failures with no response, fall through to the retry timer.
                if (webEx.Response is HttpWebResponse response)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized ||
                        response.StatusCode == HttpStatusCode.Forbidden ||
                        response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // This default text is replaced by the server's message when the body
                        // carries one. Any read or parse failure keeps the default.
                        string errMsg = "Your DoorCad session was logged out or expired. Please login again.";
                        try
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                if (stream != null)
                                {
                                    using (var reader = new StreamReader(stream))
                                    {
                                        string body = reader.ReadToEnd();
                                        if (!string.IsNullOrEmpty(body))
                                        {
                                            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                            var obj = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(body);
                                            if (obj != null && obj.ContainsKey("message") && obj["message"] is string)
                                            {
                                                errMsg = (string)obj["message"];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }

                        DeleteLicense();
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            System.Windows.MessageBox.Show(errMsg,
                                "Session Expired", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                            System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                            System.Windows.Application.Current.Shutdown();
                        });
                        // Returning here means no retry timer starts after a definite rejection.
                        return;
                    }
                }
                // Reached for other status codes and connection failures, and the session stays
                // valid locally.
                StartRetryTimer();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The silent check is an HTTP GET (DownloadString) to the verify URL, with the stored
        /// token as a Bearer header. A known device_login_id is URL-escaped and added as a query
        /// parameter.
        /// </summary>
        private string CallSilentVerifyApi(string token, string deviceLoginId)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                client.Encoding = System.Text.Encoding.UTF8;

                // ServicePointManager is process-wide, so this protocol setting applies to every
                // later request in the app, not only this client.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                string url = VerifyApiUrl;
                if (!string.IsNullOrEmpty(deviceLoginId))
                {
                    url += "?device_login_id=" + Uri.EscapeDataString(deviceLoginId);
                }
                string response = client.DownloadString(url);
                return response;
            }
        }

        /// <summary>
        /// The login request is a JSON POST of the user ID, email, machine name and hardware hash
        /// to the same URL that the GET and DELETE calls use. An error status throws WebException,
        /// which Authenticate turns into a message.
        /// </summary>
        private string CallVerifyApi(string userId, string email)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Encoding = Encoding.UTF8;

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var requestObj = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "user_id", userId },
                    { "email", email },
                    { "system_name", Environment.MachineName },
                    { "hardware_id", HardwareFingerprint.Generate() }
                };
                string requestBody = serializer.Serialize(requestObj);

                var response = client.UploadString(VerifyApiUrl, "POST", requestBody);
                return response;
            }
        }

        /// <summary>
        /// Writes plain, unencrypted JSON. It skips writing only when both values are null or
        /// empty, and trims whatever it keeps, turning null into an empty string. Write failures
        /// are swallowed.
        /// </summary>
        public void SaveLastCredentials(string userId, string email)
        {
            try
            {
                if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(email)) return;

                var creds = new LastCredentials
                {
                    UserId = userId?.Trim() ?? "",
                    Email = email?.Trim() ?? "",
                    SavedAt = DateTime.UtcNow
                };
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(creds);
                File.WriteAllText(_credentialsPath, json, Encoding.UTF8);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable. Unlike LoadLicense, it never
        /// deletes the file.
        /// </summary>
        public LastCredentials LoadLastCredentials()
        {
            try
            {
                if (File.Exists(_credentialsPath))
                {
                    string json = File.ReadAllText(_credentialsPath, Encoding.UTF8);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    return serializer.Deserialize<LastCredentials>(json);
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// The credentials are remembered first, so they persist even if encryption or the write
        /// fails. The session JSON is then encrypted with DPAPI in CurrentUser scope, so only the
        /// same Windows account can read it.
        /// </summary>
        private void SaveLicense(LicenseData data)
        {
            try
            {
                SaveLastCredentials(data.UserId, data.Email);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(data);
                byte[] rawBytes = Encoding.UTF8.GetBytes(json);
                byte[] protectedBytes = ProtectedData.Protect(rawBytes, null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(_filePath, protectedBytes);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when no file exists. Any decryption or parse failure, such as a file from
        /// another account or a damaged file, deletes the file so that later calls see no session.
        /// </summary>
        public LicenseData LoadLicense()
        {
            if (!File.Exists(_filePath)) return null;

            try
            {
                byte[] protectedBytes = File.ReadAllBytes(_filePath);
                byte[] rawBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                string json = Encoding.UTF8.GetString(rawBytes);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Deserialize<LicenseData>(json);
            }
            catch (Exception)
            {
                DeleteLicense();
                return null;
            }
        }

        /// <summary>
        /// Removes only license.dat and leaves the remembered credentials and the inventory in
        /// place. Errors are ignored, so the file can survive a failed delete.
        /// </summary>
        public void DeleteLicense()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Does nothing without a readable session. The local file is deleted before the server
        /// call, so sign-out holds even when offline. The result and errors of the DELETE request
        /// are ignored.
        /// </summary>
        public void Logout()
        {
            var data = LoadLicense();
            if (data == null) return;

            // Refreshes the remembered credentials from the session before the session is removed.
            SaveLastCredentials(data.UserId, data.Email);

            DeleteLicense();

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Encoding = Encoding.UTF8;

                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    System.Collections.Generic.Dictionary<string, string> requestObj;
                    // The server is told which login to end by device_login_id when it is known,
                    // and otherwise by email and user ID.
                    if (!string.IsNullOrEmpty(data.DeviceLoginId))
                    {
                        requestObj = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "device_login_id", data.DeviceLoginId }
                        };
                    }
                    else
                    {
                        requestObj = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "email", data.Email },
                            { "user_id", data.UserId }
                        };
                    }
                    string requestBody = serializer.Serialize(requestObj);

                    client.UploadString(VerifyApiUrl, "DELETE", requestBody);
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Builds a per-machine identifier that is sent with each login request.
    /// </summary>
    public static class HardwareFingerprint
    {
        /// <summary>
        /// Joins the CPU ID, baseboard serial, disk serial and primary MAC with | separators and
        /// returns their SHA-256 as 64 lowercase hex characters. An unreadable part becomes
        /// UNKNOWN, so the hash stays stable where that part is missing. Replacing a disk or
        /// network card changes the hash.
        /// </summary>
        public static string Generate()
        {
            string cpuId = GetWMI("Win32_Processor", "ProcessorId");
            string mbSerial = GetWMI("Win32_BaseBoard", "SerialNumber");
            string diskSerial = GetWMI("Win32_DiskDrive", "SerialNumber");
            string macAddress = GetPrimaryMac();

            string combined = cpuId + "|" + mbSerial + "|" + diskSerial + "|" + macAddress;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined));
                // BitConverter gives dash-separated uppercase pairs such as AB-CD, and removing
                // the dashes and lowering the case yields abcd.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returns the first non-blank value of the property across all instances, also skipping
        /// that exact literal text. Any WMI error, or no usable value, returns UNKNOWN.
        /// </summary>
        private static string GetWMI(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        object value = obj[property];
                        if (value != null)
                        {
                            string strValue = value.ToString().Trim();
                            if (!string.IsNullOrEmpty(strValue) && strValue != "To Be Filled By O.E.M.")
                            {
                                return strValue;
                            }
                        }
                    }
                }
            }
            catch { }
            return "UNKNOWN";
        }

        /// <summary>
        /// Picks the first interface that is up and not loopback, in the order the system lists
        /// them, so the chosen adapter can change as adapters go up or down.
        /// PhysicalAddress.ToString gives the hex digits with no separators.
        /// </summary>
        private static string GetPrimaryMac()
        {
            try
            {
                var nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                                n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
                return nic ?? "UNKNOWN";
            }
            catch { return "UNKNOWN"; }
        }
    }
}

/*
 * Runs the cutter window. At startup a worker thread reads a machine token from configuration and
 * asks the REST API for the machine's status. If that succeeds, it shows the machine name and
 * wires up login and job entry; otherwise it locks the window. After an operator logs in by PIN, a
 * batch, job or order id is cleaned and passed to a `JobLoader` to fetch a queue of gang sheets,
 * and each sheet is downloaded in turn into the printer hot folder. Job entry is disabled during a
 * batch load and re-enabled on completion, failure or when a configured timer elapses. UI work
 * from worker threads goes through `Dispatcher.Invoke`.
 */
using log4net;
using Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ConfigurationService = Services.ConfigurationService;


namespace Turbine_Cutter
{
    public partial class MainWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copied from configuration in `StartApp`; every API request sends it in the
        /// `Authorization` header as `Token token=&lt;value&gt;`.
        /// </summary>
        private string ApiKey { get; set; }

        private string MachineName { get; set; }

        private string OperatorName { get; set; }
        /// <summary>
        /// Set by a successful login, reset to 0 by logout, and passed to the logout URL and to
        /// every `JobLoader` call.
        /// </summary>
        private int OperatorId { get; set; }

        /// <summary>
        /// Holds the most recently fetched gang-sheet queue; each load replaces it, and the job and
        /// order loads first set it to null.
        /// </summary>
        private Queue<GangSheet> GangQueue { get; set; }

        private List<string> jobsScanned = new List<string>();

        /// <summary>
        /// False from `DisableJobEntry` until `EnableJobEntry`; while false, job and order loads
        /// skip fetching and end with the no-gangsheet message.
        /// </summary>
        private bool JobReady = true;
        /// <summary>
        /// Static, so it is shared by every window instance; it stays null until the first batch
        /// load with an id calls `SetTimer`.
        /// </summary>
        private static System.Timers.Timer jobTimer;

        public MainWindow()
        {
            InitializeComponent();
            Title = $"Turbine Cut - Wasatch v{getRunningVersion()}";
            // `StartApp` makes a blocking HTTP call, so it runs on a pool thread to keep the
            // window responsive; its UI updates are marshalled back through the Dispatcher.
            ThreadPool.QueueUserWorkItem(StartApp);
        }

        private Version getRunningVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer is created only by a batch load, so it may still be null when the window
            // closes.
            if (jobTimer != null) {
                jobTimer.Dispose();
            }
        }

        private void StartApp(Object state)
        {
            ApiKey = ConfigurationService.MachineToken;
            // A null token skips the network call entirely, so both a missing token and a non-200
            // status response lead to the locked-down branch.
            if (ApiKey != null && GetMachineStatus())
            {
                Dispatcher.Invoke(new Action(() => DisplayMachineName(MachineName)));
                LoadApp();
            }
            else {
                // `LockDownApp` calls `HideActionButtons`, which makes the login panel visible.
                // `HideAllButtons` must therefore run after it to hide that panel, along with the
                // machine display.
                Dispatcher.Invoke(new Action(() => LockDownApp("Error. Couldn't find the machine configuration settings to boot. Please speak to a supervisor.")));
                Dispatcher.Invoke(new Action(() => HideAllButtons()));
            }
        }

        private void LoadApp()
        {
            Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Please login with your employee access PIN to start loading jobs.")));
            // `AttachEvents` adds handlers without removing any, so it must run only once, or each
            // key press and click would trigger repeated logins or loads.
            Dispatcher.Invoke(new Action(() => AttachEvents()));
        }

        private void LoginEmployee()
        {
            Dispatcher.Invoke(new Action(() => DisplayOperatorName(OperatorName)));
            Dispatcher.Invoke(new Action(() => ShowActionButtons()));
            Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Successfully logged in. Please start scanning jobs to load the print queue.")));
            Dispatcher.Invoke(new Action(() => FocusJobIdField()));
        }

        private void LogoutEmployee()
        {
            // This runs on the UI thread from the logout button, so `HideActionButtons` and
            // `Focus` below are called directly, and the nested `Dispatcher.Invoke` calls run
            // synchronously.
            var client = new RestClient(ConfigurationService.ApiEndpoint);
            var request = GenerateApiRequest($"employees/{OperatorId}/logout", Method.POST);
            var response = client.Execute(request);
            // Only an exact 200 counts as success; any other code leaves the operator logged in
            // and shows the retry message.
            if (ReturnNumericStatusCode(response.StatusCode) == 200)
            {
                HideActionButtons();
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Operator has been logged out. Please login to start printing.")));
                OperatorId = 0;
                PinLoginField.Focus();
            }
            else
            {
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Could not logout the employee. Please try again or restart the application.")));
            }
        }

        // This method is used to activate the timer with the given interval already set in the configuration. Whenever
        // the timer hits the Interval it calls "ResetJob".
        private void SetTimer()
        {
            // Create a timer with the configured interval, in place of the previous one.
            jobTimer?.Dispose();
            // `System.Timers.Timer` takes milliseconds, so a configured value of "30000" gives a
            // 30-second window; `int.Parse` throws on a value that is not an integer.
            jobTimer = new System.Timers.Timer(int.Parse(ConfigurationService.JobTimeInterval));
            // Hook up the Elapsed event for the timer. 
            jobTimer.Elapsed += ResetJob;
            // `AutoReset` is left at its default of true, so `ResetJob` keeps firing every
            // interval until `EnableJobEntry` stops the timer.
            jobTimer.Enabled = true;
        }

        private void ResetJob(Object source, ElapsedEventArgs e)
        {
            log.Debug("Timer to reset elapsed.");
            // `Elapsed` is raised on a thread-pool thread, which is why the reset goes through
            // `CurrentJobFailed` and its `Dispatcher.Invoke`.
            CurrentJobFailed("Timer for job load failed and a new job can now be scanned.");
        }

        private void CurrentJobFailed(string error_message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                DisplayStatusMessage(error_message);
                EnableJobEntry();
            }));
        }

        private void EnableJobEntry()
        {
            // This touches UI controls, so callers on other threads must reach it through the
            // Dispatcher, as `CurrentJobFailed` and `CompleteJobLoad` do.
            JobReady = true;
            BatchIdField.IsEnabled = true;
            OrderIdField.IsEnabled = true;
            JobIdField.IsEnabled = true;
            JobLoadButton.IsEnabled = true;
            ClearField(BatchIdField);
            ClearField(OrderIdField);
            ClearAndFocusField(JobIdField);
            if (jobTimer != null)
            {
                jobTimer.Stop();
            }
        }

        private void DisableJobEntry()
        {
            JobReady = false;
            BatchIdField.IsEnabled = false;
            OrderIdField.IsEnabled = false;
            JobIdField.IsEnabled = false;
            JobLoadButton.IsEnabled = false;
            // `SetTimer` replaces any earlier timer and already enables the new one, so each
            // disable restarts the full interval from zero.
            SetTimer();
            jobTimer.Start();
        }

        private void CompleteJobLoad()
        {
            Dispatcher.Invoke(new Action(() => EnableJobEntry()));
            Dispatcher.Invoke(new Action(() => DisplayStatusMessage("All files loaded for this job. Ready for next job.")));
        }

        private bool GetMachineStatus()
        {
            var client = new RestClient(ConfigurationService.ApiEndpoint);
            var request = GenerateApiRequest("status/machine", Method.GET);
            var response = client.Execute<MachineStatus>(request);
            if (ReturnNumericStatusCode(response.StatusCode) == 200)
            {
                // `Execute<MachineStatus>` deserializes the body into `Data`; only the name is
                // kept, for display in the header.
                MachineName = response.Data.name;
                return true;
            }
            return false;
        }

        private void AttachEvents()
        {
            LoginDisplay.Visibility = System.Windows.Visibility.Visible;

            PinLoginField.KeyDown += new KeyEventHandler(OnLoginDownHandler);
            LoginButton.Click += new RoutedEventHandler(LoginButton_Click);
            LogoutButton.Click += new RoutedEventHandler(LogoutButton_Click);
            BatchIdField.KeyDown += new KeyEventHandler(OnJobEnterHandler);
            OrderIdField.KeyDown += new KeyEventHandler(OnJobEnterHandler);
            JobIdField.KeyDown += new KeyEventHandler(OnJobEnterHandler);
            JobLoadButton.Click += new RoutedEventHandler(JobLoadButton_Click);
            PinLoginField.Focus();
        }

        private void FocusJobIdField()
        {
            JobIdField.Focus();
        }

        private void LoadIdByFields()
        {
            // The fields are checked in a fixed priority of batch, then job, then order. With
            // batch "" and job "J1" filled, only the job is loaded; when all are blank, the batch
            // path looks up the operator's current batch.
            if (!string.IsNullOrWhiteSpace(BatchIdField.Text))
            {
                InitBatchDataRequest(BatchIdField.Text);
            }
            else if (!string.IsNullOrWhiteSpace(JobIdField.Text))
            {
                InitJobDataRequest(JobIdField.Text);
            }
            else if (!string.IsNullOrWhiteSpace(OrderIdField.Text))
            {
                InitOrderDataRequest(OrderIdField.Text);
            }
            else
            {
                InitBatchDataRequest("");
            }
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            AttemptLogin(PinLoginField.Text);
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            LogoutEmployee();
        }

        private void JobLoadButton_Click(object sender, RoutedEventArgs e)
        {
            LoadIdByFields();
        }

        private void OnLoginDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AttemptLogin(PinLoginField.Text);
            }
        }

        private void OnJobEnterHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoadIdByFields();
            }
        }

        private void HideActionButtons()
        {
            LoginDisplay.Visibility = System.Windows.Visibility.Visible;
            OperatorDisplay.Visibility = System.Windows.Visibility.Hidden;
            JobCountDisplay.Visibility = System.Windows.Visibility.Hidden;
            JobScanDisplay.Visibility = System.Windows.Visibility.Hidden;
            PrintLoadDisplay.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowActionButtons()
        {
            LoginDisplay.Visibility = System.Windows.Visibility.Hidden;
            OperatorDisplay.Visibility = System.Windows.Visibility.Visible;
            // In batch mode only the job-count panel appears. Otherwise the job-scan and
            // print-load panels appear, so the two layouts never show together.
            if (ConfigurationService.BatchMode)
            {
                JobCountDisplay.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                JobScanDisplay.Visibility = System.Windows.Visibility.Visible;
                PrintLoadDisplay.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void HideAllButtons()
        {
            LoginDisplay.Visibility = System.Windows.Visibility.Hidden;
            OperatorDisplay.Visibility = System.Windows.Visibility.Hidden;
            JobCountDisplay.Visibility = System.Windows.Visibility.Hidden;
            JobScanDisplay.Visibility = System.Windows.Visibility.Hidden;
            PrintLoadDisplay.Visibility = System.Windows.Visibility.Hidden;
            MachineDisplay.Visibility = System.Windows.Visibility.Hidden;
        }

        // these methods are responsible for logging in and returning if all is well and good
        private bool AttemptLogin(string access_pin)
        {
            if (!string.IsNullOrWhiteSpace(access_pin))
            {
                var client = new RestClient(ConfigurationService.ApiEndpoint);
                var request = new RestRequest("employees/login", Method.POST);
                // The header is built by hand here instead of through `GenerateApiRequest`, but in
                // the same format; the PIN is sent as a request parameter.
                request.AddHeader("Authorization", $"Token token={ApiKey}");
                request.AddParameter("access_pin", access_pin);
                var response = client.Execute<EmployeeLogin>(request);
                // Both a 200 status and a positive `employee_id` are required, so a 200 response
                // whose id is 0 is still treated as an invalid PIN.
                if (ReturnNumericStatusCode(response.StatusCode) == 200 && response.Data.employee_id > 0)
                {
                    OperatorName = response.Data.employee_name;
                    OperatorId = response.Data.employee_id;
                    // Clearing the PIN field means the next logout shows an empty login box.
                    PinLoginField.Text = "";
                    LoginEmployee();
                    return true;
                }
                else
                {
                    Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Employee pin number invalid. Please try again")));
                    return false;
                }
            }
            else
            {
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Employee pin number blank. Please try again")));
                return false;
            }
        }

        private void LockDownApp(string lock_reason)
        {
            DisplayOperatorName("Not Found");
            DisplayStatusMessage(lock_reason);
            HideActionButtons();
        }

        private string GetJobIdFromFilePath(string filePath)
        {
            // Strips the extension and then everything from the last underscore onward.
            // "C:\\x\\ABC_123_2.pdf" becomes "ABC_123_2" and then "ABC_123". A name starting with
            // "_" (index 0) or with no underscore is returned unchanged.
            var fileNameInPath = Path.GetFileNameWithoutExtension(filePath);
            if (fileNameInPath != null)
            {
                var idx = fileNameInPath.LastIndexOf("_");
                if (idx > 0)
                {
                    fileNameInPath = fileNameInPath.Substring(0, idx);
                }
            }

            return fileNameInPath;
        }

        private void SetFileToDelete(string file_path)
        {
            if (File.Exists(file_path))
            {
                File.Delete(file_path);
            }
            else
            {
                log.Debug($"File to delete no longer exists: {file_path}");
            }
        }

        private void ClearDirectory(string directory_path)
        {
            var directory = new DirectoryInfo(directory_path);
            // Only files directly in the folder are deleted, oldest creation time first;
            // subfolders are left alone, and a missing folder makes `GetFiles` throw.
            var files = directory.GetFiles()
                .OrderBy(p => p.CreationTime)
                .ToArray();

            foreach (var file in files)
            {
                SetFileToDelete(file.FullName);
            }
        }

        private void ClearField(TextBox textBox)
        {
            textBox.Text = "";
        }

        private void ClearAndFocusField(TextBox textBox)
        {
            ClearField(textBox);
            textBox.Focus();
        }

        private string CleanId(string id)
        {
            // Removes every character that is not an ASCII letter or digit, so "B-12 34" becomes
            // "B1234", and an id made only of punctuation becomes empty.
            return Regex.Replace(id, "[^a-zA-Z0-9]", "");
        }

        // these methods are to prepare a job, get gangsheet, and download start printing
        private async void InitBatchDataRequest(string id="")
        {
            var clean_id = CleanId(id);
            log.Debug("Starting batch request for id: " + clean_id);

            // The hot folder is emptied before every batch load, so it ends up holding only this
            // batch's sheets; the job and order loads do not clear it.
            ClearDirectory(ConfigurationService.PrinterHotFolderPath);
            Dispatcher.Invoke(new Action(() => DisplayStatusMessage($"Batch ID clean is {clean_id}.")));

            var loader = new JobLoader();
            if (!string.IsNullOrWhiteSpace(clean_id))
            {
                log.Debug("Batch id is not null and job ready.");
                // Only this branch locks job entry and starts the reset timer, so a stalled
                // download here is released by the timer's `ResetJob`.
                DisableJobEntry();
                loader.GetCurrentBatch(OperatorId, clean_id);
                GangQueue = loader.FetchGangChunk($"cut_batches/{clean_id}/layout", OperatorId);
                if (await ProcessGangQueue()) CompleteJobLoad();
            }
            else
            {
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Batch ID invalid or blank. Checking for batch.")));
                // With a null id, the loader is asked for the operator's current batch, and that
                // batch's id builds the layout path.
                var batch = loader.GetCurrentBatch(OperatorId, null);
                if (batch != null)
                {
                    Dispatcher.Invoke(new Action(() => DisplayStatusMessage("Batch found. Loading batch data.")));
                    GangQueue = loader.FetchGangChunk($"cut_batches/{batch.id}/layout", OperatorId);
                    if (await ProcessGangQueue()) CompleteJobLoad();
                }
                else
                {
                    CurrentJobFailed("No batch found to cut.");
                    Dispatcher.Invoke(new Action(() => DisplayStatusMessage("No batch found to cut.")));
                }
            }
        }

        private async void InitJobDataRequest(string id)
        {
            var clean_id = CleanId(id);
            log.Debug("Starting job request for id: " + clean_id);

            Dispatcher.Invoke(new Action(() => DisplayStatusMessage($"ID clean is {clean_id}.")));

            var loader = new JobLoader();
            GangQueue = null;
            // A blank id, or a load started while `JobReady` is false, leaves `GangQueue` null,
            // and `ProcessGangQueue` then reports that no gangsheet was found.
            if (!string.IsNullOrWhiteSpace(clean_id) && JobReady)
            {
                log.Debug("Job ID was not null, loading job data.");
                GangQueue = loader.FetchGangChunk($"cut_jobs/{clean_id}/layout", OperatorId);
            }
            if (await ProcessGangQueue()) CompleteJobLoad();
        }

        private async void InitOrderDataRequest(string id)
        {
            var clean_id = CleanId(id);
            log.Debug("Starting order request for id: " + clean_id);

            Dispatcher.Invoke(new Action(() => DisplayStatusMessage($"ID clean is {clean_id}.")));

            var loader = new JobLoader();
            GangQueue = null;
            if (!string.IsNullOrWhiteSpace(clean_id) && JobReady)
            {
                log.Debug("Order ID was not null, loading order data.");
                GangQueue = loader.FetchGangChunk($"cut_orders/{clean_id}/layout", OperatorId);
            }
            if (await ProcessGangQueue()) CompleteJobLoad();
        }

        // Returns whether every gang sheet of the queue was downloaded; a later load may replace GangQueue meanwhile.
        private async Task<bool> ProcessGangQueue()
        {
            // The queue is copied to a local first, so a load that replaces `GangQueue` during an
            // await does not change which sheets this loop downloads.
            var queue = GangQueue;
            if (queue != null)
            {
                // Iterating a `Queue` does not dequeue, so the fetched queue keeps all its sheets.
                // Downloads run one after another, and the first failure stops the rest. An empty
                // queue returns true and counts as a completed load.
                foreach (var gang in queue)
                {
                    // The file name from the server is joined to the hot-folder path with a
                    // backslash, with no other processing.
                    var fullHotFolderPath = $"{ConfigurationService.PrinterHotFolderPath}\\{gang.filename}";
                    log.Debug("Download Path: " + fullHotFolderPath + ", URL: " + gang.url);
                    if (await DownloadFileToHotFolder(fullHotFolderPath, gang.url, queue.Count) == null)
                    {
                        CurrentJobFailed($"Could not download {gang.filename}. Please load the job again.");
                        return false;
                    }
                }
                return true;
            }
            else
            {
                CurrentJobFailed("No gangsheet found to cut.");
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage("No gangsheet found to cut.")));
                return false;
            }
        }

        private Task<string> DownloadFileToHotFolder(string LocalDestination, string FileUrl, int FileCount)
        {
            // `WebClient.DownloadFile` blocks, so it runs on a pool thread, and status updates are
            // marshalled back to the UI.
            return Task.Run(() => {
                Dispatcher.Invoke(new Action(() => DisplayStatusMessage($"Downloading {FileCount} file(s): {FileUrl}")));

                // The decoded name is only logged; the file is saved under `LocalDestination`.
                string fileNameWithoutExt = HttpUtility.UrlDecode(Path.GetFileNameWithoutExtension(FileUrl));
                log.DebugFormat("File without extension from url is: {0}", fileNameWithoutExt);

                using (WebClient wc = new WebClient())
                {
                    try
                    {
                        wc.DownloadFile(FileUrl, LocalDestination);
                        return LocalDestination;
                    }
                    catch (WebException webEx)
                    {
                        // Only a `WebException` becomes a null result; any other exception faults
                        // the task and is rethrown at the caller's await.
                        log.ErrorFormat("Could not download file: {0}", webEx);
                        return null;
                    }
                    finally
                    {
                        // The `finally` block shows this message after both success and failure,
                        // before the caller shows its own result message.
                        Dispatcher.Invoke(new Action(() => DisplayStatusMessage($"Download finished for {FileCount} file(s)")));
                    }
                }
            });
        }

        private void DisplayStatusMessage(string status_message)
        {
            // Every message is logged, but a blank one leaves the previous on-screen text in
            // place.
            log.Debug(status_message);
            if (!string.IsNullOrWhiteSpace(status_message)) { StatusMessageText.Text = status_message; }
        }

        private void DisplayOperatorName(string operator_name)
        {
            if (!string.IsNullOrWhiteSpace(operator_name)) { OperatorNameTextBlock.Text = operator_name; }
        }

        private void DisplayMachineName(string machine_name)
        {
            if (!string.IsNullOrWhiteSpace(machine_name)) { MachineNameTextBlock.Text = machine_name; }
        }

        private int ReturnNumericStatusCode(HttpStatusCode status_code)
        {
            // Casting the enum gives its numeric HTTP code, such as `OK` to 200, which the callers
            // compare against 200.
            return (int)status_code;
        }

        private RestRequest GenerateApiRequest(string api_name, Method api_method)
        {
            var request = new RestRequest(api_name, api_method);
            request.AddHeader("Authorization", $"Token token={ApiKey}");
            return request;
        }
    }
}

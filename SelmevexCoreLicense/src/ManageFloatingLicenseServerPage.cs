/*
 * Lets the user set up, restart and browse a floating licence server that runs as a Windows
 * service and is driven through an external executable. On load, the page reads the server's log
 * for the web port and, unless the licence file already supplied it, the Selmevex port, then
 * refreshes every binding. Installing checks the ports for clashes, stops and deletes any existing
 * service, writes the chosen ports through the product factory, runs the executable with install
 * arguments, starts the service and waits for it to run, and finally stores the ports on the
 * shared machine licence info. The caption and view state query the service afresh on each read.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for ManageFloatingLicenseServerPage.xaml
    /// </summary>
    public partial class ManageFloatingLicenseServerPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the ManageFloatingLicenseServerPage class.
        /// </summary>
        public ManageFloatingLicenseServerPage()
        {
            // These are set before InitializeComponent so the bindings first see them; the web
            // port starts at 5054 and may later be replaced by a value parsed from the log on
            // load.
            WebSitePortNumber = 5054;
            FlsRLMPortNumber = MachineLicenseInfo.Instance.FloatingLicensePort;
            FlsSelmevexPortNumber = MachineLicenseInfo.Instance.FloatingLicenseSelmevexPort;

            InitializeComponent();
        }

        public int WebSitePortNumber
        {
            get;
            set;
        }

        public int FlsRLMPortNumber
        {
            get;
            set;
        }

        public int FlsSelmevexPortNumber
        {
            get;
            set;
        }

        void GoToChangeLicenseSettings(object sender, RoutedEventArgs e)
        {
            MainFrame.GoToPage(new Uri("/ChangeLicensePage.xaml", UriKind.Relative));
        }

        void CheckPortNumbersForConflict()
        {
            UpdateErrorMessage(null);
                
            // Three pairwise comparisons cover every pair of ports; for example, web 5054 and RLM
            // 5054 throws even when the Selmevex port differs.
            if (WebSitePortNumber == FlsRLMPortNumber ||
                FlsRLMPortNumber == FlsSelmevexPortNumber ||
                WebSitePortNumber == FlsSelmevexPortNumber)
            {
                throw new Exception(LicenseMsg.PortNumbersConflict);
            }
        }

        void InstallFloatingLicenseService(object sender, RoutedEventArgs e)
        {
            // The check runs before any background work, so a clash throws before the existing
            // service is stopped or deleted.
            CheckPortNumbersForConflict();
           
            BackgroundTaskData backgroundTaskData = new BackgroundTaskData()
            {
                BackgroundTask = () =>
                {
                    // Stop the service if it is already running.  
                    UninstallFloatingLicenseService();
                     
                    ProductFactory productFactory = MachineLicenseInfo.Instance.ProductFactory;

                    // Lauch a process to install the service (pointing at the license folder). 
                    string args = string.Format(@"-install_service -c ""{0}"" -dlog ""{1}""  -service_name {2} -ws {3}",
                        productFactory.LicenseFolderPath, RLMHelper.LogPath, RLMHelper.ServiceName, WebSitePortNumber);

                    // Update the FLS ports before the service launches. 
                    productFactory.UpdateFloatingLicenseServicePortNumbers(FlsRLMPortNumber, FlsSelmevexPortNumber);

                    LaunchHiddenExe(RLMHelper.MainExePath, args);

                    // Start the Service. 
                    ServiceController serviceController = new ServiceController(RLMHelper.ServiceName);
                    serviceController.Start();
                    // With no timeout given, the background task blocks here until the service
                    // reports Running.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running);

                    // These are written only after the service is running; if an earlier step
                    // throws, the shared instance keeps its old ports. Setting the found flag
                    // makes later log parsing leave the Selmevex port alone.
                    MachineLicenseInfo.Instance.FloatingLicenseSelmevexPort = FlsSelmevexPortNumber;
                    MachineLicenseInfo.Instance.FloatingLicensePort = FlsRLMPortNumber;
                    MachineLicenseInfo.Instance.FoundLicenseSelmevexPortInLicenseFile = true;
                },
                UiSuccessTask = () =>
                {
                    // Notifies only this property, whose getter queries the service again.
                    FirePropertyChanged("IsServiceAlreadyRunning");
                }
            };

            ExecuteInBackGround(backgroundTaskData);
        }
        
        /// <summary>
        /// Blocks until the process exits, so the caller moves on only after the install or delete
        /// command has finished.
        /// </summary>
        static void LaunchHiddenExe(string exePath, string exeArgs)
        {
            // Create the ProcessInfo object
            Process p = new Process()
            {
                StartInfo =
                {
                    CreateNoWindow = true,
 
                    FileName = exePath,
                    Arguments = exeArgs,
                    
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };

            p.Start();

            p.WaitForExit();
        }

        static void StopRLMService()
        {
            // Exceptions are swallowed so that uninstalling still continues when the service does
            // not exist or is not running.
            try
            {
                ServiceController serviceController = new ServiceController(RLMHelper.ServiceName);
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception)
            {
            }
        }

        static void DeleteRLMService()
        {
            try
            {
                // Any failure to launch the delete command is swallowed, which lets a first
                // install proceed when there is nothing to delete.
                string args = string.Format(@"-delete_service -service_name {0}", RLMHelper.ServiceName);
                LaunchHiddenExe(RLMHelper.MainExePath, args);
            }
            catch (Exception)
            {
            }
        }

        public static void UninstallFloatingLicenseService()
        {
            // The service is stopped and has reached Stopped before the delete command runs.
            StopRLMService(); // first stop the service. 
            DeleteRLMService();
        }

        void ViewFloatingLicenseService(object sender, RoutedEventArgs e)
        {
            // Hands the localhost URL to the shell, which opens it with the default handler for
            // web addresses.
            Process.Start(string.Format(@"http://localhost:{0}/", WebSitePortNumber));
        }

        public bool IsServiceAlreadyRunning
        {
            get
            {
                // Any failure while querying, such as a missing service, counts as not running.
                try
                {
                    var controller = new ServiceController(RLMHelper.ServiceName);

                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        public bool CanViewLicenseStatus
        {
            get
            {
                return IsServiceAlreadyRunning;
            }
        }

        public string StartServiceCaption
        {
            get
            {
                // Depends on a live service query, so the caption can change between reads.
                if (IsServiceAlreadyRunning)
                {
                    return "Restart service using modified settings";
                }

                return "Start floating license service";
            }
        }

        private void NManageFloatingLicenseServerPage_Loaded(object sender, RoutedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();

            ParseInformationFromFlsLogFile();
        }

        void ParseInformationFromFlsLogFile()
        {
            string logFile = RLMHelper.LogPath;
            if (File.Exists(logFile))
            {
                // Matches a line such as "Selmevex on port 5053", capturing 5053; the web server
                // pattern skips non-digits after "Web server" and needs the number at the end of
                // the line, so "Web server started on port 5054" yields 5054.
                Regex selmevexPortRegExp = new Regex(@"selmevex\s+on\s+port\s+(\d+)", RegexOptions.IgnoreCase);
                Regex webServerPortRegExp = new Regex(@"Web\s+server[^\d]+(\d+)$", RegexOptions.IgnoreCase);

                // Parse the selmevex port only if the port number is not already in the license file. 
                bool parseSelmevexPort = !MachineLicenseInfo.FoundLicenseSelmevexPortInLicenseFile;
                
                // Open the FLS log file for read purposes in read/write share mode. 
                // Note: There is often another program (the FLS service) accessing the same log file, with FileShare.Read shared access.
                // So we want to open the log file in FileAccess.Read, FileShare.ReadWrite mode. 
                using (var file = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(file))
                {
                    string line;
                    // Every matching line overwrites the earlier value, so the last match in the
                    // log wins.
                    while ((line = reader.ReadLine()) != null)
                    {
                        Match match = webServerPortRegExp.Match(line);
                        if (match.Success)
                        {
                            WebSitePortNumber = int.Parse(match.Groups[1].Value);
                        }

                        if (parseSelmevexPort)
                        {
                            Match matchSelmevexPort = selmevexPortRegExp.Match(line);
                            if (matchSelmevexPort.Success)
                            {
                                FlsSelmevexPortNumber = int.Parse(matchSelmevexPort.Groups[1].Value);
                            }
                        }
                    }
                }
            }

            // Passing null asks the bindings to refresh all properties, and this runs even when no
            // log file exists, so the values set in the constructor still appear.
            FirePropertyChanged(null);
        }
    }
}

/*
 * Keeps app-wide options in static fields and restores them from one-line text files in isolated
 * storage when the app launches, or when it is activated after its process was discarded. The
 * background-task flag is then matched to whether the scheduled action "NetworkDashboardScheduled"
 * exists, and the file is rewritten to agree. For trial licenses the tile-type and reminder
 * settings are not loaded and keep their defaults. The static reminder methods read these options
 * to schedule or clear one-shot reminders that open MainPage when Wi-Fi or cellular data is off.
 * The frame setup defers showing the root frame until the first navigation completes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace NetworkDashboard
{
    /// <summary>
    /// Marker exception: Application_UnhandledException returns at once for it and does not break
    /// into the debugger.
    /// </summary>
    public class ApplicationNeedsToExit : Exception
    {
    }

    public partial class App : Application
    {
        /// <summary>
        /// Queried by CheckLicense to refresh _isTrial.
        /// </summary>
        private static LicenseInformation _licenseInfo = new LicenseInformation();
        /// <summary>
        /// Starts true, so the app behaves as a trial until CheckLicense has run.
        /// </summary>
        private static bool _isTrial = true;
        /// <summary>
        /// Defaults below hold until the loaders run; trial users keep the tile-type and reminder
        /// defaults for the whole session.
        /// </summary>
        private static bool _optBackgroundTask = true;
        private static bool _optLiveTiles = false;
        private static string _optOtherTileType = "STANDARD";
        private static bool _optReminder = false;
        /// <summary>
        /// Only Hour and Minute of the reminder times are used when a reminder is scheduled; the
        /// date part is ignored.
        /// </summary>
        private static DateTime _optReminderTime = DateTime.Now.AddDays(1);
        private static bool _optDataReminder = false;
        private static DateTime _optDataReminderTime = DateTime.Now.AddDays(1);
        private static string _optLiveTileType = "STANDARD";

        /// <summary>
        /// Does nothing unless optReminder is set. It first removes any existing "WiFiReminder",
        /// because ScheduledActionService.Add fails for a name already in use. A new reminder is
        /// created only while Wi-Fi is off, so calling this with Wi-Fi on leaves no reminder at
        /// all.
        /// </summary>
        public static void SetWifiAlarm()
        {
            if (NetworkDashboard.App.optReminder)
            {
                ScheduledAction reminder = ScheduledActionService.Find("WiFiReminder");
                if (reminder != null)
                {
                    ScheduledActionService.Remove("WiFiReminder");
                }
                if (!DeviceNetworkInformation.IsWiFiEnabled)
                {
                    // Create a reminder
                    Reminder wiFiReminder = new Reminder("WiFiReminder");

                    // Set the properties of the reminder
                    wiFiReminder.Title = AppResources.EnableWiFi;
                    wiFiReminder.Content = AppResources.WiFiReminder;
                    // Builds today's date at the stored hour and minute. Example: stored 07:30,
                    // now 09:00 gives today 07:30, which is not after now, so the next step moves
                    // it to tomorrow 07:30.
                    DateTime time = DateTime.Today.AddHours(NetworkDashboard.App.optReminderTime.Hour).AddMinutes(NetworkDashboard.App.optReminderTime.Minute);
                    if (time <= DateTime.Now)
                    {
                        time = time.AddDays(1);
                    }
                    wiFiReminder.BeginTime = time;
                    // Begin and expiration are the same moment, so the reminder covers a single
                    // firing.
                    wiFiReminder.ExpirationTime = time;
                    // Tapping the reminder opens MainPage with an Action query value naming the
                    // setting to show.
                    wiFiReminder.NavigationUri = new Uri("/MainPage.xaml?Action=Wi-Fi", UriKind.Relative);

                    // Add the reminder to the ScheduledActionService
                    ScheduledActionService.Add(wiFiReminder);
                }
            }
        }

        /// <summary>
        /// Find is checked first so Remove is only called for a name that is registered; safe to
        /// call whether or not a reminder exists.
        /// </summary>
        public static void DeleteWifiAlarm()
        {
            ScheduledAction reminder = ScheduledActionService.Find("WiFiReminder");
            if (reminder != null)
            {
                ScheduledActionService.Remove("WiFiReminder");
            }
        }

        /// <summary>
        /// Same steps as SetWifiAlarm but for the "DataReminder", gated on optDataReminder and
        /// shown only while cellular data is off.
        /// </summary>
        public static void SetDataAlarm()
        {
            if (NetworkDashboard.App.optDataReminder)
            {
                ScheduledAction reminder = ScheduledActionService.Find("DataReminder");
                if (reminder != null)
                {
                    ScheduledActionService.Remove("DataReminder");
                }
                if (!DeviceNetworkInformation.IsCellularDataEnabled)
                {
                    // Create a reminder
                    Reminder dataReminder = new Reminder("DataReminder");

                    // Set the properties of the reminder
                    dataReminder.Title = AppResources.EnableData;
                    dataReminder.Content = AppResources.DataReminder;
                    // Same rule as for Wi-Fi: a time at or before now is pushed one day ahead.
                    DateTime time = DateTime.Today.AddHours(NetworkDashboard.App.optDataReminderTime.Hour).AddMinutes(NetworkDashboard.App.optDataReminderTime.Minute);
                    if (time <= DateTime.Now)
                    {
                        time = time.AddDays(1);
                    }
                    dataReminder.BeginTime = time;
                    dataReminder.ExpirationTime = time;
                    // The query value contains a space, and MainPage receives it as given here.
                    dataReminder.NavigationUri = new Uri("/MainPage.xaml?Action=Mobile Data", UriKind.Relative);

                    // Add the reminder to the ScheduledActionService
                    ScheduledActionService.Add(dataReminder);
                }
            }
        }

        /// <summary>
        /// Clears the data reminder if it exists; no effect otherwise.
        /// </summary>
        public static void DeleteDataAlarm()
        {
            ScheduledAction reminder = ScheduledActionService.Find("DataReminder");
            if (reminder != null)
            {
                ScheduledActionService.Remove("DataReminder");
            }
        }

        /// <summary>
        /// Resets the type to "STANDARD", then takes the first line of livetiletype.txt if that
        /// line is non-empty. If the file is missing it is created holding "STANDARD", so later
        /// reads find a value. The reset matters on reactivation, where a stale value would
        /// otherwise survive.
        /// </summary>
        private void GetCurrentLiveTileTypeSetting()
        {
            NetworkDashboard.App.optLiveTileType = "STANDARD";

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("livetiletype.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiletype.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (!String.IsNullOrEmpty(state))
                            {
                                NetworkDashboard.App.optLiveTileType = state;
                            }
                        }
                    }
                }
                else
                {
                    // Create a new file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiletype.txt", FileMode.Create, FileAccess.Write, isf))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            writer.WriteLine(NetworkDashboard.App.optLiveTileType);
                            writer.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the live tile type, using othertiletype.txt and optOtherTileType.
        /// </summary>
        private void GetCurrentOtherTileTypeSetting()
        {
            NetworkDashboard.App.optOtherTileType = "STANDARD";

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("othertiletype.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("othertiletype.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (!String.IsNullOrEmpty(state))
                            {
                                NetworkDashboard.App.optOtherTileType = state;
                            }
                        }
                    }
                }
                else
                {
                    // Create a new file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("othertiletype.txt", FileMode.Create, FileAccess.Write, isf))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            writer.WriteLine(NetworkDashboard.App.optOtherTileType);
                            writer.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads wifireminder.txt: "OFF" disables the reminder, and any other line is parsed as a
        /// date-time in the invariant culture and enables it with that time. If parsing throws, the
        /// reminder is disabled. A missing file leaves the reminder off and no file is created.
        /// </summary>
        private void GetCurrentWiFiReminderSetting()
        {
            NetworkDashboard.App.optReminder = false;
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("wifireminder.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("wifireminder.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (state == "OFF")
                            {
                                NetworkDashboard.App.optReminder = false;
                            }
                            else
                            {
                                try
                                {
                                    NetworkDashboard.App.optReminder = true;
                                    NetworkDashboard.App.optReminderTime = Convert.ToDateTime(state, CultureInfo.InvariantCulture);
                                    // Adds exactly one day, so a stored date several days old
                                    // still lies in the past; SetWifiAlarm only reads Hour and
                                    // Minute anyway.
                                    if (NetworkDashboard.App.optReminderTime < DateTime.Now)
                                    {
                                        NetworkDashboard.App.optReminderTime = NetworkDashboard.App.optReminderTime.AddDays(1);
                                    }
                                }
                                catch (Exception)
                                {
                                    NetworkDashboard.App.optReminder = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same parsing rules as the Wi-Fi reminder, applied to datareminder.txt and the data
        /// reminder options.
        /// </summary>
        private void GetCurrentDataReminderSetting()
        {
            NetworkDashboard.App.optDataReminder = false;
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("datareminder.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("datareminder.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (state == "OFF")
                            {
                                NetworkDashboard.App.optDataReminder = false;
                            }
                            else
                            {
                                try
                                {
                                    NetworkDashboard.App.optDataReminder = true;
                                    NetworkDashboard.App.optDataReminderTime = Convert.ToDateTime(state, CultureInfo.InvariantCulture);
                                    if (NetworkDashboard.App.optDataReminderTime < DateTime.Now)
                                    {
                                        NetworkDashboard.App.optDataReminderTime = NetworkDashboard.App.optDataReminderTime.AddDays(1);
                                    }
                                }
                                catch (Exception)
                                {
                                    NetworkDashboard.App.optDataReminder = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Live tiles are on only when livetiles.txt holds exactly "ON"; a missing file, "OFF" or
        /// any other text leaves them off.
        /// </summary>
        private void GetCurrentLiveTilesSetting()
        {
            NetworkDashboard.App.optLiveTiles = false;
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("livetiles.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiles.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (state == "OFF")
                            {
                                NetworkDashboard.App.optLiveTiles = false;
                            }
                            if (state == "ON")
                            {
                                NetworkDashboard.App.optLiveTiles = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites background.txt with the given text and sets optBackgroundTask true only for
        /// "ON"; any other text is stored as given and reads as off.
        /// </summary>
        private void UpdateBackgroundTaskSetting(string state)
        {
            //create or update background task setting
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Create or overwrite existing file
                using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("background.txt", FileMode.Create, FileAccess.Write, isf))
                {
                    using (StreamWriter writer = new StreamWriter(rawStream))
                    {
                        NetworkDashboard.App.optBackgroundTask = (state == "ON");
                        writer.WriteLine(state);
                        writer.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the flag from background.txt (default on; only "ON" or "OFF" change it), then lets
        /// the scheduler decide. If the periodic task exists the flag and file become "ON"; if it
        /// does not, they become "OFF".
        /// </summary>
        private void GetCurrentBackgroundTaskSetting()
        {
            NetworkDashboard.App.optBackgroundTask = true;

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("background.txt"))
                {
                    // Open existing file
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("background.txt", FileMode.Open, FileAccess.Read, isf))
                    {
                        using (StreamReader reader = new StreamReader(rawStream))
                        {
                            string state = reader.ReadLine();
                            reader.Close();
                            if (state == "OFF")
                            {
                                NetworkDashboard.App.optBackgroundTask = false;
                            }
                            if (state == "ON")
                            {
                                NetworkDashboard.App.optBackgroundTask = true;
                            }
                        }
                    }
                }
            }

            //check background task and set correct state
            ScheduledAction periodic = ScheduledActionService.Find("NetworkDashboardScheduled");
            // Example: the file says "OFF" but the scheduled action is registered, so the file is
            // rewritten to "ON" and the flag is set true.
            if (periodic != null)
            {
                if (NetworkDashboard.App.optBackgroundTask == false)
                {
                    UpdateBackgroundTaskSetting("ON");
                    NetworkDashboard.App.optBackgroundTask = true;
                }
            }
            else
            {
                if (NetworkDashboard.App.optBackgroundTask == true)
                {
                    UpdateBackgroundTaskSetting("OFF");
                    NetworkDashboard.App.optBackgroundTask = false;
                }
            }
        }

        /// <summary>
        /// Refreshed by CheckLicense on launch and on every activation.
        /// </summary>
        public static bool IsTrial
        {
            get { return _isTrial; }
        }

        /// <summary>
        /// Takes the text between the first "=" and the next ",". For a full name of the form
        /// "Name, Version=X, Culture=neutral, ..." element 1 is "X, Culture" and the second split
        /// leaves "X". This relies on the assembly name itself containing no "=".
        /// </summary>
        public static string Version
        {
            get
            {
                //get the version number out of the full name string
                string fullname = Assembly.GetExecutingAssembly().FullName;
                //split by = to give element[1] which is the Versionnumber,
                //and split further by , to take off after Version number is finished
                return fullname.Split('=')[1].Split(',')[0];
            }
        }

        /// <summary>
        /// These static properties wrap the fields above, so the pages, the loaders and the
        /// reminder methods all share one value per process.
        /// </summary>
        public static bool optBackgroundTask
        {
            get { return _optBackgroundTask; }
            set { _optBackgroundTask = value; }
        }

        public static bool optLiveTiles
        {
            get { return _optLiveTiles; }
            set { _optLiveTiles = value; }
        }

        public static string optOtherTileType
        {
            get { return _optOtherTileType; }
            set { _optOtherTileType = value; }
        }

        public static bool optReminder
        {
            get { return _optReminder; }
            set { _optReminder = value; }
        }

        public static DateTime optReminderTime
        {
            get { return _optReminderTime; }
            set { _optReminderTime = value; }
        }

        public static bool optDataReminder
        {
            get { return _optDataReminder; }
            set { _optDataReminder = value; }
        }

        public static DateTime optDataReminderTime
        {
            get { return _optDataReminderTime; }
            set { _optDataReminderTime = value; }
        }

        public static string optLiveTileType
        {
            get { return _optLiveTileType; }
            set { _optLiveTileType = value; }
        }

        /// <summary>
        /// Called before any setting is loaded, because IsTrial decides which settings are read.
        /// </summary>
        private void CheckLicense()
        {
            _isTrial = _licenseInfo.IsTrial();
        }

        /// <summary>
        /// Created in InitializePhoneApplication and only made the RootVisual after its first
        /// navigation.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        // Constructor
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // The license is checked first so that IsTrial is current before it gates the premium
            // settings below.
            CheckLicense();
            GetCurrentLiveTilesSetting();
            // Also reconciles the flag with the scheduler, so it may rewrite background.txt.
            GetCurrentBackgroundTaskSetting();
            // Trial users keep the default tile types and have both reminders off.
            if (!IsTrial)
            {
                GetCurrentLiveTileTypeSetting();
                GetCurrentOtherTileTypeSetting();
                GetCurrentWiFiReminderSetting();
                GetCurrentDataReminderSetting();
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The license is rechecked on every activation, even when the instance was kept in
            // memory.
            CheckLicense();
            // A preserved instance still holds its static fields, so the files are reloaded only
            // when the process was discarded and restarted.
            if (!e.IsApplicationInstancePreserved)
            {
                GetCurrentLiveTilesSetting();
                GetCurrentBackgroundTaskSetting();
                if (!IsTrial)
                {
                    GetCurrentLiveTileTypeSetting();
                    GetCurrentOtherTileTypeSetting();
                    GetCurrentWiFiReminderSetting();
                    GetCurrentDataReminderSetting();
                }
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so this exception still ends the application; the check only
            // skips the debugger break.
            if ( e.ExceptionObject is ApplicationNeedsToExit ) return ;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against building a second frame and attaching its handlers twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The first Navigated event sets RootVisual, so the splash screen stays up until the
            // first page has loaded.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Set after the handlers are attached, so a repeat call returns before doing anything.
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}

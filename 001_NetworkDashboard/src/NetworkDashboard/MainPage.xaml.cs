/*
 * Shows the device's connectivity as a list of four items (Wi-Fi, mobile data, Bluetooth and
 * airplane mode), keeps Start screen tiles that launch each connection settings page up to date,
 * and registers a periodic background task. The Loaded handler builds the list, the app bar and
 * the network-change subscription once, and OnNavigatedTo refreshes tiles and list items on every
 * arrival. Secondary tiles are found by the "Action=..." text in their navigation URI, and the
 * same query value, when the page is opened with it, sends the user straight to the matching
 * settings page. The mobile-data item is matched through CarrierTile, so that field must track the
 * item's current title.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;

namespace NetworkDashboard
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Backing collection for the tilelist control, filled once in the Loaded handler; the
        /// other handlers find items in it by comparing Title text.
        /// </summary>
        public ObservableCollection<TileItem> tileItems = new ObservableCollection<TileItem>();

        /// <summary>
        /// Title currently carried by the mobile-data list item: the operator name, or
        /// AppResources.MobileData when the operator name is null or empty. Lookups for that item
        /// compare against this value, so it is updated in the same step as the item's Title.
        /// </summary>
        public string CarrierTile = string.Empty;
        /// <summary>
        /// Cached first line of version.txt, read lazily by IsNewUpgrade so isolated storage is
        /// read at most once while the cache is non-empty.
        /// </summary>
        public string StoredVersion = string.Empty;

        // Constructor
        public MainPage()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Runs on every navigation to the page, including returns from Settings, About and a
        /// system settings page. IsLoaded is set only by the Loaded handler, so until that handler
        /// has run the list refresh below is skipped and only tiles, alarms and the background task
        /// are updated.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            UpdateStartScreenLiveTiles();
            
            UpdateStartScreenOtherTiles();

            App.SetWifiAlarm();

            App.SetDataAlarm();

            // The periodic task is re-registered on each navigation, which also pushes its
            // expiration forward.
            StartBackgroundTask();

            // On returns after the first load the existing list items are patched in place rather
            // than re-added, so the list never gains duplicate entries.
            if (IsLoaded)
            {
                // NETWORK INTERFACE 
                string intWiFiStatus = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/wifi.png" : "/Images/wifi-off.png");

                // NETWORK STATUS
                string intMobileDataStatus = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/mobile.png" : "/Images/mobile-off.png");
                string MobileName = DeviceNetworkInformation.CellularMobileOperator;

                // SET WiFi Status
                TileItem WiFiTileItem = tileItems.Where(t => t.Title == AppResources.WiFi).FirstOrDefault();
                // The Wi-Fi item is found by its resource title, which never changes, so this
                // lookup is stable across refreshes.
                if (WiFiTileItem != null)
                {
                    WiFiTileItem.ImageUri = intWiFIImage;
                    WiFiTileItem.Notification = intWiFiStatus;
                    WiFiTileItem.Message = AppResources.IntWiFiMessage + " " + intWiFiStatus;
                }

                // SET MobileData Status
                TileItem MobileDataTileItem = tileItems.Where(t => t.Title == CarrierTile).FirstOrDefault();
                // The lookup uses the old CarrierTile value before it is reassigned; reassigning
                // first would miss the item whenever the operator name has changed since the last
                // refresh.
                if (MobileDataTileItem != null)
                {
                    // CarrierTile and the item's Title receive the same expression so later
                    // lookups in PinToStart, UnpinFromStart and the selection handler still find
                    // this item.
                    CarrierTile = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData);
                    MobileDataTileItem.Title = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData);
                    MobileDataTileItem.ImageUri = intMobileDataImage;
                    MobileDataTileItem.Notification = intMobileDataStatus;
                    MobileDataTileItem.Message = (!String.IsNullOrEmpty(MobileName) ? MobileName + " " + AppResources.Is + " " + intMobileDataStatus : intMobileDataStatus);
                }
                // SET MainTile        
                txtNetworkStatus.Text = DeviceNetworkInformation.IsNetworkAvailable ? AppResources.Available : AppResources.NotAvailable;
            }
          
            // ExitOnReturn is set only when the page was opened with an Action query from a pinned
            // tile, so coming back from that settings page throws ApplicationNeedsToExit after
            // tiles and alarms have already been refreshed.
            if (this.ExitOnReturn)
            {
                throw new ApplicationNeedsToExit();
            }
        }

        private void StartBackgroundTask() {
            // Any exception raised while scheduling is caught and discarded, so a scheduling
            // failure does not stop OnNavigatedTo from finishing.
            try {
                // The existing task is removed before adding because ScheduledActionService
                // accepts a given name only once; each call therefore replaces the task with a
                // fresh one that expires 14 days from now.
                if (App.optBackgroundTask)
                {
                    // Obtain a reference to the scheduled action, if one exists
                    ScheduledAction existingAction = ScheduledActionService.Find("NetworkDashboardScheduled");

                    // If the task already exists and background scheduling is enabled, then remove it.
                    if (existingAction != null) { ScheduledActionService.Remove("NetworkDashboardScheduled"); }

                    // Create new task
                    PeriodicTask task = new PeriodicTask("NetworkDashboardScheduled");

                    // The description is the text that will be displayed to the user in the background
                    // agent settings panel, so choose a concise description of the task.
                    task.Description = AppResources.BackgroundTaskDesc;

                    // Set the task expiration date to two weeks after today's date.
                    task.ExpirationTime = DateTime.Now.AddDays(14);

                    // Adds the new task to the collection of background agents managed by the system.
                    ScheduledActionService.Add(task);
                }

            } catch (Exception) {                
            }
        }

        /// <summary>
        /// Handles two entry paths. With an Action query it only opens the matching connection
        /// settings page and returns. Otherwise it shows the layout, builds the app bar, resets the
        /// main tile and, on the first load only, builds the list and subscribes to network
        /// changes.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            string Action = string.Empty;
            // TryGetValue leaves Action null when the query has no Action key, and the
            // IsNullOrEmpty test treats that the same as an empty value.
            NavigationContext.QueryString.TryGetValue("Action", out Action);
            if (!string.IsNullOrEmpty(Action))
            {
                // Set before showing settings so the next OnNavigatedTo, when the user comes back
                // from the settings page, exits instead of showing the dashboard.
                this.ExitOnReturn = true;
                if (Action == "Wi-Fi")
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.WiFi;
                    connectionSettingsTask.Show();
                }
                if (Action == "Mobile Data")
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.Cellular;
                    connectionSettingsTask.Show();
                }
                if (Action == "Airplane Mode")
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.AirplaneMode;
                    connectionSettingsTask.Show();
                }
                if (Action == "Bluetooth")
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.Bluetooth;
                    connectionSettingsTask.Show();
                }
                // Returning here skips the app bar, list and main-tile setup entirely on the
                // tile-launch path; an Action value other than the four names opens no settings
                // page but still takes this exit.
                return;
            }
            else if(IsNewUpgrade())
                NavigationService.Navigate(new Uri("/About.xaml?tab=History", UriKind.Relative));

            // The layout is made visible only on the path that does not jump straight to a
            // settings page.
            LayoutRoot.Visibility = Visibility.Visible;

            // A new app bar is built on every Loaded event, so earlier buttons and their handlers
            // are not carried over.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Mode = ApplicationBarMode.Default;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = false;

            ApplicationBarIconButton aboutButton = new ApplicationBarIconButton();
            aboutButton.IconUri = new Uri("/Images/info.png", UriKind.Relative);
            aboutButton.Text = AppResources.About;
            aboutButton.Click += new EventHandler(aboutButton_Click);
            ApplicationBar.Buttons.Add(aboutButton);

            ApplicationBarIconButton settingsButton = new ApplicationBarIconButton();
            settingsButton.IconUri = new Uri("/Images/appbar.feature.settings.rest.png", UriKind.Relative);
            settingsButton.Text = AppResources.Settings;
            settingsButton.Click += new EventHandler(settingsButton_Click);
            ApplicationBar.Buttons.Add(settingsButton);

            // Reset main Tile
            ShellTile MainTile = ShellTile.ActiveTiles.First();
            // When live tiles are enabled the data object stays unfilled, so only the static
            // title, image and back text are written in the disabled case.
            if (MainTile != null)
            {
                StandardTileData NewTileData = new StandardTileData();
                if (!App.optLiveTiles)
                {
                    NewTileData.Title = "Dashboard";
                    NewTileData.BackgroundImage = new Uri("/Images/main.png", UriKind.Relative);
                    NewTileData.Count = 0;
                    NewTileData.BackTitle = string.Empty;
                    NewTileData.BackContent = AppResources.TapHere + " Network Dashboard";
                }
                MainTile.Update(NewTileData);
            }

            // GATHER NETWORK DATA 
            if (!IsLoaded)
            {
                // Subscribed inside the IsLoaded guard so the handler is attached once per page
                // instance even though Loaded can fire again on later returns.
                DeviceNetworkInformation.NetworkAvailabilityChanged += DeviceNetworkInformation_NetworkAvailabilityChanged;

                // NETWORK INTERFACE 
                string intWiFiStatus = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/wifi.png" : "/Images/wifi-off.png");

                // NETWORK STATUS
                string intMobileDataStatus = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/mobile.png" : "/Images/mobile-off.png");
                string MobileName = DeviceNetworkInformation.CellularMobileOperator;

                // Set before the mobile-data item is added so its Title and CarrierTile start out
                // equal.
                CarrierTile = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData);

                // Each pinned secondary tile is detected by a substring of its navigation URI, for
                // example "/MainPage.xaml?Action=Wi-Fi" created by PinToStart contains
                // "Action=Wi-Fi".
                ShellTile WiFiShellTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Wi-Fi"));

                ShellTile MobileDataShellTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Mobile Data"));

                ShellTile BluetoothShellTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Bluetooth"));

                ShellTile AirplaneModeShellTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Airplane Mode"));

                // add network tiles
                tileItems.Add(new TileItem() { ImageUri = intWiFIImage, Title = AppResources.WiFi, Notification = intWiFiStatus, Message = AppResources.IntWiFiMessage + " " + intWiFiStatus, GroupTag = "Network", Pinned = (WiFiShellTile == null ? false : true) });
                // Example: with an empty operator name and data enabled, Title is
                // AppResources.MobileData and Message is just the upper-cased On text; with a name
                // it reads as the name, the Is text and the status.
                tileItems.Add(new TileItem() { ImageUri = intMobileDataImage, Title = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData), Notification = intMobileDataStatus, Message = (!String.IsNullOrEmpty(MobileName) ? MobileName + " " + AppResources.Is + " " + intMobileDataStatus : intMobileDataStatus), GroupTag = "Network", Pinned = (MobileDataShellTile == null ? false : true) });
                // Bluetooth and airplane mode have no status text or on/off image because their
                // state is not read here; only their pinned flag varies.
                tileItems.Add(new TileItem() { ImageUri = "/Images/bluetooth.png", Title = AppResources.Bluetooth, Message = AppResources.TileBluetoothMessage, GroupTag = "Network", Pinned = (BluetoothShellTile == null ? false : true) });
                tileItems.Add(new TileItem() { ImageUri = "/Images/airplane.png", Title = AppResources.AirplaneMode, Message = AppResources.TileAirplaneMessage, GroupTag = "Network", Pinned = (AirplaneModeShellTile == null ? false : true) });

                // SET MainTile        
                txtNetworkStatus.Text = DeviceNetworkInformation.IsNetworkAvailable ? AppResources.Available : AppResources.NotAvailable;

                // Bound after all four items are added; later changes are made to these same item
                // objects.
                tilelist.ItemsSource = tileItems;

                // From here on OnNavigatedTo refreshes the items and this block is not run again.
                this.IsLoaded = true;
            }
            
        }

        /// <summary>
        /// Rewrites the main tile and any pinned Wi-Fi and mobile-data tiles to reflect current
        /// radio state, and does nothing at all when live tiles are disabled.
        /// </summary>
        private void UpdateStartScreenLiveTiles()
        {
            if (App.optLiveTiles)
            {
                ShellTile MainTile = ShellTile.ActiveTiles.First();
                if (MainTile != null)
                {
                    StandardTileData NewTileData = new StandardTileData();
                    // The main tile's front image follows Wi-Fi state and its back image follows
                    // mobile-data state, so flipping the tile shows both.
                    string WiFiImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/main-front-on.png" : "/Images/main-front-off.png");
                    string MobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/main-back-on.png" : "/Images/main-back-off.png");
                    NewTileData.Title = string.Empty;
                    NewTileData.BackgroundImage = new Uri(WiFiImage, UriKind.Relative);
                    NewTileData.Count = 0;
                    NewTileData.BackTitle = string.Empty;
                    NewTileData.BackBackgroundImage = new Uri(MobileDataImage, UriKind.Relative);
                    NewTileData.BackContent = string.Empty;
                    MainTile.Update(NewTileData);
                }

                // NETWORK STATUS
                string intWiFiStatus = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On : AppResources.Off;
                string intMobileDataStatus = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On : AppResources.Off;
                string MobileName = DeviceNetworkInformation.CellularMobileOperator;

                string intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-on.png" : "/Images/tile-wifi-off.png");
                string intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-on.png" : "/Images/tile-mobile-off.png");

                // Picks the image style from optLiveTileType; any value other than FULL, PEEK or
                // TEXT keeps the plain tile-*-on/off images chosen above. Example: FULL with Wi-Fi
                // on gives "/Images/tile-wifi-full-on.png".
                switch (App.optLiveTileType)
                {
                    case "FULL":
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-full-on.png" : "/Images/tile-wifi-full-off.png");
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-full-on.png" : "/Images/tile-mobile-full-off.png");
                        break;
                    case "PEEK":
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-peek-on.png" : "/Images/tile-wifi-peek-off.png");
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-peek-on.png" : "/Images/tile-mobile-peek-off.png");
                        break;
                    case "TEXT":
                        // In TEXT mode the image path comes from localized resources, so each
                        // language can supply its own text image.
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? AppResources.TileImageWiFiTextOn : AppResources.TileImageWiFiTextOff);
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.TileImageDataTextOn : AppResources.TileImageDataTextOff);                        
                        break;
                }

                ShellTile WiFiTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Wi-Fi"));

                if (WiFiTile != null)
                {
                    StandardTileData NewTileData = new StandardTileData();
                    NewTileData.BackgroundImage = new Uri(intWiFIImage, UriKind.Relative);
                    NewTileData.Title = AppResources.WiFi;
                    NewTileData.BackContent = AppResources.TileWiFiMessage;
                    // The back title holds the upper-cased On or Off text so the flipped tile
                    // shows the status.
                    NewTileData.BackTitle = intWiFiStatus.ToUpper();
                    NewTileData.Count = 0;
                    WiFiTile.Update(NewTileData);
                }

                ShellTile MobileDataTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                    x.NavigationUri.ToString().Contains("Action=Mobile Data"));

                if (MobileDataTile != null)
                {
                    StandardTileData NewTileData = new StandardTileData();
                    NewTileData.BackgroundImage = new Uri(intMobileDataImage, UriKind.Relative);
                    NewTileData.Title = AppResources.MobileData;
                    NewTileData.BackContent = AppResources.TileDataMessage;
                    NewTileData.BackTitle = intMobileDataStatus.ToUpper();
                    NewTileData.Count = 0;
                    MobileDataTile.Update(NewTileData);
                }
            }
        }

        /// <summary>
        /// Context-menu handler that pins a secondary tile for the tapped item. The menu item's Tag
        /// holds the list item's title, which is mapped to one of the four Action names used in the
        /// tile URI. Nothing happens when a tile for that action already exists.
        /// </summary>
        private void PinToStart(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = ((MenuItem)sender);
            // The Tag must carry the exact list-item title, because every branch below compares it
            // with resource titles or CarrierTile.
            string Title = menuItem.Tag.ToString();
            // The mobile-data item's title varies with the operator, so it is mapped to the fixed
            // "Mobile Data" action; other titles are searched as is, which matches only when the
            // title text equals the action name in the URI.
            ShellTile ExistingTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                x.NavigationUri.ToString().Contains("Action=" + (Title == CarrierTile ? "Mobile Data" : Title)));

            if (ExistingTile == null)
            {
                StandardTileData NewTileData = new StandardTileData();
                NewTileData.Count = 0;

                // NETWORK STATUS
                string intWiFiStatus = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On : AppResources.Off;
                string intMobileDataStatus = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On : AppResources.Off;
                string MobileName = DeviceNetworkInformation.CellularMobileOperator;

                // The list item is marked pinned before the tile is created, using the title as it
                // was in the Tag.
                TileItem tile = tileItems.Where(t => t.Title == Title).FirstOrDefault();
                if (tile != null) tile.Pinned = true;

                string intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-on.png" : "/Images/tile-wifi-off.png");
                string intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-on.png" : "/Images/tile-mobile-off.png");

                // Same image selection as UpdateStartScreenLiveTiles, so a newly pinned tile looks
                // the same as one refreshed later.
                switch (App.optLiveTileType)
                {
                    case "FULL":
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-full-on.png" : "/Images/tile-wifi-full-off.png");
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-full-on.png" : "/Images/tile-mobile-full-off.png");
                        break;
                    case "PEEK":
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-peek-on.png" : "/Images/tile-wifi-peek-off.png");
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-peek-on.png" : "/Images/tile-mobile-peek-off.png");
                        break;
                    case "TEXT":
                        intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? AppResources.TileImageWiFiTextOn : AppResources.TileImageWiFiTextOff);
                        intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.TileImageDataTextOn : AppResources.TileImageDataTextOff);                        
                        break;
                }

                // OTHER network Tiles
                string ContentImage = String.Empty;
                string type = String.Empty;

                string intBluetoothImage = "/Images/tile-bluetooth.png";
                string intAirplaneModeImage = "/Images/tile-airplane.png";
                string intBluetoothTitle = AppResources.Bluetooth;
                string intAirplaneModeTitle = AppResources.AirplaneMode;

                // Only FULL and PEEK change the Bluetooth and airplane images; the titles are
                // assigned the same resource text in every case.
                switch (App.optOtherTileType)
                {
                    case "FULL":
                        intBluetoothImage = "/Images/tile-bluetooth-full.png";
                        intAirplaneModeImage = "/Images/tile-airplane-full.png";
                        intBluetoothTitle = AppResources.Bluetooth;
                        intAirplaneModeTitle = AppResources.AirplaneMode;
                        break;
                    case "PEEK":                        
                        intBluetoothImage = "/Images/tile-bluetooth-peek.png";
                        intAirplaneModeImage = "/Images/tile-airplane-peek.png";
                        intBluetoothTitle = AppResources.Bluetooth;
                        intAirplaneModeTitle = AppResources.AirplaneMode;
                        break;
                }

                // Network
                if (Title == AppResources.WiFi)
                {
                    ContentImage = "/Images/tile-wifi.png";
                    // With live tiles off the Wi-Fi tile gets the static image and no back side;
                    // with them on it gets the state image and On/Off back title.
                    if (App.optLiveTiles == true)
                    {
                        ContentImage = intWiFIImage;
                        NewTileData.BackContent = AppResources.TileWiFiMessage;
                        NewTileData.BackTitle = intWiFiStatus.ToUpper();
                    }
                    NewTileData.BackgroundImage = new Uri(ContentImage, UriKind.Relative);
                    NewTileData.Title = Title;
                    type = "Wi-Fi";
                }

                // Matched against CarrierTile rather than a resource, because the list shows the
                // operator name when one is known.
                if (Title == CarrierTile)
                {
                    ContentImage = "/Images/tile-mobile.png";
                    // The pinned tile is titled with the generic mobile-data text, not the
                    // operator name; Title is reassigned here, so the later branches compare
                    // against this new value.
                    Title = AppResources.MobileData;
                    if (App.optLiveTiles == true)
                    {
                        ContentImage = intMobileDataImage;
                        NewTileData.BackContent = AppResources.TileDataMessage;
                        NewTileData.BackTitle = intMobileDataStatus.ToUpper();
                    }
                    NewTileData.BackgroundImage = new Uri(ContentImage, UriKind.Relative);
                    NewTileData.Title = Title;
                    type = "Mobile Data";
                }

                // Other Tiles
                if (Title == AppResources.Bluetooth)
                {
                    ContentImage = intBluetoothImage;
                    NewTileData.BackgroundImage = new Uri(ContentImage, UriKind.Relative);
                    NewTileData.Title = intBluetoothTitle;
                    NewTileData.BackContent = AppResources.TileBluetoothMessage;
                    NewTileData.BackTitle = string.Empty;
                    NewTileData.Count = 0;
                    type = "Bluetooth";
                }

                if (Title == AppResources.AirplaneMode)
                {
                    ContentImage = intAirplaneModeImage;
                    NewTileData.BackgroundImage = new Uri(ContentImage, UriKind.Relative);
                    NewTileData.Title = intAirplaneModeTitle;
                    NewTileData.BackContent = AppResources.TileAirplaneMessage;
                    NewTileData.BackTitle = string.Empty;
                    NewTileData.Count = 0;
                    type = "Airplane Mode";
                }

                // The URI carries the Action value that the Loaded handler reads and that tile
                // lookups search for, so type must match those four names exactly.
                ShellTile.Create(new Uri("/MainPage.xaml?Action=" + type, UriKind.Relative), NewTileData);
            }            
        }

        /// <summary>
        /// Refreshes the pinned Bluetooth and airplane-mode tiles to the style chosen in
        /// optOtherTileType. Unlike UpdateStartScreenLiveTiles it runs whether or not live tiles
        /// are enabled.
        /// </summary>
        private void UpdateStartScreenOtherTiles()
        {           
           // OTHER network Tiles
            string intBluetoothImage = "/Images/tile-bluetooth.png";
            string intAirplaneModeImage = "/Images/tile-airplane.png";
            string intBluetoothTitle = AppResources.Bluetooth;
            string intAirplaneModeTitle = AppResources.AirplaneMode;

            // Any value other than FULL or PEEK keeps the plain tile-bluetooth and tile-airplane
            // images set above.
            switch (App.optOtherTileType)
            {
                case "FULL":
                    intBluetoothImage = "/Images/tile-bluetooth-full.png";
                    intAirplaneModeImage = "/Images/tile-airplane-full.png";
                    intBluetoothTitle = AppResources.Bluetooth;
                    intAirplaneModeTitle = AppResources.AirplaneMode;                    
                    break;
                case "PEEK":
                    intBluetoothImage = "/Images/tile-bluetooth-peek.png";
                    intAirplaneModeImage = "/Images/tile-airplane-peek.png";
                    intBluetoothTitle = AppResources.Bluetooth;
                    intAirplaneModeTitle = AppResources.AirplaneMode;                    
                    break;
            } 

            // Found by the same URI substring PinToStart writes, for example "Action=Bluetooth".
            ShellTile BluetoothTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                x.NavigationUri.ToString().Contains("Action=Bluetooth"));

            if (BluetoothTile != null)
            {
                StandardTileData NewTileData = new StandardTileData();
                NewTileData.BackgroundImage = new Uri(intBluetoothImage, UriKind.Relative);
                NewTileData.Title = intBluetoothTitle;
                NewTileData.BackContent = AppResources.TileBluetoothMessage;
                NewTileData.BackTitle = string.Empty;
                NewTileData.Count = 0;
                BluetoothTile.Update(NewTileData);
            }

            ShellTile AirplaneModeTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                x.NavigationUri.ToString().Contains("Action=Airplane Mode"));

            if (AirplaneModeTile != null)
            {
                StandardTileData NewTileData = new StandardTileData();
                NewTileData.BackgroundImage = new Uri(intAirplaneModeImage, UriKind.Relative);
                NewTileData.Title = intAirplaneModeTitle;
                NewTileData.BackContent = AppResources.TileAirplaneMessage;
                NewTileData.BackTitle = string.Empty;
                NewTileData.Count = 0;
                AirplaneModeTile.Update(NewTileData);
            }
        }

        /// <summary>
        /// Context-menu handler that deletes the pinned tile for the tapped item and clears its
        /// pinned flag; it does nothing if no matching tile is found.
        /// </summary>
        private void UnpinFromStart(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = ((MenuItem)sender);
            string Title = menuItem.Tag.ToString();
            // Uses the same title-to-action mapping as PinToStart, so the mobile-data item
            // resolves to "Action=Mobile Data".
            ShellTile ExistingTile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                x.NavigationUri.ToString().Contains("Action=" + (Title == CarrierTile ? "Mobile Data" : Title)));

            if (ExistingTile != null)
            {
                ExistingTile.Delete();
                // The item is looked up with the Tag title, so if CarrierTile changed after the
                // menu was built the flag of the renamed item is not updated.
                TileItem tile = tileItems.Where(t => t.Title == Title).FirstOrDefault();
                if (tile != null) tile.Pinned = false;
            }
        }

        /// <summary>
        /// The app bar is hidden before leaving; the Loaded handler builds and shows a new one when
        /// the page is displayed again.
        /// </summary>
        private void settingsButton_Click(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            NavigationService.Navigate(new Uri("/OptionsPivot.xaml", UriKind.Relative));
        }       

        private void aboutButton_Click(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            NavigationService.Navigate(new Uri("/About.xaml?tab=Main", UriKind.Relative));
        }

        /// <summary>
        /// Raised by DeviceNetworkInformation when connectivity changes; applies the same in-place
        /// list refresh as OnNavigatedTo, plus the overall availability text.
        /// </summary>
        private void DeviceNetworkInformation_NetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            // The work is posted to the page dispatcher because the list items and
            // txtNetworkStatus are UI objects and must be changed on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                // NETWORK STATUS
                string intWiFiStatus = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intWiFIImage = (DeviceNetworkInformation.IsWiFiEnabled ? "/Images/wifi.png" : "/Images/wifi-off.png");

                string intMobileDataStatus = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On.ToUpper() : AppResources.Off.ToUpper();
                string intMobileDataImage = (DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/mobile.png" : "/Images/mobile-off.png");
                string MobileName = DeviceNetworkInformation.CellularMobileOperator;

                TileItem WiFiTile = tileItems.Where(t => t.Title == AppResources.WiFi).FirstOrDefault();
                if (WiFiTile != null)
                {
                    WiFiTile.ImageUri = intWiFIImage;
                    WiFiTile.Notification = intWiFiStatus;
                    WiFiTile.Message = AppResources.IntWiFiMessage + " " + intWiFiStatus;
                }

                // As in OnNavigatedTo, the item is found with the old CarrierTile before the
                // operator name is reapplied.
                TileItem MobileDataTile = tileItems.Where(t => t.Title == CarrierTile).FirstOrDefault();
                if (MobileDataTile != null)
                {
                    // Keeps CarrierTile equal to the item's new title so pin, unpin and selection
                    // lookups keep working after an operator change.
                    CarrierTile = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData);
                    MobileDataTile.Title = (!String.IsNullOrEmpty(MobileName) ? MobileName : AppResources.MobileData);
                    MobileDataTile.ImageUri = intMobileDataImage;
                    MobileDataTile.Notification = intMobileDataStatus;
                    MobileDataTile.Message = (!String.IsNullOrEmpty(MobileName) ? MobileName + " " + AppResources.Is + " " + intMobileDataStatus : intMobileDataStatus);
                }

                txtNetworkStatus.Text = DeviceNetworkInformation.IsNetworkAvailable ? AppResources.Available : AppResources.NotAvailable;

            });
        }

        /// <summary>
        /// Becomes true at the end of the first Loaded pass; it guards the one-time list build and
        /// turns on the refresh path in OnNavigatedTo.
        /// </summary>
        public bool IsLoaded = false;
        /// <summary>
        /// Set by the Loaded handler when the page was opened with an Action query; checked at the
        /// end of OnNavigatedTo.
        /// </summary>
        public bool ExitOnReturn = false;

        /// <summary>
        /// Returns true when App.Version differs from the version stored in version.txt, and
        /// records App.Version so the next call returns false. Example: stored "1.0" and
        /// App.Version "1.1" gives true and writes "1.1"; the following call finds the cached "1.1"
        /// and returns false.
        /// </summary>
        private bool IsNewUpgrade()
        {
            bool ret = true;
            // The file is read only while the cache is empty; afterwards comparisons use
            // StoredVersion alone.
            if (StoredVersion == string.Empty)
            {
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (myIsolatedStorage.FileExists("version.txt"))
                    {
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("version.txt", FileMode.Open, FileAccess.Read, myIsolatedStorage))
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            // Only the first line is read, matching the single WriteLine used when
                            // saving.
                            string text = reader.ReadLine();
                            reader.Close();
                            StoredVersion = text;
                        }
                    }

                }

            }

            // When version.txt does not exist, StoredVersion keeps its previous value and is
            // compared as it is.
            ret = StoredVersion != App.Version;
            if (ret)
            {
                // The cache is updated together with the file so repeated calls in the same
                // session do not report the upgrade twice.
                StoredVersion = App.Version;
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("version.txt", FileMode.Create, FileAccess.Write, myIsolatedStorage))
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine(App.Version);
                        writer.Close();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Tapping an item opens the matching system connection settings page, chosen by comparing
        /// the item's title with the resource titles and CarrierTile.
        /// </summary>
        private void tilelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            TileItem tileItem = (TileItem)tilelist.SelectedItem;
            if (tileItem != null)
            {
                if (tileItem.Title == AppResources.WiFi)
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.WiFi;
                    connectionSettingsTask.Show();
                }
                // The mobile-data item is recognised through CarrierTile because its title may be
                // the operator name.
                if (tileItem.Title == CarrierTile)
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.Cellular;
                    connectionSettingsTask.Show();
                }
                if (tileItem.Title == AppResources.AirplaneMode)
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.AirplaneMode;
                    connectionSettingsTask.Show();
                }
                if (tileItem.Title == AppResources.Bluetooth)
                {
                    ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();
                    connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.Bluetooth;
                    connectionSettingsTask.Show();
                }

                // Clearing the selection lets the same item be tapped again; it raises this
                // handler once more with a null SelectedItem, which the null check above ignores.
                tilelist.SelectedIndex = -1;
            }
        }
    }
}

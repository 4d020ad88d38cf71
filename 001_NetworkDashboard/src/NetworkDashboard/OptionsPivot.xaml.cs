/*
 * Settings page for pinned network tiles, a background task and two daily reminders, where each
 * change is written to its own one-line text file in isolated storage and mirrored into static App
 * options. Each pivot item's Loaded handler copies the App options into its controls first and
 * only then sets its PivotNLoaded flag, so the Checked, Unchecked, ValueChanged and
 * SelectionChanged handlers, which all test that flag, ignore the events raised while the page
 * fills itself in. Most handlers also compare the control with the App option before acting, so a
 * switch set from code, or set back after a failure, does not repeat the work. Tile changes flow
 * into UpdateStartScreenLiveTiles, UnLiveTiles or UpdateStartScreenOtherTiles, which rewrite
 * whichever matching tiles are pinned. In trial mode the reminders are disabled, style changes are
 * ignored and both tile styles are taken as STANDARD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;


namespace NetworkDashboard
{
    public partial class OptionsPivot : PhoneApplicationPage
    {
        /// <summary>
        /// One row of a tile style list: id is the value written to livetiletype.txt or
        /// othertiletype.txt and compared with App.optLiveTileType or App.optOtherTileType, and
        /// Active marks the row equal to that option, which drives both sort order and the initial
        /// selection. In TileTypes2, ImageOn and ImageOff hold the Bluetooth and airplane images
        /// rather than an on and an off state.
        /// </summary>
        public class TileType
        {
            public string id { get; set; }
            public string ImageOn { get; set; }
            public string ImageOff { get; set; }
            public string Title { get; set; }
            public bool Active { get; set; }
        }

        /// <summary>
        /// Each flag becomes true at the end of its pivot item's Loaded handler and is not reset on
        /// this page; until then the matching change handlers do nothing, so filling controls from
        /// saved options does not rewrite files, reschedule alarms or start the task. Pivot1 guards
        /// the live tile and background switches, Pivot2 and Pivot3 the two style lists, Pivot4 the
        /// reminders.
        /// </summary>
        public bool Pivot1Loaded = false;
        public bool Pivot2Loaded = false;
        public bool Pivot3Loaded = false;
        public bool Pivot4Loaded = false;

        /// <summary>
        /// Both lists are replaced on each Loaded of their pivot item; TileTypes feeds lbTileStyle
        /// for the Wi-Fi and mobile data tiles, TileTypes2 feeds lbTileStyle2 for the Bluetooth and
        /// airplane tiles.
        /// </summary>
        public List<TileType> TileTypes = new List<TileType>();
        public List<TileType> TileTypes2 = new List<TileType>();

        /// <summary>
        /// Sets the label from the switch's own IsChecked, not from any App option, so callers may
        /// run it before or after changing the option; IsChecked.Value needs a non-null state.
        /// </summary>
        void OnOff(ToggleSwitch toggle)
        {
            if (toggle.IsChecked.Value)
                toggle.Content = AppResources.On;
            else
                toggle.Content = AppResources.Off;
        }

        public OptionsPivot()
        {
            InitializeComponent();
        }

        // Live Tiles
        void UnLiveTiles()
        {
            // Puts the pinned Wi-Fi tile back on static artwork when live tiles are switched off.
            // The tile is the first active tile whose navigation URI contains Action=Wi-Fi; if
            // none is pinned FirstOrDefault gives null and the tile is skipped.
            ShellTile tileWifi = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Wi-Fi"));
            if (tileWifi != null)
            {
                StandardTileData WifiTileData = new StandardTileData
                {
                    BackgroundImage = new Uri("/Images/tile-wifi.png", UriKind.Relative),
                    Title = AppResources.WiFi,
                    Count = 0,
                };
                tileWifi.Update(WifiTileData);
            }

            // Same reset for the mobile data tile; the match text includes the space in "Mobile
            // Data", so it must appear exactly like that in the pinned tile's URI.
            ShellTile tileData = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Mobile Data"));
            if (tileData != null)
            {
                StandardTileData DataTileData = new StandardTileData
                {
                    BackgroundImage = new Uri("/Images/tile-mobile.png", UriKind.Relative),
                    Title = AppResources.MobileData,
                    Count = 0,
                };
                tileData.Update(DataTileData);
            }
        }

        void UpdateStartScreenLiveTiles()
        {
            // Returns without touching any tile while live tiles are off, so a style chosen in
            // lbTileStyle is saved at once but shows on the tiles only after live tiles are turned
            // on.
            if (App.optLiveTiles)
            {
                // The back of each tile shows the On or Off resource in upper case, matching the
                // image picked below.
                string wifiLabel = (DeviceNetworkInformation.IsWiFiEnabled) ? AppResources.On : AppResources.Off;
                string dataLabel = (DeviceNetworkInformation.IsCellularDataEnabled) ? AppResources.On : AppResources.Off;
                string carrier = DeviceNetworkInformation.CellularMobileOperator;

                // These STANDARD images stay in place for STANDARD and for any style string the
                // switch below does not match.
                string WifiImg = (DeviceNetworkInformation.IsWiFiEnabled) ? "/Images/tile-wifi-on.png" : "/Images/tile-wifi-off.png";
                string DataImg = (DeviceNetworkInformation.IsCellularDataEnabled) ? "/Images/tile-mobile-on.png" : "/Images/tile-mobile-off.png";

                // Example: with style FULL, Wi-Fi on and cellular data off, the tiles get
                // tile-wifi-full-on.png and tile-mobile-full-off.png.
                switch (App.optLiveTileType)
                {
                    case "FULL":
                        WifiImg = (DeviceNetworkInformation.IsWiFiEnabled) ? "/Images/tile-wifi-full-on.png" : "/Images/tile-wifi-full-off.png";
                        DataImg = (DeviceNetworkInformation.IsCellularDataEnabled) ? "/Images/tile-mobile-full-on.png" : "/Images/tile-mobile-full-off.png";
                        break;

                    case "PEEK":
                        WifiImg = (DeviceNetworkInformation.IsWiFiEnabled) ? "/Images/tile-wifi-peek-on.png" : "/Images/tile-wifi-peek-off.png";
                        DataImg = (DeviceNetworkInformation.IsCellularDataEnabled) ? "/Images/tile-mobile-peek-on.png" : "/Images/tile-mobile-peek-off.png";
                        break;

                    // TEXT takes its image paths from resource strings, so the picture can vary
                    // with the language; they are still used as relative URIs.
                    case "TEXT":
                        WifiImg = (DeviceNetworkInformation.IsWiFiEnabled) ? AppResources.TileImageWiFiTextOn : AppResources.TileImageWiFiTextOff;
                        DataImg = (DeviceNetworkInformation.IsCellularDataEnabled) ? AppResources.TileImageDataTextOn : AppResources.TileImageDataTextOff;
                        break;
                }

                // Tiles are looked up again on every call, so a tile pinned or unpinned since the
                // last update is handled correctly, and an unpinned one is skipped.
                ShellTile tileWifi = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Wi-Fi"));
                if (tileWifi != null)
                {
                    StandardTileData WifiTileData = new StandardTileData
                    {
                        BackgroundImage = new Uri(WifiImg, UriKind.Relative),
                        Title = AppResources.WiFi,
                        BackContent = AppResources.TileWiFiMessage,
                        BackTitle = wifiLabel.ToUpper(),
                        Count = 0,
                    };
                    tileWifi.Update(WifiTileData);
                }

                ShellTile tileData = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Mobile Data"));
                if (tileData != null)
                {
                    StandardTileData DataTileData = new StandardTileData
                    {
                        BackgroundImage = new Uri(DataImg, UriKind.Relative),
                        Title = AppResources.MobileData,
                        BackContent = AppResources.TileDataMessage,
                        BackTitle = dataLabel.ToUpper(),
                        Count = 0,
                    };
                    tileData.Update(DataTileData);
                }
            }
        }

        /// <summary>
        /// Unlike the live tiles this runs with no App option check, and the images depend only on
        /// the chosen style, not on Bluetooth or airplane state.
        /// </summary>
        void UpdateStartScreenOtherTiles()
        {
            string imgBluetooth = "/Images/tile-bluetooth.png";
            string imgAirplane = "/Images/tile-airplane.png";

            string titleBluetooth = AppResources.Bluetooth;
            string titleAirplane = AppResources.AirplaneMode;
           
            // Each case assigns the same titles again; only the images change. Any style outside
            // FULL and PEEK, STANDARD included, keeps the plain images set above.
            switch (App.optOtherTileType)
            {
                case "FULL":
                    imgBluetooth = "/Images/tile-bluetooth-full.png";
                    imgAirplane = "/Images/tile-airplane-full.png";
                    titleBluetooth = AppResources.Bluetooth;
                    titleAirplane = AppResources.AirplaneMode;
                    break;

                case "PEEK":
                    imgBluetooth = "/Images/tile-bluetooth-peek.png";
                    imgAirplane = "/Images/tile-airplane-peek.png";
                    titleBluetooth = AppResources.Bluetooth;
                    titleAirplane = AppResources.AirplaneMode;
                    break;
            }

            // Tiles are matched by Action=Bluetooth and Action=Airplane Mode in their navigation
            // URI, first match only, and updated only if pinned.
            ShellTile tileBluetooth = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Bluetooth"));
            if (tileBluetooth != null)
            {
                StandardTileData BluetoothTileData = new StandardTileData
                {
                    BackgroundImage = new Uri(imgBluetooth, UriKind.Relative),
                    Title = titleBluetooth,
                    BackContent = AppResources.TileBluetoothMessage,
                    BackTitle = string.Empty,
                    Count = 0,
                };
                tileBluetooth.Update(BluetoothTileData);
            }

            ShellTile tileAirplane = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Airplane Mode"));
            if (tileAirplane != null)
            {
                StandardTileData AirplaneTileData = new StandardTileData
                {
                    BackgroundImage = new Uri(imgAirplane, UriKind.Relative),
                    Title = titleAirplane,
                    BackContent = AppResources.TileAirplaneMessage,
                    BackTitle = string.Empty,
                    Count = 0,
                };
                tileAirplane.Update(AirplaneTileData);
            }
        }

        /// <summary>
        /// Runs on the live tile switch; the optLiveTiles test makes it act once per change, so a
        /// code-set IsChecked that already matches does nothing.
        /// </summary>
        private void toggleSwitch1_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Pivot1Loaded)
            {
                if (!App.optLiveTiles)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // FileMode.Create truncates the file, so livetiles.txt always holds just
                        // the latest ON or OFF line.
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiles.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                // The option has to be true before UpdateStartScreenLiveTiles
                                // runs, because that method returns early while it is false.
                                App.optLiveTiles = true;
                                OnOff(toggleSwitch1);
                                writer.WriteLine("ON");
                                writer.Close();

                                UpdateStartScreenLiveTiles();
                            }
                        }
                    }

                    // Turning live tiles on also turns the background switch on; that raises
                    // toggleBackground_Checked, which with Pivot1Loaded true and optBackgroundTask
                    // false calls StartBackgroundTask. If the start fails the background switch is
                    // set back off while live tiles stay on.
                    if (!App.optBackgroundTask)
                        toggleBackground.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Mirror of the checked handler: writes OFF, clears the option, resets the tiles to static
        /// images through UnLiveTiles, and then turns the background switch off.
        /// </summary>
        private void toggleSwitch1_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.Pivot1Loaded)
            {
                if (App.optLiveTiles)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiles.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                App.optLiveTiles = false;
                                OnOff(toggleSwitch1);

                                writer.WriteLine("OFF");
                                writer.Close();

                                UnLiveTiles();
                            }
                        }
                    }

                    // Setting IsChecked false raises toggleBackground_Unchecked, which calls
                    // StopBackgroundTask because optBackgroundTask is still true.
                    if (App.optBackgroundTask)
                        toggleBackground.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Turns the Wi-Fi reminder on: enables the picker, stores its current time in App and in
        /// wifireminder.txt, then calls App.SetWifiAlarm, which runs after App.optReminder and
        /// App.optReminderTime are already set.
        /// </summary>
        private void toggleWifiReminder_Checked(object sender, RoutedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                if (!App.optReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("wifireminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                App.optReminder = true;
                                OnOff(toggleWifiReminder);

                                timePicker.IsEnabled = true;
                                // timePicker.Value is a nullable DateTime; Value.Value requires it
                                // to hold a time.
                                DateTime dt = timePicker.Value.Value;
                                App.optReminderTime = dt;

                                // The invariant short time pattern is HH:mm, so 7:05 PM is saved
                                // as "19:05" whatever the phone's culture; the file holds either
                                // such a time or OFF.
                                writer.WriteLine(dt.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, System.Globalization.CultureInfo.InvariantCulture));
                                writer.Close();

                                App.SetWifiAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turning the reminder off writes OFF over the saved time, so the file no longer carries a
        /// time, though App.optReminderTime still keeps the last one in memory.
        /// </summary>
        private void toggleWifiReminder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                if (App.optReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("wifireminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                timePicker.IsEnabled = false;
                                // OnOff reads the switch, not App.optReminder, so labelling before
                                // clearing the option gives the same result.
                                OnOff(toggleWifiReminder);

                                App.optReminder = false;
                                writer.WriteLine("OFF");
                                writer.Close();

                                App.DeleteWifiAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while the reminder is on, so changing the time while it is off saves nothing;
        /// the new time is then picked up when the switch is turned on. Each change rewrites the
        /// file and calls App.SetWifiAlarm again.
        /// </summary>
        private void timePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                // Setting optReminder true and enabling the picker below repeat values this test
                // already guarantees.
                if (App.optReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("wifireminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                App.optReminder = true;

                                timePicker.IsEnabled = true;
                                DateTime dt = timePicker.Value.Value;
                                App.optReminderTime = dt;

                                writer.WriteLine(dt.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, System.Globalization.CultureInfo.InvariantCulture));
                                writer.Close();

                                App.SetWifiAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the Wi-Fi reminder, using timePicker2, datareminder.txt,
        /// App.optDataReminderTime and App.SetDataAlarm.
        /// </summary>
        private void toggleDataReminder_Checked(object sender, RoutedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                if (!App.optDataReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("datareminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                App.optDataReminder = true;
                                OnOff(toggleDataReminder);

                                timePicker2.IsEnabled = true;
                                DateTime dt = timePicker2.Value.Value;
                                App.optDataReminderTime = dt;

                                // Saved as invariant HH:mm, the same format wifireminder.txt uses.
                                writer.WriteLine(dt.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, System.Globalization.CultureInfo.InvariantCulture));
                                writer.Close();

                                App.SetDataAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes OFF in place of the data reminder time, disables timePicker2 and calls
        /// App.DeleteDataAlarm.
        /// </summary>
        private void toggleDataReminder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                if (App.optDataReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("datareminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                OnOff(toggleDataReminder);
                                timePicker2.IsEnabled = false;

                                App.optDataReminder = false;
                                writer.WriteLine("OFF");
                                writer.Close();

                                App.DeleteDataAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only while the data reminder is on: re-saves the picked time and calls App.SetDataAlarm
        /// again.
        /// </summary>
        private void timePicker2_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            if (Pivot4Loaded)
            {
                if (App.optDataReminder)
                {
                    using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("datareminder.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                        {
                            using (StreamWriter writer = new StreamWriter(rawStream))
                            {
                                App.optDataReminder = true;
                                
                                timePicker2.IsEnabled = true;
                                DateTime dt = timePicker2.Value.Value;
                                App.optDataReminderTime = dt;

                                writer.WriteLine(dt.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, System.Globalization.CultureInfo.InvariantCulture));
                                writer.Close();

                                App.SetDataAlarm();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves and applies the chosen Wi-Fi and data tile style.
        /// </summary>
        private void lbTileStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Pivot2Loaded test skips the selection set in PivotItem_Loaded_1, the null test
            // skips a cleared selection, and trial mode ignores every change so the style stays
            // STANDARD.
            if(Pivot2Loaded && (lbTileStyle.SelectedItem != null) && !App.IsTrial)
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("livetiletype.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            TileType tt = (TileType)lbTileStyle.SelectedItem;
                            writer.WriteLine(tt.id);
                            writer.Close();

                            // App.optLiveTileType must change before UpdateStartScreenLiveTiles,
                            // which reads it to choose the images; the id is written to the file
                            // before either.
                            App.optLiveTileType = tt.id;
                            UpdateStartScreenLiveTiles();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MarketplaceDetailTask with no ContentIdentifier opens this app's own store page; the
        /// three trial notice handlers all do the same.
        /// </summary>
        private void txtTrialNotice2_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void txtTrialNotice1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        /// <summary>
        /// Fills the live tile and background switches from App options. On the first load their
        /// Checked and Unchecked handlers return early because Pivot1Loaded is still false, so the
        /// labels are set here by hand. On later loads the flag is already true, but each handler
        /// finds the option already equal to the switch and does nothing.
        /// </summary>
        private void PivotItem_Loaded(object sender, RoutedEventArgs e)
        {
            toggleSwitch1.IsChecked = App.optLiveTiles;
            toggleBackground.IsChecked = App.optBackgroundTask;

            OnOff(toggleSwitch1);
            OnOff(toggleBackground);

            Pivot1Loaded = true;
        }

        /// <summary>
        /// Builds the live tile style list, puts the saved style first and selects it.
        /// </summary>
        private void PivotItem_Loaded_1(object sender, RoutedEventArgs e)
        {
            TileTypes = new List<TileType>();

            // Trial mode forces STANDARD in memory only; nothing is written to livetiletype.txt,
            // so the saved choice returns once the app is no longer a trial.
            if (App.IsTrial)
            {
                App.optLiveTileType = "STANDARD";
                txtTrialNotice2.Visibility = Visibility.Visible;
            }
            else
            {
                txtTrialNotice2.Visibility = Visibility.Collapsed;
            }

            TileTypes.Add(new TileType() { id = "STANDARD", ImageOn = "/Images/tile-wifi-on.png", ImageOff = "/Images/tile-wifi-off.png", Active = (App.optLiveTileType == "STANDARD"), Title = AppResources.Standard });
            TileTypes.Add(new TileType() { id = "FULL", ImageOn = "/Images/tile-wifi-full-on.png", ImageOff = "/Images/tile-wifi-full-off.png", Active = (App.optLiveTileType == "FULL"), Title = AppResources.Full });
            TileTypes.Add(new TileType() { id = "PEEK", ImageOn = "/Images/tile-wifi-peek-on.png", ImageOff = "/Images/tile-wifi-peek-off.png", Active = (App.optLiveTileType == "PEEK"), Title = AppResources.Peek });
            TileTypes.Add(new TileType() { id = "TEXT", ImageOn = AppResources.TileImageWiFiTextOn, ImageOff = AppResources.TileImageWiFiTextOff, Active = (App.optLiveTileType == "TEXT"), Title = AppResources.Text });

            // OrderByDescending on a bool puts the Active row first and, as the LINQ sort is
            // stable, keeps the rest in their listed order: with PEEK saved the list reads PEEK,
            // STANDARD, FULL, TEXT.
            this.lbTileStyle.ItemsSource = TileTypes.OrderByDescending(a => a.Active);

            // If the saved style matches no id, activeTT is null and nothing is selected; since
            // this runs before Pivot2Loaded is set, the selection does not get saved again.
            TileType activeTT = TileTypes.Where(a => a.Active).FirstOrDefault();
            lbTileStyle.SelectedItem = activeTT;

            Pivot2Loaded = true;
        }

        /// <summary>
        /// Fills the reminder controls; picker values are set before the switches, and both before
        /// Pivot4Loaded, so none of the reminder handlers save or reschedule during the fill.
        /// </summary>
        private void PivotItem_Loaded_2(object sender, RoutedEventArgs e)
        {
            // In trial mode both switches and pickers are disabled and are not filled from App
            // options, so the labels just reflect each switch's current state.
            if (App.IsTrial)
            {
                toggleWifiReminder.IsEnabled = false;
                toggleDataReminder.IsEnabled = false;
                OnOff(toggleDataReminder);
                OnOff(toggleWifiReminder);

                txtTrialNotice1.Visibility = Visibility.Visible;

                timePicker.IsEnabled = false;
                timePicker2.IsEnabled = false;       
            }
            else
            {
                toggleWifiReminder.IsEnabled = true;
                toggleDataReminder.IsEnabled = true;
                txtTrialNotice1.Visibility = Visibility.Collapsed;

                // A picker is enabled only while its reminder is on, matching what the Checked and
                // Unchecked handlers do later.
                timePicker.Value = App.optReminderTime;
                timePicker.IsEnabled = App.optReminder;
                toggleWifiReminder.IsChecked = App.optReminder;

                timePicker2.Value = App.optDataReminderTime;
                timePicker2.IsEnabled = App.optDataReminder;
                toggleDataReminder.IsChecked = App.optDataReminder;

                OnOff(toggleDataReminder);
                OnOff(toggleWifiReminder);
            }

            Pivot4Loaded = true;
        }

        /// <summary>
        /// Registers the periodic background task and records ON in background.txt;
        /// App.optBackgroundTask becomes true only after registration and the file write both
        /// succeed.
        /// </summary>
        void StartBackgroundTask()
        {
            try
            {
                // Any task already registered under this name is removed first, because
                // ScheduledActionService.Add fails if the name is already in use.
                ScheduledAction Task = ScheduledActionService.Find("NetworkDashboardScheduled");
                if (Task != null)
                    ScheduledActionService.Remove("NetworkDashboardScheduled");

                PeriodicTask periodicTask = new PeriodicTask("NetworkDashboardScheduled");
                periodicTask.Description = AppResources.BackgroundTaskDesc;
                // The task expires 14 days from now, so it stays active only as long as this
                // method is called again within that time.
                periodicTask.ExpirationTime = DateTime.Now.AddDays(14);
                ScheduledActionService.Add(periodicTask);

                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("background.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            OnOff(toggleBackground);
                            writer.WriteLine("ON");
                            writer.Close();
                        }
                    }
                }

                App.optBackgroundTask = true;
            }
            catch (Exception ex)
            {
                // The option is cleared before the switch is set off, so
                // toggleBackground_Unchecked sees it false and does not go on to
                // StopBackgroundTask. Only a message containing the disabled-action text shows a
                // dialog; any other failure just turns the switch off.
                App.optBackgroundTask = false;
                toggleBackground.IsChecked = false;
                OnOff(toggleBackground);

                if (ex.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show(AppResources.BNSError);
                }
            }            
        }

        /// <summary>
        /// Removes the task if registered and records OFF in background.txt; a call when no task
        /// exists still writes OFF.
        /// </summary>
        void StopBackgroundTask()
        {
            try
            {
                ScheduledAction Task = ScheduledActionService.Find("NetworkDashboardScheduled");
                if (Task != null)
                    ScheduledActionService.Remove("NetworkDashboardScheduled");

                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("background.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            OnOff(toggleBackground);
                            writer.WriteLine("OFF");
                            writer.Close();
                        }
                    }
                }

                App.optBackgroundTask = false;
            }
            catch (Exception) 
            {
                // On failure the option is set true before the switch is checked again, so
                // toggleBackground_Checked sees it true and does not start the task a second time.
                App.optBackgroundTask = true;
                toggleBackground.IsChecked = true;
                OnOff(toggleBackground);
            }
        }

        /// <summary>
        /// Starts the task only after the pivot has loaded and only if it is not already recorded
        /// as running; live tile switch changes reach here too by setting toggleBackground.
        /// </summary>
        private void toggleBackground_Checked(object sender, RoutedEventArgs e)
        {
            if (Pivot1Loaded)
            {
                if (!App.optBackgroundTask)
                {
                    StartBackgroundTask();
                }
            }
        }

        /// <summary>
        /// Stops the task only if it is recorded as running, which also keeps the failure path of
        /// StartBackgroundTask from calling this.
        /// </summary>
        private void toggleBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Pivot1Loaded)
            {
                if (App.optBackgroundTask)
                {
                    StopBackgroundTask();
                }
            }
        }

        /// <summary>
        /// Builds the Bluetooth and airplane style list the same way as PivotItem_Loaded_1, with
        /// three styles and no TEXT; trial mode again forces STANDARD in memory only.
        /// </summary>
        private void PivotItem_Loaded_3(object sender, RoutedEventArgs e)
        {
            TileTypes2 = new List<TileType>();

            if (App.IsTrial)
            {
                App.optOtherTileType = "STANDARD";
                txtTrialNotice3.Visibility = Visibility.Visible;
            }
            else
            {
                txtTrialNotice3.Visibility = Visibility.Collapsed;
            }

            TileTypes2.Add(new TileType() { id = "STANDARD", ImageOn = "/Images/tile-bluetooth.png", ImageOff = "/Images/tile-airplane.png", Active = (App.optOtherTileType == "STANDARD"), Title = AppResources.Standard });
            TileTypes2.Add(new TileType() { id = "FULL", ImageOn = "/Images/tile-bluetooth-full.png", ImageOff = "/Images/tile-airplane-full.png", Active = (App.optOtherTileType == "FULL"), Title = AppResources.Full });
            TileTypes2.Add(new TileType() { id = "PEEK", ImageOn = "/Images/tile-bluetooth-peek.png", ImageOff = "/Images/tile-airplane-peek.png", Active = (App.optOtherTileType == "PEEK"), Title = AppResources.Peek });
  
            // Active row first, then the others in listed order; nothing is selected if the saved
            // style matches none of the three ids.
            this.lbTileStyle2.ItemsSource = TileTypes2.OrderByDescending(a => a.Active);

            TileType activeTT = TileTypes2.Where(a => a.Active).FirstOrDefault();
            lbTileStyle2.SelectedItem = activeTT;

            Pivot3Loaded = true;
        }

        private void txtTrialNotice3_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        /// <summary>
        /// Saves and applies the Bluetooth and airplane tile style, skipping the selection made
        /// while loading, a cleared selection and all changes in trial mode.
        /// </summary>
        private void lbTileStyle2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Pivot3Loaded && (lbTileStyle2.SelectedItem != null) && !App.IsTrial)
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream("othertiletype.txt", FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        using (StreamWriter writer = new StreamWriter(rawStream))
                        {
                            TileType tt = (TileType)lbTileStyle2.SelectedItem;
                            writer.WriteLine(tt.id);
                            writer.Close();

                            // The option is updated before UpdateStartScreenOtherTiles, which
                            // reads App.optOtherTileType; the tiles change whether or not live
                            // tiles are on.
                            App.optOtherTileType = tt.id;
                            UpdateStartScreenOtherTiles();
                        }
                    }
                }
            }
        }

    }
}

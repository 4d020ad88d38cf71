/*
 * Runs as a background task on a phone, reading tile preferences from small text files in the
 * app's isolated storage and redrawing the app's pinned Start screen tiles. OnInvoke first loads
 * the three settings into instance fields, then the two update methods read those fields, so the
 * loads must come first. The primary, Wi-Fi and mobile data tiles are redrawn from the live Wi-Fi
 * and cellular data state only when the live tiles setting is ON. The Bluetooth and airplane mode
 * tiles are restyled on every run. NotifyComplete then ends the run.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Phone.Info;

namespace NetworkDashboardScheduled
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static, so it is shared by every agent instance in the process. Volatile, so a write
        /// made on one thread is seen by the constructor's check on another.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <summary>
        /// These defaults stay in force until OnInvoke loads the stored settings. optLiveTiles
        /// becomes true only when the first line of livetiles.txt is exactly "ON".
        /// </summary>
        public bool optLiveTiles = false;
        public string optOtherTileType = "STANDARD";
        public DateTime optReminderTime = new DateTime();
        public bool optReminder = false;
        public bool optDataReminder = false;
        public DateTime optDataReminderTime = new DateTime();
        public string optLiveTileType = "STANDARD";

        /// <summary>
        /// Takes the first line of livetiletype.txt exactly as written, with no check on its value.
        /// UpdateStartScreenLiveTiles handles only FULL, PEEK and TEXT; any other value falls back
        /// to the standard images. When the file is missing, "STANDARD" is written to it, so later
        /// runs read that value back.
        /// </summary>
        private void GetCurrentLiveTileTypeSetting()
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists("livetiletype.txt"))
                {
                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("livetiletype.txt", FileMode.Open, FileAccess.Read, file))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string val = sr.ReadLine();
                            sr.Close();

                            // Unlike the other tile type reader, this one does not check for an
                            // empty line before assigning.
                            optLiveTileType = val;
                        }
                    }
                }
                else
                {
                    optLiveTileType = "STANDARD";

                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("livetiletype.txt", FileMode.OpenOrCreate, FileAccess.Write, file))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(optLiveTileType);
                            sw.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default is set before the file is read, so a file whose first line is empty still
        /// leaves the value at "STANDARD".
        /// </summary>
        private void GetCurrentOtherTileTypeSetting()
        {
            optOtherTileType = "STANDARD";

            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists("othertiletype.txt"))
                {
                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("othertiletype.txt", FileMode.Open, FileAccess.Read, file))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string val = sr.ReadLine();
                            sr.Close();
                            if(!String.IsNullOrEmpty(val))
                                optOtherTileType = val;
                        }
                    }
                }
                else
                {
                    // Creates the file with the default value so later runs find it.
                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("othertiletype.txt", FileMode.OpenOrCreate, FileAccess.Write, file))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(optOtherTileType);
                            sw.Close();
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Nothing is written when the file is missing. A line other than "OFF" or "ON", such as
        /// "on" in lower case, matches neither test and leaves the field at its current value.
        /// </summary>
        private void GetCurrentLiveTilesSetting()
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists("livetiles.txt"))
                {
                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("livetiles.txt", FileMode.Open, FileAccess.Read, file))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            String val = sr.ReadLine();
                            sr.Close();
                            if(val == "OFF")
                                this.optLiveTiles = false;
                            if(val == "ON")
                                this.optLiveTiles = true;
                        }
                    }
                } else {
                    this.optLiveTiles = false;
                }
            }
        }

        /// <summary>
        /// Only FULL and PEEK swap the images. Every other value, including TEXT, keeps the
        /// standard images. The titles come out the same in every case. This method runs whether or
        /// not live tiles are enabled.
        /// </summary>
        private void UpdateStartScreenOtherTiles()
        {
            string bluetooth_image = "/Images/tile-bluetooth.png";
            string airplane_image = "/Images/tile-airplane.png";
            string bluetooth_text = AppResources.Bluetooth;
            string airplane_text = AppResources.AirplaneMode;

            // The case labels match exactly and are case sensitive, so "full" gets the standard
            // images.
            switch (optOtherTileType)
            {
                case "FULL":
                    bluetooth_image = "/Images/tile-bluetooth-full.png";
                    airplane_image = "/Images/tile-airplane-full.png";
                    bluetooth_text = AppResources.Bluetooth;
                    airplane_text = AppResources.AirplaneMode;
                    break;
                case "PEEK":
                    bluetooth_image = "/Images/tile-bluetooth-peek.png";
                    airplane_image = "/Images/tile-airplane-peek.png";
                    bluetooth_text = AppResources.Bluetooth;
                    airplane_text = AppResources.AirplaneMode;
                    break;
            }

            // bluetooth
            ShellTile bluetooth_tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Bluetooth"));
            // Tiles are found by a substring of their navigation URI. FirstOrDefault returns null
            // when no such tile is pinned, and the update is then skipped.
            if (bluetooth_tile != null)
            {
                StandardTileData tileData = new StandardTileData
                {
                    BackgroundImage = new Uri(bluetooth_image, UriKind.Relative),
                    Title = bluetooth_text,
                    BackContent = AppResources.TileBluetoothMessage,
                    BackTitle = string.Empty,
                    Count = 0,
                };

                // Update replaces the tile's content. Count 0 clears any badge number, and an
                // empty BackTitle blanks the back title.
                bluetooth_tile.Update(tileData);
            }

            // airplane mode
            ShellTile airplane_tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Airplane Mode"));
            // The match text contains a space, so it has to appear exactly that way in the pinned
            // tile's URI.
            if (airplane_tile != null)
            {
                StandardTileData tileData = new StandardTileData
                {
                    BackgroundImage = new Uri(airplane_image, UriKind.Relative),
                    Title = airplane_text,
                    BackContent = AppResources.TileAirplaneMessage,
                    BackTitle = string.Empty,
                    Count = 0,
                };

                airplane_tile.Update(tileData);
            }
        }

        /// <summary>
        /// Everything here depends on optLiveTiles. When it is false, the primary, Wi-Fi and mobile
        /// tiles keep whatever content they were last given.
        /// </summary>
        private void UpdateStartScreenLiveTiles()
        {
            if(optLiveTiles == true) {
                // update live primary tile
                ShellTile tile_primary = ShellTile.ActiveTiles.First();
                // First() takes the first entry in ActiveTiles, which this code treats as the
                // app's primary tile.
                if (tile_primary != null)
                {
                    StandardTileData tileData = new StandardTileData();
                    // The front image shows the Wi-Fi state and the back image shows the cellular
                    // data state, so the flipping tile reports both radios.
                    string background_front = DeviceNetworkInformation.IsWiFiEnabled ? "/Images/main-front-on.png" : "/Images/main-front-off.png";
                    string background_back = DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/main-back-on.png" : "/Images/main-back-off.png";                    

                    tileData.Title = String.Empty;
                    tileData.BackgroundImage = new Uri(background_front, UriKind.Relative);
                    tileData.Count = 0;
                    tileData.BackTitle = String.Empty;
                    tileData.BackBackgroundImage = new Uri(background_back, UriKind.Relative);
                    tileData.BackContent = String.Empty;

                    tile_primary.Update(tileData);
                }

                // These localized words become the back titles in upper case. For example, when
                // Wi-Fi is enabled, the Wi-Fi tile's back title is AppResources.On upper-cased.
                string wifi_text = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.On : AppResources.Off;
                string mobile_text = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.On : AppResources.Off;
                String mobile_network_name = DeviceNetworkInformation.CellularMobileOperator;
                // These are the standard images, and the switch below overrides them for the known
                // styles.
                string wifi_image = DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-on.png" : "/Images/tile-wifi-off.png";
                string mobile_image = DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-on.png" : "/Images/tile-mobile-off.png";

                // Any value other than these three cases keeps the standard on/off images chosen
                // above.
                switch (optLiveTileType)
                {
                    case "FULL":
                        wifi_image = DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-full-on.png" : "/Images/tile-wifi-full-off.png";
                        mobile_image = DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-full-on.png" : "/Images/tile-mobile-full-off.png";                                
                        break;
                    case "PEEK":
                        wifi_image = DeviceNetworkInformation.IsWiFiEnabled ? "/Images/tile-wifi-peek-on.png" : "/Images/tile-wifi-peek-off.png";
                        mobile_image = DeviceNetworkInformation.IsCellularDataEnabled ? "/Images/tile-mobile-peek-on.png" : "/Images/tile-mobile-peek-off.png";
                        break;
                    case "TEXT":
                        // In TEXT mode the image paths come from localized resources, so each
                        // language can point to its own text image. Each path is still turned into
                        // a relative Uri below.
                        wifi_image = DeviceNetworkInformation.IsWiFiEnabled ? AppResources.TileImageWiFiTextOn : AppResources.TileImageWiFiTextOff;
                        mobile_image = DeviceNetworkInformation.IsCellularDataEnabled ? AppResources.TileImageDataTextOn : AppResources.TileImageDataTextOff;
                        break;
                }

                // update Wi-Fi tile
                ShellTile wifi_tile =
                    ShellTile.ActiveTiles.FirstOrDefault(
                        x => x.NavigationUri.ToString().Contains("Action=Wi-Fi"));

                // A Wi-Fi tile that is not pinned is skipped without error.
                if (wifi_tile != null)
                {
                    StandardTileData tileData = new StandardTileData
                    {
                        BackgroundImage = new Uri(wifi_image, UriKind.Relative),
                        Title = AppResources.WiFi,
                        BackContent = AppResources.TileWiFiMessage,
                        BackTitle = wifi_text.ToUpper(),
                        Count = 0,
                    };

                    // The front shows a style image chosen from the Wi-Fi state, and the back
                    // shows the message plus ON or OFF.
                    wifi_tile.Update(tileData);
                }
                
                // update mobile data tile
                ShellTile mobile_tile =
                    ShellTile.ActiveTiles.FirstOrDefault(
                        x => x.NavigationUri.ToString().Contains("Action=Mobile Data"));

                // The mobile data tile follows the same pattern, keyed on IsCellularDataEnabled.
                if (mobile_tile != null)
                {
                    StandardTileData tileData = new StandardTileData
                    {
                        BackgroundImage = new Uri(mobile_image, UriKind.Relative),
                        Title = AppResources.MobileData,
                        BackContent = AppResources.TileDataMessage,
                        BackTitle = mobile_text.ToUpper(),
                        Count = 0
                    };

                    mobile_tile.Update(tileData);
                }
            }
        }

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The flag lets only the first constructed agent subscribe, so later instances do not
            // add duplicate handlers. The subscription goes through the dispatcher so that it runs
            // on the UI thread.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With no debugger attached, this handler does nothing, so the exception is not marked
            // handled.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {

            // Order matters. The three loaders fill the fields that the two update methods read.
            // If an update ran before its loader, it would use the field defaults instead.
            GetCurrentLiveTilesSetting();
            GetCurrentLiveTileTypeSetting();
            GetCurrentOtherTileTypeSetting();
            // The live tiles go first, then the Bluetooth and airplane tiles. The two updates
            // touch separate tiles, so neither one depends on the other's result.
            UpdateStartScreenLiveTiles();
            UpdateStartScreenOtherTiles();

            // Signals the scheduler that this run has finished. It is called only after both tile
            // updates return.
            NotifyComplete();
        }
    }



}

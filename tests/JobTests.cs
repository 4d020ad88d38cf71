using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace NetworkDashboard.Tests
{
    // one test a job of ../shared/PHONE.md
    public class JobTests : AppOnPhone
    {
        [Fact]
        public void Dashboard_ShowsTheFourConnectionsAfterTheFirstLaunchsHistory()
        {
            // Open(0) goes to the manifest's DefaultTask page; the pivot line without a title and
            // with History bracketed is the About page, reached by a pending navigation.
            phone.Open(0);
            Assert.Contains("Main | [History]", Lines);

            // With one page on the back stack, Back pops it and revisits the dashboard instance
            // that was kept, rather than closing the app.
            phone.Back();
            // Assert.Equal checks the whole screen in order (visible text blocks, one "- " row per
            // realised list item, then the app bar), so any added visible element breaks it.
            Assert.Equal(new[]
            {
                "NETWORK DASHBOARD",
                "Available",
                "- [image /Images/wifi.png] | Wi-Fi | ON | You're using{0}Wi-Fi{0}of an unknown network. ON",
                "- [image /Images/mobile.png] | Mobile Data | ON | ON",
                "- [image /Images/bluetooth.png] | Bluetooth | Bluetooth is Enabled",
                "- [image /Images/airplane.png] | Airplane Mode | Airplane Mode is On",
                "[app bar] About | Settings",
            }, Lines);
            Assert.Equal("Dashboard", phone.Tiles[0].Data.Title);
            Assert.Equal("/Images/main.png", phone.Tiles[0].Data.BackgroundImage.OriginalString);
            Assert.Equal("Tap Here Network Dashboard", phone.Tiles[0].Data.BackContent);
        }

        [Fact]
        public void LiveStatus_FollowsTheRadiosAndRefreshesOnComingBack()
        {
            Launch();
            List<string> changed = new List<string>();
            ((INotifyPropertyChanged)Item("Wi-Fi")).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // SetWiFi raises the app's NetworkChanged handler inside Do; "Available" stays because
            // mobile data is still on.
            phone.SetWiFi(false);
            Assert.Contains("- [image /Images/wifi-off.png] | Wi-Fi | OFF | You're using{0}Wi-Fi{0}of an unknown network. OFF", Lines);
            Assert.Contains("DisplayNotification", changed);
            Assert.Contains("Available", Lines);

            // With both radios off, the status line is expected to become "Not Available".
            phone.SetData(false);
            Assert.Contains("- [image /Images/mobile-off.png] | Mobile Data | OFF | OFF", Lines);
            Assert.Contains("Not Available", Lines);

            phone.Tap("About");
            // The operator changes while the About page shows; Back then re-raises Navigated,
            // NavigatedTo and Loaded on the kept dashboard page, which is where the new name must
            // be picked up.
            phone.Operator = "Vodafone";
            phone.Back();
            Assert.Contains("- [image /Images/mobile-off.png] | Vodafone | OFF | Vodafone is OFF", Lines);
        }

        [Fact]
        public void ListItem_OpensItsConnectionSettings()
        {
            Launch();
            foreach (string[] item in new[] { new[] { "Wi-Fi", "WiFi" }, new[] { "Mobile Data", "Cellular" }, new[] { "Bluetooth", "Bluetooth" }, new[] { "Airplane Mode", "AirplaneMode" } })
            {
                // A tap on list text selects that item (SelectedItem), and the app is expected to
                // answer with a settings task, shown as the phone's Task.
                phone.Tap(item[0]);
                Assert.Equal("Settings: " + item[1], phone.Task);
                // Back from a task raises Activated(true) and returns to the same page, whose app
                // bar proves it is the dashboard again.
                phone.Back();
                Assert.Contains("[app bar] About | Settings", Lines);
            }
        }

        [Fact]
        public void PinAndUnpin_MakeAndRemoveTheStartTile()
        {
            Launch();
            // Hold finds the list item showing "Wi-Fi", then the context-menu entry with that
            // header; Tile matches "/MainPage.xaml?Action=Wi-Fi".
            phone.Hold("Wi-Fi", "pin to start");
            Assert.Equal("Wi-Fi", Tile("Wi-Fi").Data.Title);
            Assert.Equal("/Images/tile-wifi.png", Image("Wi-Fi"));
            Assert.True(Pinned("Wi-Fi"));

            phone.Hold("Wi-Fi", "unpin from start");
            // SingleOrDefault gives null once the tile is gone.
            Assert.Null(Tile("Wi-Fi"));
            Assert.False(Pinned("Wi-Fi"));
        }

        [Fact]
        public void PinnedTile_OpensItsSettingsAndTheAppExitsOnReturn()
        {
            Launch();
            phone.Hold("Airplane Mode", "pin to start");
            // Home raises Deactivated and tombstones the app with its page stack.
            phone.Home();

            // Tile 1 launches its own URI; Start clears the tombstone, so after the app ends the
            // screen is exactly "Start screen" with no resume hint.
            phone.Open(1);
            Assert.Equal("Settings: AirplaneMode", phone.Task);
            phone.Back();
            Assert.Null(phone.Page);
            Assert.Equal("Start screen", phone.Screen());
        }

        [Fact]
        public void About_OpensOnMainWithTheVersion()
        {
            Launch();
            phone.Tap("About");
            Assert.Contains("[Main] | History", Lines);
            Assert.Contains("Network Dashboard v1.0.0.0 1.0.0.0", Lines);
        }

        [Fact]
        public void LiveTilesToggle_MakesPinnedTilesLiveAndSwitchesTheBackgroundTask()
        {
            Launch();
            phone.Hold("Wi-Fi", "pin to start");
            Settings("live tiles");

            // The toggle is found by its Header and flips only if enabled; the test expects live
            // tiles to turn the background task on too.
            phone.Tap("Live tiles");
            Assert.Equal("ON", Read("livetiles.txt"));
            Assert.Equal("/Images/tile-wifi-on.png", Image("Wi-Fi"));
            Assert.Equal("ON", Tile("Wi-Fi").Data.BackTitle);
            Assert.Contains("[toggle] Background task: on", Lines);
            Assert.NotNull(ScheduledActionService.Find("NetworkDashboardScheduled"));

            phone.Tap("Live tiles");
            Assert.Equal("OFF", Read("livetiles.txt"));
            Assert.Equal("/Images/tile-wifi.png", Image("Wi-Fi"));
            Assert.Equal("OFF", Read("background.txt"));
            // An empty Actions list means the periodic task was removed, not just switched off.
            Assert.Empty(phone.Actions);
        }

        [Fact]
        public void BackgroundToggle_SchedulesTheTaskOrFallsBackWithBNSError()
        {
            Launch();
            Settings("live tiles");
            phone.Tap("Background task");
            Assert.IsType<PeriodicTask>(ScheduledActionService.Find("NetworkDashboardScheduled"));
            Assert.Equal("ON", Read("background.txt"));
            phone.Tap("Background task");
            Assert.Empty(phone.Actions);
            Assert.Equal("OFF", Read("background.txt"));

            phone.BackgroundTasks = false;
            // With background tasks barred in settings, scheduling is expected to fail into a
            // message box and leave the toggle off. Message is cleared at the start of the next
            // command, so it is read right away.
            phone.Tap("Background task");
            Assert.Equal("BNS Error", phone.Message);
            Assert.Contains("[toggle] Background task: off", Lines);
            Assert.Empty(phone.Actions);
        }

        [Fact]
        public void NetworkTileStyle_IsForTheFullVersion()
        {
            TrialThenFullVersion("network tiles", "Peek", "livetiletype.txt");
            phone.Hold("Mobile Data", "pin to start");
            Settings("live tiles");
            phone.Tap("Live tiles");
            phone.Tap("network tiles");
            Assert.DoesNotContain("Buy the full version to change the tile style.", Lines);
            phone.Tap("Peek");
            Assert.Equal("PEEK", Read("livetiletype.txt"));
            Assert.Equal("/Images/tile-mobile-peek-on.png", Image("Mobile Data"));
        }

        // on the trial a style is not saved and the notice opens the marketplace; then the full version is launched
        private void TrialThenFullVersion(string pivot, string style, string file)
        {
            // The style tap on the trial must save nothing; the notice is a tappable text that
            // opens the marketplace task.
            Launch();
            Settings(pivot);
            phone.Tap(style);
            Assert.Null(Read(file));
            phone.Tap("Buy the full version to change the tile style.");
            Assert.Equal("Marketplace: nothing can be bought here", phone.Task);

            // Home from a task does not raise Deactivated again (it was raised when the task
            // opened), and it tombstones. Open(0) then starts a fresh process that can see
            // FullVersion. Callers go straight to the dashboard list, so this second launch is
            // expected not to open About.
            phone.Home();
            phone.FullVersion = true;
            phone.Open(0);
        }

        [Fact]
        public void OtherTileStyle_IsForTheFullVersion()
        {
            TrialThenFullVersion("other tiles", "Full", "othertiletype.txt");
            phone.Hold("Bluetooth", "pin to start");
            Settings("other tiles");
            phone.Tap("Full");
            Assert.Equal("FULL", Read("othertiletype.txt"));
            Assert.Equal("/Images/tile-bluetooth-full.png", Image("Bluetooth"));
        }

        [Fact]
        public void Reminders_AreForTheFullVersionAndScheduleTheNextTime()
        {
            Launch();
            Settings("reminders");
            Assert.Contains("Buy the full version to use reminders.", Lines);
            Assert.Contains("[toggle] Wi-Fi reminder: off (disabled)", Lines);
            // Find returns an action that checks IsEnabled, so tapping the disabled toggle changes
            // nothing and no file is written.
            phone.Tap("Wi-Fi reminder");
            Assert.Null(Read("wifireminder.txt"));

            phone.Home();
            phone.FullVersion = true;
            phone.SetWiFi(false);
            phone.SetData(false);
            phone.Open(0);
            Settings("reminders");
            phone.Tap("Wi-Fi reminder");
            // SetTime parses "HH:mm" invariantly onto today's date and runs the setter inside
            // Call. The reminder is expected at the next 07:30: run at 08:00 it falls tomorrow, at
            // 06:00 today, hence the one-day range.
            phone.SetTime("timePicker", "07:30");
            Assert.Equal("07:30", Read("wifireminder.txt"));
            Reminder reminder = (Reminder)ScheduledActionService.Find("WiFiReminder");
            Assert.Equal(new TimeSpan(7, 30, 0), reminder.BeginTime.TimeOfDay);
            Assert.InRange(reminder.BeginTime, DateTime.Now, DateTime.Now.AddDays(1));
            Assert.Equal("/MainPage.xaml?Action=Wi-Fi", reminder.NavigationUri.OriginalString);

            phone.Tap("Mobile data reminder");
            phone.SetTime("timePicker2", "21:05");
            Assert.Equal("21:05", Read("datareminder.txt"));
            Assert.Equal("/MainPage.xaml?Action=Mobile Data", ((Reminder)ScheduledActionService.Find("DataReminder")).NavigationUri.OriginalString);

            phone.Tap("Wi-Fi reminder");
            Assert.Equal("OFF", Read("wifireminder.txt"));
            // Switching the reminder off must both write OFF and remove the scheduled reminder.
            Assert.Null(ScheduledActionService.Find("WiFiReminder"));
        }

        [Fact]
        public void Settings_AreReadBackOnLaunchAndAfterTombstoning()
        {
            phone.FullVersion = true;
            Launch();
            Settings("live tiles");
            phone.Tap("Live tiles");
            phone.Tap("network tiles");
            phone.Tap("Text");
            phone.Tap("reminders");
            phone.Tap("Wi-Fi reminder");
            phone.SetTime("timePicker", "06:15");
            // The first Back returns to the dashboard. The second, with an empty back stack,
            // raises Closing and kills the app without a tombstone, so the next Open is a real
            // launch.
            phone.Back();
            phone.Back();

            phone.Open(0);
            Settings("network tiles");
            // Lines[1] is the network tiles list row, which is expected to show Text saved from
            // the earlier session.
            Assert.Equal("- [image Wi-Fi{0}{0}ON] | [image Wi-Fi{0}{0}OFF] | Text", Lines[1]);
            phone.Tap("reminders");
            Assert.Contains("[toggle] Wi-Fi reminder: on", Lines);
            Assert.Contains("[time timePicker] 06:15", Lines);

            phone.Home();
            // Resume makes a new App and raises Activated(false), and Go builds the settings page
            // anew with a null page, so the toggle state must come from what was saved.
            phone.Resume();
            phone.Tap("live tiles");
            Assert.Contains("[toggle] Live tiles: on", Lines);
        }

        [Fact]
        public void Agent_UpdatesTheTilesFromTheRadiosAndCompletes()
        {
            Launch();
            phone.Hold("Wi-Fi", "pin to start");
            phone.Hold("Bluetooth", "pin to start");
            Settings("live tiles");
            phone.Tap("Live tiles");
            phone.Home();

            phone.SetWiFi(false);
            // The file is written straight into the store, so the agent must read the other-tile
            // style itself.
            Write("othertiletype.txt", "PEEK");
            // RunAgent needs the scheduled PeriodicTask and allowed background tasks. It loads the
            // agent in its own load context, restores Application.Current afterwards, and
            // AgentCompleted is expected to be set by the agent's run.
            Assert.True(phone.RunAgent());
            Assert.Equal("/Images/tile-wifi-off.png", Image("Wi-Fi"));
            Assert.Equal("OFF", Tile("Wi-Fi").Data.BackTitle);
            Assert.Equal("/Images/main-front-off.png", phone.Tiles[0].Data.BackgroundImage.OriginalString);
            Assert.Equal("/Images/main-back-on.png", phone.Tiles[0].Data.BackBackgroundImage.OriginalString);
            Assert.Equal("/Images/tile-bluetooth-peek.png", Image("Bluetooth"));
            Assert.True(phone.AgentCompleted);
        }

        [Fact]
        public void Licence_IsTrialUntilPaidAndIsCheckedAgainOnActivation()
        {
            Launch();
            Settings("network tiles");
            Assert.Contains("Buy the full version to change the tile style.", Lines);

            phone.Tap("Buy the full version to change the tile style.");
            // The licence changes while the marketplace task shows. Back raises Activated(true) on
            // the same page, so the notice can only disappear if the licence is checked again
            // then.
            phone.FullVersion = true;
            phone.Back();
            phone.Tap("other tiles");
            Assert.DoesNotContain("Buy the full version to change the tile style.", Lines);
        }
    }
}

/*
 * Drives the app through the inherited phone double and checks the rules the jobs depend on: when
 * History opens, which images and texts tiles get, how repeated and operator-named pins behave,
 * when reminders are registered, and how the stored background setting is matched to the periodic
 * task. Files written before Launch seed stored state. ScheduledActionService.Find then shows
 * whether an action is registered.
 */
using Microsoft.Phone.Scheduler;
using Xunit;

namespace NetworkDashboard.Tests
{
    // the rules, branches and error paths that the jobs rest on
    public class RuleTests : AppOnPhone
    {
        [Fact]
        public void History_OpensOnlyOnTheFirstLaunchAndAfterAnUpgrade()
        {
            Launch();
            phone.Back();
            // On a second open with the stored version left alone, the main page comes up with its
            // app bar instead of History.
            phone.Open(0);
            Assert.Contains("[app bar] About | Settings", Lines);

            phone.Back();
            Write("version.txt", "0.9.0.0");
            phone.Open(0);
            Assert.Contains("Main | [History]", Lines);
        }

        [Fact]
        public void MainTile_IsLiveWhileLiveTilesAreOn()
        {
            Launch();
            Settings("live tiles");
            phone.Tap("Live tiles");
            phone.Back();
            // Index 0 is the main tile; with live tiles on, both of its faces take the "-on"
            // images.
            Assert.Equal("/Images/main-front-on.png", phone.Tiles[0].Data.BackgroundImage.OriginalString);
            Assert.Equal("/Images/main-back-on.png", phone.Tiles[0].Data.BackBackgroundImage.OriginalString);
        }

        [Fact]
        public void Pin_OfATilePinnedAlreadyLeavesIt()
        {
            Launch();
            phone.Hold("Wi-Fi", "pin to start");
            // Pinning the same entry twice keeps the count at two, the main tile plus Wi-Fi, and
            // the app still shows a page.
            phone.Hold("Wi-Fi", "pin to start");
            Assert.Equal(2, phone.Tiles.Count);
            Assert.NotNull(phone.Page);
        }

        [Fact]
        public void Pin_OfMobileDataUnderTheOperatorsName()
        {
            phone.Operator = "Vodafone";
            Launch();
            // The mobile data row is listed under the operator's name, yet its tile is still
            // titled Mobile Data.
            phone.Hold("Vodafone", "pin to start");
            Assert.Equal("Mobile Data", Tile("Mobile Data").Data.Title);
            Assert.True(Pinned("Vodafone"));
            phone.Hold("Vodafone", "pin to start");
            Assert.NotNull(phone.Page);

            // Unpinning removes the tile and clears the pinned mark on the operator-named row.
            phone.Hold("Vodafone", "unpin from start");
            Assert.Null(Tile("Mobile Data"));
            Assert.False(Pinned("Vodafone"));
        }

        [Fact]
        public void Pin_FollowsLiveTilesAndTheStyles()
        {
            phone.FullVersion = true;
            Launch();
            Settings("live tiles");
            phone.Tap("Live tiles");
            phone.Tap("network tiles");
            // Network tiles are given the Text style and the other tiles Peek, and each pin below
            // is checked against its own style.
            phone.Tap("Text");
            phone.Tap("other tiles");
            phone.Tap("Peek");
            phone.Back();

            phone.Hold("Wi-Fi", "pin to start");
            Assert.Equal("Wi-Fi{0}{0}ON", Image("Wi-Fi"));
            Assert.Equal("Wi-Fi is on.", Tile("Wi-Fi").Data.BackContent);
            Assert.Equal("ON", Tile("Wi-Fi").Data.BackTitle);
            phone.Hold("Airplane Mode", "pin to start");
            Assert.Equal("/Images/tile-airplane-peek.png", Image("Airplane Mode"));
            Assert.Equal("Airplane Mode is On", Tile("Airplane Mode").Data.BackContent);
        }

        [Fact]
        public void Reminder_WaitsWhileItsRadioIsOnAndOpensItsSettings()
        {
            phone.FullVersion = true;
            Launch();
            Settings("reminders");
            phone.Tap("Wi-Fi reminder");
            phone.SetTime("timePicker", "07:30");
            // Wi-Fi is still on here, so setting a time registers no reminder yet.
            Assert.Null(ScheduledActionService.Find("WiFiReminder"));

            phone.Back();
            phone.SetWiFi(false);
            phone.Tap("About");
            phone.Back();
            // Once Wi-Fi is off, leaving and re-entering the page registers the reminder.
            Assert.NotNull(ScheduledActionService.Find("WiFiReminder"));

            phone.Home();
            Assert.True(phone.Remind("WiFiReminder"));
            Assert.Equal("Settings: WiFi", phone.Task);
            phone.Back();
            // Firing the reminder opens the Wi-Fi settings task, and Back from there leaves no app
            // page.
            Assert.Null(phone.Page);
        }

        [Fact]
        public void ReminderTimes_AreReadAtLaunchAndAnUnreadableOneTurnsItsReminderOff()
        {
            phone.FullVersion = true;
            phone.SetWiFi(false);
            phone.SetData(false);
            // Both radios are off, so neither reminder waits; "soon" cannot be read as a time and
            // turns the Wi-Fi reminder off, while 08:00 is scheduled.
            Write("wifireminder.txt", "soon");
            Write("datareminder.txt", "08:00");
            Launch();
            Assert.Null(ScheduledActionService.Find("WiFiReminder"));
            Assert.NotNull(ScheduledActionService.Find("DataReminder"));
            Settings("reminders");
            Assert.Contains("[toggle] Wi-Fi reminder: off", Lines);
            Assert.Contains("[toggle] Mobile data reminder: on", Lines);
        }

        [Fact]
        public void BackgroundSetting_IsReconciledWithThePeriodicTaskAtLaunch()
        {
            Write("background.txt", "ON");
            Launch();
            // ON with no periodic task registered is rewritten to OFF at launch.
            Assert.Equal("OFF", Read("background.txt"));
            Settings("live tiles");
            Assert.Contains("[toggle] Background task: off", Lines);

            phone.Tap("Background task");
            phone.Back();
            phone.Back();
            Write("background.txt", "OFF");
            phone.Open(0);
            // The toggle registered the task, so a stored OFF is turned back to ON on reopening.
            Assert.Equal("ON", Read("background.txt"));
            Assert.NotNull(ScheduledActionService.Find("NetworkDashboardScheduled"));
        }

        [Fact]
        public void Agent_LeavesTheNetworkTilesPlainWhileLiveTilesAreOff()
        {
            Launch();
            phone.Hold("Wi-Fi", "pin to start");
            Settings("live tiles");
            // The background task is turned on while live tiles stay off, so the agent run leaves
            // the Wi-Fi tile plain, keeps the main title Dashboard and still reports completion.
            phone.Tap("Background task");
            phone.Home();

            phone.SetWiFi(false);
            Assert.True(phone.RunAgent());
            Assert.Equal("/Images/tile-wifi.png", Image("Wi-Fi"));
            Assert.Equal("Dashboard", phone.Tiles[0].Data.Title);
            Assert.True(phone.AgentCompleted);
        }
    }
}

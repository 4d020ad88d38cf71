// Stand-in for the Windows Phone 8 SDK (Microsoft.Phone.*) and the phone toolkit, not the SDK itself:
// only the types and members that Network Dashboard, its agent and their XAML use. What they do on the
// phone (tiles, scheduled actions, radios, tasks, the licence) is kept and done by WindowsPhone.Phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        // the app's first frame is the one the phone navigates
        public PhoneApplicationFrame()
        {
            if (WindowsPhone.Phone.Current.Frame == null) WindowsPhone.Phone.Current.Frame = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        /// <summary>
        /// Nothing in this stub raises this event, unlike the SDK's frame, which raises it when a
        /// navigation fails.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal void RaiseNavigated(NavigationEventArgs e)
        {
            Navigated?.Invoke(this, e);
        }
    }

    public class Pivot : ItemsControl
    {
        private object selectedItem;

        public string Title { get; set; }

        public object SelectedItem
        {
            get { return selectedItem ?? Items.FirstOrDefault(); }
            set { selectedItem = value; }
        }

        internal override IEnumerable<object> ShownParts
        {
            get { return Items.Where(item => item == SelectedItem); }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        private bool? isChecked = false;

        public object Header { get; set; }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                // A null value raises Unchecked here, while the toolkit's ToggleSwitch raises its
                // Indeterminate event for null, which this stub lacks.
                isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime)
        {
            OldDateTime = oldDateTime;
            NewDateTime = newDateTime;
        }

        public DateTime? OldDateTime { get; private set; }

        public DateTime? NewDateTime { get; private set; }
    }

    public class TimePicker : Control
    {
        private DateTime? value;

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                DateTime? old = this.value;
                this.value = value;
                ValueChanged?.Invoke(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }
    }

    public class ContextMenu : ItemsControl
    {
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }

        public event EventHandler<RoutedEventArgs> Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return menus.TryGetValue(element, out menu) ? menu : null;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class ApplicationBar
    {
        public ApplicationBarMode Mode { get; set; }

        public double Opacity { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsMenuEnabled { get; set; }

        public IList Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ShellTileData
    {
        public string Title { get; set; }

        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public Uri BackBackgroundImage { get; set; }
    }

    public class ShellTile
    {
        internal ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        // the app's own tile first
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return WindowsPhone.Phone.Current.Tiles; }
        }

        public Uri NavigationUri { get; private set; }

        // what the tile shows: the fields that the updates set
        public StandardTileData Data { get; } = new StandardTileData();

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (ActiveTiles.Any(tile => tile.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("A tile with this NavigationUri is already pinned: " + navigationUri);
            ShellTile created = new ShellTile(navigationUri);
            created.Update(initialData);
            WindowsPhone.Phone.Current.Tiles.Add(created);
        }

        public void Update(ShellTileData data)
        {
            StandardTileData standard = data as StandardTileData ?? new StandardTileData();
            Data.Title = data.Title ?? Data.Title;
            Data.BackgroundImage = data.BackgroundImage ?? Data.BackgroundImage;
            Data.Count = standard.Count ?? Data.Count;
            Data.BackTitle = standard.BackTitle ?? Data.BackTitle;
            Data.BackContent = standard.BackContent ?? Data.BackContent;
            Data.BackBackgroundImage = standard.BackBackgroundImage ?? Data.BackBackgroundImage;
        }

        public void Delete()
        {
            WindowsPhone.Phone.Current.Tiles.Remove(this);
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool preserved)
        {
            IsApplicationInstancePreserved = preserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    // the app's lifetime object (App.xaml): the phone raises its events
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; internal set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated(bool preserved)
        {
            Activated?.Invoke(this, new ActivatedEventArgs(preserved));
        }

        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public DateTime BeginTime { get; set; }

        public DateTime ExpirationTime { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public class Reminder : ScheduledAction
    {
        public Reminder(string name) : base(name)
        {
        }

        public string Title { get; set; }

        public string Content { get; set; }

        public Uri NavigationUri { get; set; }
    }

    public static class ScheduledActionService
    {
        public static ScheduledAction Find(string name)
        {
            return WindowsPhone.Phone.Current.Actions.FirstOrDefault(action => action.Name == name);
        }

        public static void Add(ScheduledAction action)
        {
            if (Find(action.Name) != null)
                throw new InvalidOperationException("BNS Error: The action's name is already used");
            if (action is ScheduledTask && !WindowsPhone.Phone.Current.BackgroundTasks)
                throw new InvalidOperationException("BNS Error: The action is disabled");
            WindowsPhone.Phone.Current.Actions.Add(action);
        }

        public static void Remove(string name)
        {
            ScheduledAction action = Find(name);
            if (action == null)
                throw new InvalidOperationException("BNS Error: The action does not exist");
            WindowsPhone.Phone.Current.Actions.Remove(action);
        }
    }

    public abstract class ScheduledTaskAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            WindowsPhone.Phone.Current.AgentCompleted = true;
        }

        internal void Run(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType { WiFi, Bluetooth, Cellular, AirplaneMode }

    public class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show()
        {
            WindowsPhone.Phone.Current.PendingTask = "Settings: " + ConnectionSettingsType;
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            WindowsPhone.Phone.Current.PendingTask = "Marketplace: nothing can be bought here";
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public class NetworkNotificationEventArgs : EventArgs
    {
    }

    public static class DeviceNetworkInformation
    {
        public static bool IsWiFiEnabled
        {
            get { return WindowsPhone.Phone.Current.WiFi; }
        }

        public static bool IsCellularDataEnabled
        {
            get { return WindowsPhone.Phone.Current.Data; }
        }

        public static bool IsNetworkAvailable
        {
            // Here this is true when either the Wi-Fi or the cellular data flag is set, not from a
            // live connection check as in the SDK.
            get { return WindowsPhone.Phone.Current.WiFi || WindowsPhone.Phone.Current.Data; }
        }

        public static string CellularMobileOperator
        {
            get { return WindowsPhone.Phone.Current.Operator; }
        }

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged
        {
            add { WindowsPhone.Phone.Current.NetworkChanged += value; }
            remove { WindowsPhone.Phone.Current.NetworkChanged -= value; }
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        // the marketplace answers unpaid: nothing can be bought on this phone
        public bool IsTrial()
        {
            return !WindowsPhone.Phone.Current.FullVersion;
        }
    }
}

// a namespace that the agent's using lines name and nothing of it is used
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}

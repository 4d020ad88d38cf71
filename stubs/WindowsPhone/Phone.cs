// Stand-in for the Windows Phone 8 device that hosts Network Dashboard, not the phone itself. One Phone holds the
// device's state (radios, start tiles, scheduled actions, the licence, the screen) and does the phone's part: it
// installs and launches the app named in its manifest, navigates its pages, raises its lifetime events, shows tasks
// and message boxes, fires reminders, runs the background agent, and shows the screen as text.
// The start (stubs/Emulator) and the tests drive the app through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public class Phone
    {
        private readonly string app;
        private readonly XElement manifest;
        private Assembly running;
        private string task;
        private Uri current;
        private readonly List<KeyValuePair<Uri, PhoneApplicationPage>> back = new List<KeyValuePair<Uri, PhoneApplicationPage>>();
        private List<Uri> tombstone;

        internal bool FullVersion;
        internal PhoneApplicationFrame Frame;
        internal Uri Pending;
        internal string PendingTask;
        internal readonly Queue<Action> Dispatched = new Queue<Action>();
        internal EventHandler<NetworkNotificationEventArgs> NetworkChanged;

        // a new phone with the app (its assembly's name) freshly installed: its own tile, an empty isolated store
        public Phone(string app)
        {
            Current = this;
            this.app = app;
            manifest = Xaml.Read(new Process().LoadFromAssemblyName(new AssemblyName(app)), "WMAppManifest.xml").Element("App");
            Tiles.Add(new ShellTile(new Uri("/", UriKind.Relative)));
            Tiles[0].Data.Title = (string)manifest.Attribute("Title");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames()) store.DeleteFile(file);
            }
        }

        public static Phone Current { get; private set; }

        public bool WiFi { get; private set; } = true;

        public bool Data { get; private set; } = true;

        public string Operator { get; set; } = string.Empty;

        // Settings > background tasks: whether this app's may run
        public bool BackgroundTasks { get; set; } = true;

        public List<ShellTile> Tiles { get; } = new List<ShellTile>();

        public List<ScheduledAction> Actions { get; } = new List<ScheduledAction>();

        // the message box that the last command brought up
        public string Message { get; internal set; }

        public bool AgentCompleted { get; internal set; }

        // the task screen (settings, marketplace) shown while the app is left for it
        public string Task
        {
            get { return task; }
        }

        // the app's page on the screen, if the app shows
        public PhoneApplicationPage Page
        {
            get { return running == null || task != null ? null : (PhoneApplicationPage)Frame.Content; }
        }

        public bool Open(int tile)
        {
            if (tile < 0 || tile >= Tiles.Count) return false;
            Uri uri = tile > 0 ? Tiles[tile].NavigationUri
                : new Uri("/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage"), UriKind.Relative);
            Do(() => Launch(uri));
            return true;
        }

        // the reminder goes off and is tapped
        public bool Remind(string name)
        {
            // The reminder fires on command, whatever its BeginTime. The real phone shows it only
            // when that time comes.
            Reminder reminder = ScheduledActionService.Find(name) as Reminder;
            if (reminder == null) return false;
            Actions.Remove(reminder);
            Do(() => Launch(reminder.NavigationUri));
            return true;
        }

        public bool Back()
        {
            if (running == null) return false;
            Do(() =>
            {
                if (task != null)
                {
                    task = null;
                    if (Call(() => PhoneApplicationService.Current?.RaiseActivated(true))) Go(current, (PhoneApplicationPage)Frame.Content);
                }
                else if (back.Count == 0)
                {
                    if (Call(() => PhoneApplicationService.Current?.RaiseClosing())) Kill();
                }
                else
                {
                    KeyValuePair<Uri, PhoneApplicationPage> previous = back[back.Count - 1];
                    back.RemoveAt(back.Count - 1);
                    Go(previous.Key, previous.Value);
                }
            });
            return true;
        }

        // the start button: the app is left, and tombstoned
        public bool Home()
        {
            if (running == null) return false;
            // The real phone first keeps a left app dormant in memory and tombstones it only when
            // it needs the memory. This stub always ends the process here and keeps only the page
            // URIs, so every resume builds a new App and new pages.
            Do(() =>
            {
                if (task == null && !Call(() => PhoneApplicationService.Current?.RaiseDeactivated())) return;
                List<Uri> pages = back.Select(page => page.Key).Concat(new[] { current }).ToList();
                Kill();
                tombstone = pages;
            });
            return true;
        }

        // back into a tombstoned app: a new App, Activated, the last page made anew
        public bool Resume()
        {
            if (tombstone == null) return false;
            Do(() =>
            {
                List<Uri> pages = tombstone;
                if (!Start() || !Call(() => PhoneApplicationService.Current?.RaiseActivated(false))) return;
                back.AddRange(pages.Take(pages.Count - 1).Select(uri => new KeyValuePair<Uri, PhoneApplicationPage>(uri, null)));
                Go(pages.Last(), null);
            });
            return true;
        }

        public bool Tap(string text)
        {
            return Touch(text, null);
        }

        // tap and hold the list item that shows text, then the entry menu of its context menu
        public bool Hold(string text, string menu)
        {
            return Touch(text, menu);
        }

        // the time picker of that x:Name, set to "HH:mm"
        public bool SetTime(string name, string time)
        {
            TimePicker picker = Page == null ? null : Page.FindName(name) as TimePicker;
            DateTime value;
            if (picker == null || !picker.IsEnabled || !Shown(Page).Contains(picker)
                || !DateTime.TryParseExact(time, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out value)) return false;
            Do(() => Call(() => picker.Value = value));
            return true;
        }

        public void SetWiFi(bool on)
        {
            Do(() => { WiFi = on; NetworkAvailabilityChanged(); });
        }

        public void SetData(bool on)
        {
            Do(() => { Data = on; NetworkAvailabilityChanged(); });
        }

        // the background agent runs now, in a process of its own, if its periodic task is scheduled and may run
        public bool RunAgent()
        {
            // The agent runs only on command here. The real phone schedules periodic agents
            // itself, at intervals of its own choosing.
            PeriodicTask scheduled = Actions.OfType<PeriodicTask>().FirstOrDefault();
            if (scheduled == null || !BackgroundTasks) return false;
            XElement agent = manifest.Descendants("BackgroundServiceAgent").First();
            Do(() =>
            {
                Application foreground = Application.Current;
                Application process = new Application();
                AgentCompleted = false;
                try
                {
                    Type type = new Process().LoadFromAssemblyName(new AssemblyName((string)agent.Attribute("Source"))).GetType((string)agent.Attribute("Type"));
                    ScheduledTaskAgent created = (ScheduledTaskAgent)Activator.CreateInstance(type);
                    while (Dispatched.Count > 0) Dispatched.Dequeue()();
                    created.Run(scheduled);
                }
                catch (Exception ex)
                {
                    process.RaiseUnhandledException(new ApplicationUnhandledExceptionEventArgs(ex, false));
                }
                finally
                {
                    Application.Current = foreground;
                }
            });
            return true;
        }

        // the screen as text: the start screen, a task, or the app's page with its app bar; and a message box
        public string Screen()
        {
            List<string> lines = new List<string>();
            if (running == null)
                lines.Add(tombstone == null ? "Start screen" : "Start screen (" + (string)manifest.Attribute("Title") + " is in the background: resume)");
            else if (task != null)
                lines.Add(task);
            else
            {
                lines.AddRange(Shown(Page).SelectMany(Show));
                ApplicationBar bar = Page.ApplicationBar;
                if (bar != null && bar.IsVisible)
                    lines.Add("[app bar] " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarIconButton>().Select(button => button.Text)));
            }
            if (Message != null) lines.Add("[message box] " + Message + " [ok]");
            return string.Join(Environment.NewLine, lines);
        }

        private static IEnumerable<string> Show(object element)
        {
            switch (element)
            {
                case TextBlock block:
                    return string.IsNullOrEmpty(block.Text) ? new string[0] : new[] { block.Text };
                case Image image:
                    return new[] { "[image " + image.Source + "]" };
                case ToggleSwitch toggle:
                    return new[] { "[toggle] " + toggle.Header + ": " + (toggle.IsChecked == true ? "on" : "off") + (toggle.IsEnabled ? "" : " (disabled)") };
                case TimePicker picker:
                    return new[] { "[time " + picker.Name + "] " + (picker.Value.HasValue ? picker.Value.Value.ToString("HH:mm") : "--:--") + (picker.IsEnabled ? "" : " (disabled)") };
                case Pivot pivot:
                    return new[] { (pivot.Title == null ? "" : pivot.Title + ": ") + string.Join(" | ", pivot.Items.Cast<PivotItem>().Select(item => item == pivot.SelectedItem ? "[" + Header(item) + "]" : Header(item))) };
                case ListBox list:
                    return list.Realised.Select(item => "- " + string.Join(" | ", Shown(item.Value).SelectMany(Show)));
            }
            return new string[0];
        }

        private static string Header(PivotItem item)
        {
            return (item.Header ?? item.Name).ToString();
        }

        private static IEnumerable<object> Shown(object element)
        {
            FrameworkElement shown = element as FrameworkElement;
            if (shown == null) return new[] { element };
            if (shown.Visibility == Visibility.Collapsed) return Enumerable.Empty<object>();
            return new[] { element }.Concat(shown.ShownParts.SelectMany(Shown));
        }

        private static IEnumerable<FrameworkElement> Elements(object element)
        {
            FrameworkElement loaded = element as FrameworkElement;
            return loaded == null ? Enumerable.Empty<FrameworkElement>() : new[] { loaded }.Concat(loaded.Parts.SelectMany(Elements));
        }

        private bool Touch(string text, string menu)
        {
            Action touch = Find(text, menu);
            if (touch == null) return false;
            Do(() => Call(touch));
            return true;
        }

        // what shows text on the page: a toggle, a tappable text, a pivot header, a list item, an app bar button
        private Action Find(string text, string menu)
        {
            if (Page == null) return null;
            foreach (object element in Shown(Page))
            {
                ToggleSwitch toggle = element as ToggleSwitch;
                TextBlock block = element as TextBlock;
                Pivot pivot = element as Pivot;
                ListBox list = element as ListBox;
                if (menu == null && toggle != null && Equals(toggle.Header, text))
                    return () => { if (toggle.IsEnabled) toggle.IsChecked = toggle.IsChecked != true; };
                if (menu == null && block != null && block.IsTappable && block.Text == text)
                    return block.RaiseTap;
                PivotItem header = pivot == null || menu != null ? null : pivot.Items.Cast<PivotItem>().FirstOrDefault(item => Header(item) == text);
                if (header != null)
                    return () => pivot.SelectedItem = header;
                KeyValuePair<object, object> touched = list == null ? default(KeyValuePair<object, object>)
                    : list.Realised.FirstOrDefault(item => Shown(item.Value).OfType<TextBlock>().Any(shown => shown.Text == text));
                if (touched.Key != null && menu == null)
                    return () => list.SelectedItem = touched.Key;
                if (touched.Key != null)
                    return Shown(touched.Value).OfType<DependencyObject>().Select(ContextMenuService.GetContextMenu)
                        .Where(found => found != null).SelectMany(found => found.Items.OfType<MenuItem>())
                        .Where(entry => Equals(entry.Header, menu)).Select(entry => (Action)entry.RaiseClick).FirstOrDefault();
            }
            ApplicationBar bar = Page.ApplicationBar;
            if (menu != null || bar == null || !bar.IsVisible) return null;
            return bar.Buttons.Cast<ApplicationBarIconButton>().Where(button => button.Text == text).Select(button => (Action)button.RaiseClick).FirstOrDefault();
        }

        private void NetworkAvailabilityChanged()
        {
            if (NetworkChanged != null) Call(() => NetworkChanged(null, new NetworkNotificationEventArgs()));
        }

        // a command: the message box of the last one goes, and what the app's handlers asked for follows
        private void Do(Action command)
        {
            Message = null;
            command();
            while (running != null)
            {
                if (Dispatched.Count > 0)
                    Call(Dispatched.Dequeue());
                else if (Pending != null)
                {
                    Uri uri = Pending;
                    Pending = null;
                    back.Add(new KeyValuePair<Uri, PhoneApplicationPage>(current, (PhoneApplicationPage)Frame.Content));
                    Go(uri, null);
                }
                else if (PendingTask != null)
                {
                    task = PendingTask;
                    PendingTask = null;
                    Call(() => PhoneApplicationService.Current?.RaiseDeactivated());
                }
                else break;
            }
        }

        private void Launch(Uri uri)
        {
            if (Start() && Call(() => PhoneApplicationService.Current?.RaiseLaunching())) Go(uri, null);
        }

        // a new process of the app, and its App (App.xaml's x:Class)
        private bool Start()
        {
            Kill();
            tombstone = null;
            running = new Process().LoadFromAssemblyName(new AssemblyName(app));
            return Call(() => Activator.CreateInstance(Xaml.ClassOf(running, "App.xaml")));
        }

        // on every visit: the page made from its XAML's x:Class if it has to be, OnNavigatedTo, then Loaded
        private void Go(Uri uri, PhoneApplicationPage page)
        {
            string file = uri.OriginalString.Split('?')[0].TrimStart('/');
            if (page == null && !Call(() => page = (PhoneApplicationPage)Activator.CreateInstance(Xaml.ClassOf(running, file)))) return;
            current = uri;
            Frame.Content = page;
            page.NavigationService = new NavigationService();
            page.NavigationContext = new NavigationContext(uri);
            NavigationEventArgs e = new NavigationEventArgs(uri);
            if (!Call(() => Frame.RaiseNavigated(e)) || !Call(() => page.RaiseNavigatedTo(e))) return;
            foreach (FrameworkElement element in Elements(page).ToList())
            {
                if (!Call(element.RaiseLoaded)) return;
            }
        }

        // the app's code runs; what it throws goes to Application.UnhandledException and, unless handled, closes the app
        private bool Call(Action code)
        {
            if (running == null) return false;
            try
            {
                code();
                return true;
            }
            catch (Exception ex)
            {
                ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex is TargetInvocationException ? ex.InnerException : ex, false);
                Application.Current?.RaiseUnhandledException(e);
                if (!e.Handled) Kill();
                return false;
            }
        }

        private void Kill()
        {
            running = null;
            task = null;
            current = null;
            Frame = null;
            Pending = null;
            PendingTask = null;
            back.Clear();
            Dispatched.Clear();
            NetworkChanged = null;
            Application.Current = null;
            PhoneApplicationService.Current = null;
        }

        // a process of the phone: the app's or the agent's own assemblies loaded anew, the stand-in shared
        private class Process : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name == typeof(Phone).Assembly.GetName().Name || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }
    }
}

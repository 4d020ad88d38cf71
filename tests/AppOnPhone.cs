using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone;
using Xunit;

// the stand-in phone and the isolated store are shared: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkDashboard.Tests
{
    // Network Dashboard freshly installed on a new stand-in phone, driven as a user does
    public abstract class AppOnPhone
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts on a new phone with a
        /// freshly installed app.
        /// </summary>
        protected readonly Phone phone = new Phone("NetworkDashboard");

        protected string[] Lines
        {
            get { return phone.Screen().Split(Environment.NewLine); }
        }

        // the first launch, and back from the About page that it opens
        protected void Launch()
        {
            phone.Open(0);
            phone.Back();
        }

        // the settings page, on one of its pivot items
        protected void Settings(string pivot)
        {
            phone.Tap("Settings");
            phone.Tap(pivot);
        }

        protected ShellTile Tile(string action)
        {
            // This is null while the tile is unpinned. It throws if two tiles share the navigation
            // URI.
            return phone.Tiles.SingleOrDefault(tile => tile.NavigationUri.OriginalString == "/MainPage.xaml?Action=" + action);
        }

        protected string Image(string action)
        {
            // Use this only for a pinned tile, because Tile returns null otherwise.
            return Tile(action).Data.BackgroundImage.OriginalString;
        }

        // the dashboard's list item of that title
        protected object Item(string title)
        {
            // Single throws unless exactly one list item has that title, so a renamed or
            // duplicated item fails here.
            return ((ListBox)phone.Page.FindName("tilelist")).ItemsSource.Cast<object>()
                .Single(tile => (string)tile.GetType().GetProperty("Title").GetValue(tile) == title);
        }

        protected bool Pinned(string title)
        {
            object item = Item(title);
            return (bool)item.GetType().GetProperty("Pinned").GetValue(item);
        }

        protected static string Read(string file)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Null means the setting was never written, which the trial tests use to show a
                // tap was not saved.
                if (!store.FileExists(file)) return null;
                using (StreamReader reader = new StreamReader(store.OpenFile(file, FileMode.Open)))
                {
                    return reader.ReadLine();
                }
            }
        }

        protected static void Write(string file, string line)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(file, FileMode.Create)))
            {
                writer.WriteLine(line);
            }
        }
    }
}

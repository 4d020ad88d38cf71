/*
 * Shows the about page: each time it is navigated to, it opens the pivot item named by the text
 * after the last "=" in the navigation URI and fills in the version line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace NetworkDashboard
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            //determine which Pivot item should be selected
            string selectedPivotItem = e.Uri.OriginalString.Split('=').Last();
            // Single throws unless exactly one pivot item has that name; a URI with no "=" passes
            // its whole string, which matches no item name.
            PivotItem item = MainPivot.Items.Cast<PivotItem>().Single(i => i.Name == selectedPivotItem);
            MainPivot.SelectedItem = item;

            textVersion.Text = AppResources.Version + " " + App.Version;

            base.OnNavigatedTo(e);
        }
    }
}

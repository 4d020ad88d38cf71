// Stand-in for the Windows Phone's Silverlight controls (System.Windows.Controls), not Silverlight itself:
// only the controls and members that Network Dashboard and its XAML use. No drawing, no layout.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    /// <summary>
    /// These args have no AddedItems or RemovedItems, unlike Silverlight's, so handlers must read
    /// SelectedItem themselves.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }

        internal override IEnumerable<object> Parts
        {
            get { return Content == null ? Enumerable.Empty<object>() : new[] { Content }; }
        }

        internal override void Add(object child)
        {
            Content = child;
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<object> Parts
        {
            get { return Content == null ? Enumerable.Empty<object>() : new[] { Content }; }
        }

        internal override void Add(object child)
        {
            Content = (UIElement)child;
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override IEnumerable<object> Parts
        {
            get { return Children; }
        }

        internal override void Add(object child)
        {
            Children.Add((UIElement)child);
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        /// <summary>
        /// In Silverlight, Source is an ImageSource, not a string path as it is in this stub.
        /// </summary>
        public string Source { get; set; }
    }

    public class ItemsControl : Control
    {
        public List<object> Items { get; } = new List<object>();

        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        internal override IEnumerable<object> Parts
        {
            get { return Items; }
        }

        internal override void Add(object child)
        {
            Items.Add(child);
        }

        internal IEnumerable<object> Source
        {
            get { return (ItemsSource ?? Items).Cast<object>(); }
        }

        // the items as the phone shows them: each made from ItemTemplate when it is shown or touched
        internal IEnumerable<KeyValuePair<object, object>> Realised
        {
            get
            {
                return Source.Select(item => new KeyValuePair<object, object>(item,
                    ItemTemplate == null ? new TextBlock { Text = item.ToString() } : ItemTemplate.LoadContent(item)));
            }
        }
    }

    public class ListBox : ItemsControl
    {
        private object selectedItem;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value) return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public int SelectedIndex
        {
            get { return Source.ToList().IndexOf(selectedItem); }
            set { SelectedItem = value < 0 ? null : Source.ElementAt(value); }
        }
    }
}

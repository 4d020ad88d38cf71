/*
 * Holds the display state of one dashboard tile as bindable properties; each setter stores the
 * value and then raises PropertyChanged with that property's name so listeners can refresh.
 * Setting Notification also sets the DisplayNotification flag.
 */
using System;
using System.ComponentModel;

namespace NetworkDashboard
{
    public class TileItem: INotifyPropertyChanged
    {
        #region notifying props
        /// <summary>
        /// Backing fields start as empty strings and false, so getters return non-null text until a
        /// setter assigns null.
        /// </summary>
        private string _ImageUri = String.Empty;
        private string _Title = String.Empty;
        private string _Notification = String.Empty;
        private bool _DisplayNotification = false;
        private string _Message = String.Empty;
        private string _GroupTag = String.Empty;
        private bool _Pinned = false;
        #endregion

        #region properties
        public string ImageUri
        {
            get { return _ImageUri; }
            set { _ImageUri = value; NotifyPropertyChanged("ImageUri"); }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; NotifyPropertyChanged("Title"); }
        }

        public string Notification
        {
            get { return _Notification; }
            set 
            {
                _Notification = value; 
                // Null and empty both count as no notification: "" sets the flag false, while "3"
                // sets it true.
                if (String.IsNullOrEmpty(_Notification))
                {
                    _DisplayNotification = false;
                }
                else
                {
                    _DisplayNotification = true;
                }
                NotifyPropertyChanged("Notification"); 
                // The flag is raised here too because it changed without going through its own
                // setter, so listeners to it would otherwise not be told.
                NotifyPropertyChanged("DisplayNotification");
            }
        }

        public bool DisplayNotification
        {
            get { return _DisplayNotification; }
            // A value set here can disagree with Notification until Notification is next assigned,
            // which recomputes the flag.
            set { _DisplayNotification = value; NotifyPropertyChanged("DisplayNotification"); }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; NotifyPropertyChanged("Message"); }
        }

        public string GroupTag
        {
            get { return _GroupTag; }
            set { _GroupTag = value; NotifyPropertyChanged("GroupTag"); }
        }

        public bool Pinned
        {
            get { return _Pinned; }
            set { _Pinned = value; NotifyPropertyChanged("Pinned"); }
        }
        #endregion
         
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Raising is skipped when no handler is attached.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

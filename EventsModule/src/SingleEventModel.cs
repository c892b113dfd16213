/*
 * Holds one event's state as bindable properties. Every setter except DisplayStyle stores its
 * value and then raises PropertyChanged with the property's name, so a WPF binding sees each
 * change. No property checks its value or relates it to another. DoLog starts true; the rest start
 * at their type defaults.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace EventsModule
{
    public class SingleEventModel : INotifyPropertyChanged
    {
        private string _value;
        private Brush _color;
        private int _byteindex;
        private string _bitindex;
        private bool _updating;
        private bool _isset;
        private bool _settoclear;       
        private bool _isautoclear;
        /// <summary>
        /// Starts true, so logging is on unless DoLog is set false.
        /// </summary>
        private bool _dolog = true;
        private string _name;
        private string _header;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The ?. skips the call when nothing is subscribed. Derived classes can override this to
        /// act on every change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Value
        {
            get { return _value; }
            // Raises the event even when the new value equals the old one, so listeners are
            // notified on every assignment.
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }
        public Brush Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged(nameof(Color)); }
        }
        public int ByteIndex
        {
            get { return _byteindex; }
            set { _byteindex = value; OnPropertyChanged(nameof(ByteIndex)); }
        }
        public string BitIndex
        {
            get { return _bitindex; }
            set { _bitindex = value; OnPropertyChanged(nameof(BitIndex)); }
        }
        public bool Updating
        {
            get => _updating;
            set { _updating = value; OnPropertyChanged(nameof(Updating)); }
        }
        public bool IsSet
        {
            get => _isset;
            set { _isset = value; OnPropertyChanged(nameof(IsSet)); }
        }
        public bool SetToClear
        {
            get => _settoclear;
            set { _settoclear = value; OnPropertyChanged(nameof(SetToClear)); }
        }
        /// <summary>
        /// Unlike the other properties, this one raises no PropertyChanged, so assigning it after
        /// binding does not by itself update a bound control.
        /// </summary>
        public string DisplayStyle
        {
            get;
            set;
        }
        public bool IsAutoClear
        {
            get => _isautoclear;
            set { _isautoclear = value; OnPropertyChanged(nameof(IsAutoClear)); }
        }
        public string Name
        {
            get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); }
        }
        public string Header
        {
            get => _header; set { _header = value; OnPropertyChanged(nameof(Header)); }
        }

        public bool DoLog
        {
            get => _dolog; set { _dolog = value; OnPropertyChanged(nameof(DoLog)); }
        }
    }
    
}

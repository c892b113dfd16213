using System.ComponentModel;
using System.Xml;

namespace CommonModule
{
    /// <summary>
    /// The loaded IC: its description from lib/&lt;DeviceName&gt;_GUI.xml, the refresh rates in
    /// milliseconds read from the root IC element, and the low-power and reset state that the
    /// events raise.
    /// </summary>
    public class ICModel : INotifyPropertyChanged
    {
        public static ICModel CurrentIC { get; set; }

        public XmlDocument ICDocument { get; } = new XmlDocument();
        public string DeviceName { get; }
        public int EventsRefreshRate { get; }
        public int EventsDisplayTime { get; }
        public int XYRefreshRate { get; }

        private bool _lowpower;
        private bool _reset;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICModel(string deviceName)
        {
            DeviceName = deviceName;
            // The same relative path that CreateEventsView saves the edited document to.
            ICDocument.Load("lib/" + DeviceName + "_GUI.xml");
            EventsRefreshRate = int.Parse(ICDocument.DocumentElement.Attributes["EventsRefreshRate"].Value);
            EventsDisplayTime = int.Parse(ICDocument.DocumentElement.Attributes["EventsDisplayTime"].Value);
            XYRefreshRate = int.Parse(ICDocument.DocumentElement.Attributes["XYRefreshRate"].Value);
        }

        public bool LowPower
        {
            get => _lowpower;
            set { _lowpower = value; OnPropertyChanged(nameof(LowPower)); }
        }
        public bool Reset
        {
            get => _reset;
            set { _reset = value; OnPropertyChanged(nameof(Reset)); }
        }
    }
}

/*
 * Turns raw event frames into per-event display state and log lines for a WPF events view.
 * CreateEventsIfViewNotIncluded builds a SingleEventModel for each event node in the IC XML and
 * registers it in eventDict under a "byte-bit" key. SetupEvents picks the XML node, and
 * StartEvents reads the optional reset and low-power indices and starts a DispatcherTimer.
 * Producers enqueue byte lists into EventsCollection. Each Events_Tick dequeues them, decodes each
 * event's bit or bit field, turns changed entries green through UpdateFlag, writes log lines and
 * drives the low-power and reset calls. StopEvents halts the timer and greys the entries.
 */
using System.Collections.Generic;
using System.Windows.Media;
using CommonModule;
using System.ComponentModel;
using System;
using System.Xml;
using System.Windows.Threading;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Threading;

namespace EventsModule
{
    /// <summary>
    /// Raises PropertyChanged for the visibility and log-collection properties so bound views
    /// refresh when they are replaced.
    /// </summary>
    public class EventsModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses the per-instance XML node in SetupEvents; for example, id 2 looks for
        /// /IC/Modules/Events_2.
        /// </summary>
        public int Events_id;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EventLog EventLogUC = new EventLog();
        public Window EventLogWindow = new Window()
        {
            Title = "Event Log",
            Width = 300,
            Height = 300,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize,

        };
        private Visibility _editbuttonvisibility = Visibility.Collapsed;
        public Visibility EditButtonVisibility
        {
            get { return _editbuttonvisibility; }
            set
            {
                _editbuttonvisibility = value;
                this.OnPropertyChanged("EditButtonVisibility");
            }
        }

        /// <summary>
        /// Receives one line per logged event transition from PublishEventLogEntry; assigning a new
        /// collection raises a change notification so bindings move to it.
        /// </summary>
        private ObservableCollection<EventLogEntry> _eventlogentries = new ObservableCollection<EventLogEntry>();
        
        public ObservableCollection<EventLogEntry> EventLogEntries
        {
            get { return _eventlogentries; }
            set
            {
                _eventlogentries = value;
                OnPropertyChanged(nameof(EventLogEntries)); 
            }
        }

        /// <summary>
        /// One timestamped log line; only the text notifies on change, so the color should be set
        /// when the entry is created, as PublishEventLogEntry does.
        /// </summary>
        public class EventLogEntry : INotifyPropertyChanged
        {
            private string _eventlogentrytext;
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public string EventLogEntryText
            {
                get { return _eventlogentrytext; }
                set
                {
                    _eventlogentrytext = value;
                    OnPropertyChanged("EventLogEntryText");
                }
            }

            public Brush EventLogEntryColor { get; set; }
        }

        private Visibility _logbuttonvisibility;
        public Visibility LogButtonVisibility
        {
            get { return _logbuttonvisibility; }
            set
            {
                _logbuttonvisibility = value;
                this.OnPropertyChanged("LogButtonVisibility");
            }
        }
        /// <summary>
        /// Frames waiting for the timer. Each List&lt;byte&gt; is indexed by an event's byte
        /// position, so a frame shorter than a used ByteIndex makes Events_Tick throw.
        /// </summary>
        public ConcurrentQueue<List<byte>> EventsCollection = new ConcurrentQueue<List<byte>>();
        /// <summary>
        /// Key of the eventDict entry whose LightGreen color means reset; it is read only when
        /// ResetIndexDefined is true.
        /// </summary>
        private string ResetIndex;
        private bool ResetIndexDefined;
        public XmlNode EventsNode;
        private CancellationTokenSource ts = new CancellationTokenSource();
        public Dictionary<int[], SingleEventModel> EventDictionary = new Dictionary<int[], SingleEventModel>();
        /// <summary>
        /// Set when a clear was deferred or an auto-clear finished, so a tick with no frames queued
        /// and EventMode on greys the marked entries.
        /// </summary>
        private bool EventsToClear { get; set; }
        /// <summary>
        /// Keys of eventDict entries that signal low power, taken from the comma-separated
        /// LPEventIndex attribute; "2-5,3-1" gives two keys.
        /// </summary>
        private List<string> LPEventIndices = new List<string>();
        /// <summary>
        /// Holds Reset from the previous check so the reset calls fire only when the state changes.
        /// </summary>
        public bool PrevReset { get; set; }
        public bool Reset { get; set; }
        /// <summary>
        /// True from the SetLP call until the ClearLP call, so each is issued once per transition.
        /// </summary>
        public bool LowPower { get; set; }
        public bool EventMode { get; set; }
        public DispatcherTimer dt_Events = new DispatcherTimer();
        public EventsDictionary eventDict = new EventsDictionary();
        public MultipleBitEventsDictionary multieventDict = new MultipleBitEventsDictionary();
        public List<SingleEventModel> singleEventModels = new List<SingleEventModel>();
        public List<MultipleBitEventModel> multibitEventModels = new List<MultipleBitEventModel>();

        internal void SetupEvents()
        {
            // A per-instance Events_<id> node takes precedence. When it is missing, the shared
            // Events node is used, so a document with one events module needs no suffix.
            EventsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events_" + Events_id.ToString());

            if (EventsNode == null)
            {
                EventsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events");
            }
        }             

        public void StartEvents()
        {
            // Without this attribute, ResetIndexDefined stays false and the reset logic in
            // Events_Tick is skipped.
            if(EventsNode.Attributes["ResetEventIndex"] != null)
            {
                ResetIndex = EventsNode.Attributes["ResetEventIndex"].Value;
                ResetIndexDefined = true;
            }

            if (EventsNode.Attributes["LPEventIndex"]?.Value != null)
            {
                // A value without a comma becomes a one-item list, so "4-0" yields the single key
                // "4-0".
                if (EventsNode.Attributes["LPEventIndex"].Value.Contains(","))
                {
                    LPEventIndices = EventsNode.Attributes["LPEventIndex"].Value.Split(',').ToList();
                }
                else
                {
                    LPEventIndices.Add(EventsNode.Attributes["LPEventIndex"]?.Value ?? "ERROR");
                }
            }
            dt_Events.Tick += Events_Tick;
            // TimeSpan takes days, hours, minutes, seconds and milliseconds here, so
            // EventsRefreshRate is in milliseconds; 100 gives ten ticks per second.
            dt_Events.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            dt_Events.Start(); 
        }

        private void Events_Tick(object sender, EventArgs e)
        {
            // While frames are pending, each dequeued frame is applied to every event. Otherwise
            // the tick only greys entries whose clear was deferred.
            if(EventsCollection.Count != 0)
            {
                for (int j = 0; j < EventsCollection.Count; j++)
                {
                    if (EventsCollection.TryDequeue(out List<byte> eventdata))
                    {
                        foreach (SingleEventModel sem in singleEventModels)
                        {

                            BitArray bits;
                            string BasePoint;
                            string BitPoint;

                            // A "byte:bits" BitIndex carries its own byte, so "3:0-2" reads frame
                            // byte 3 with bits "0-2". Otherwise the byte comes from ByteIndex and
                            // BitIndex holds only the bits. BitArray index 0 is the least
                            // significant bit of that byte.
                            if (sem.BitIndex.Contains(":"))
                            {
                                bits = new BitArray(new byte[] { eventdata[int.Parse(sem.BitIndex.Split(':')[0])] });
                                BasePoint = sem.BitIndex.Split(':')[0];
                                BitPoint = sem.BitIndex.Split(':')[1];
                            }
                            else
                            {
                                bits = new BitArray(new byte[] { eventdata[sem.ByteIndex] });
                                BasePoint = sem.ByteIndex.ToString();
                                BitPoint = sem.BitIndex;
                            }

                            if (BitPoint.Contains("-"))
                            {
                                // A bit range is a multi-valued field whose decoded value i
                                // selects one entry keyed "byte-bits-i", e.g. "3-0-2-5" for value
                                // 5.
                                int i = CommonFunctions.BitsToInt(bits, BitPoint);
                                // A log line is written only when the field switches to a value
                                // whose entry is not yet set. Whether logging happens is taken
                                // from the field's value-0 entry, so DoLog is decided once for the
                                // whole field.
                                if (eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).IsSet == false && eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + "0").DoLog == true)
                                {
                                    string msg = eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).Header + " switched to " + eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).Name;
                                    PublishEventLogEntry(msg, Brushes.Black);
                                    EventLogEntryClass.PublishEventLogEntry(msg, Brushes.Black);      
                                }

                                eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).IsSet = true;
                                // UpdateFlag is started only when none is running for this entry,
                                // so repeated frames with the same value do not stack display
                                // delays.
                                if(eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).Updating == false)
                                {
                                    UpdateFlag(eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()));
                                }
                                // For DisplayStyle "text", the field's multi-bit entry shows the
                                // decoded value's Name; a null style counts as "block".
                                if ((sem.DisplayStyle ?? "block").ToLower() == "text")
                                {
                                    multieventDict.GetEventDict(BasePoint + "-" + BitPoint).Value = eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + i.ToString()).Name;
                                }
                                // Bits "0-2" give numbits 3, so values 0 to 7 exist. Every value
                                // except i is unset and greyed, leaving exactly one entry of the
                                // field set.
                                int numbits = int.Parse(BitPoint.Split('-')[1]) - int.Parse(BitPoint.Split('-')[0]) + 1;
                                for (int m = 0; m < Math.Pow(2, numbits); m++)
                                {
                                    if (m != i)
                                    {
                                        eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + m.ToString()).IsSet = false;
                                        eventDict.GetEventDict(BasePoint + "-" + BitPoint + "-" + m.ToString()).Color = Brushes.LightGray;
                                    }
                                }

                            }
                            else if (bits[int.Parse(BitPoint)] == true)
                            {
                                // A single bit is logged only on a change from not set to set, and
                                // only when its entry has DoLog on.
                                if(eventDict.GetEventDict(BasePoint + "-" + BitPoint).IsSet == false && eventDict.GetEventDict(BasePoint + "-" + BitPoint).DoLog == true)
                                {
                                    string msg = eventDict.GetEventDict(BasePoint + "-" + BitPoint).Name + " set";
                                    PublishEventLogEntry(msg,Brushes.Black);
                                    EventLogEntryClass.PublishEventLogEntry(msg, Brushes.Black);
                                }
                                eventDict.GetEventDict(BasePoint + "-" + BitPoint).IsSet = true;
                                if (eventDict.GetEventDict(BasePoint + "-" + BitPoint).Updating == false)
                                {
                                    UpdateFlag(eventDict.GetEventDict(BasePoint + "-" + BitPoint));
                                }
                                if ((sem.DisplayStyle ?? "block").ToLower() == "text")
                                {
                                    eventDict.GetEventDict(BasePoint + "-" + BitPoint).Value = "Set";
                                }
                            }
                            else
                            {
                                // A cleared bit is logged only if it was set before, so repeated
                                // zero frames stay silent.
                                if (eventDict.GetEventDict(BasePoint + "-" + BitPoint).IsSet == true && eventDict.GetEventDict(BasePoint + "-" + BitPoint).DoLog == true)
                                {
                                    string msg = eventDict.GetEventDict(BasePoint + "-" + BitPoint).Name + " cleared";
                                    PublishEventLogEntry(msg,Brushes.Black);
                                    EventLogEntryClass.PublishEventLogEntry(msg, Brushes.Black);
                                }
                                eventDict.GetEventDict(BasePoint + "-" + BitPoint).IsSet = false;
                                // While UpdateFlag still holds the green display, the grey is
                                // deferred. SetToClear marks the entry and EventsToClear lets an
                                // idle tick grey it.
                                if (eventDict.GetEventDict(BasePoint + "-" + BitPoint).Updating == false)
                                {
                                    eventDict.GetEventDict(BasePoint + "-" + BitPoint).Color = Brushes.LightGray;
                                }
                                else
                                {
                                    eventDict.GetEventDict(BasePoint + "-" + BitPoint).SetToClear = true;
                                    EventsToClear = true;
                                }
                                if ((sem.DisplayStyle ?? "block").ToLower() == "text")
                                {
                                    eventDict.GetEventDict(BasePoint + "-" + BitPoint).Value = "Not Set";
                                }
                            }

                            // Runs after each event is applied, not once per frame. Any listed
                            // entry currently LightGreen counts as low power; entries with no
                            // Color are ignored.
                            if (!LPEventIndices.Contains("ERROR"))
                            {
                                bool anylpevent = false;
                                foreach (string lpevent in LPEventIndices)
                                {
                                    if (eventDict.GetEventDict(lpevent).Color != null)
                                    {
                                        if (eventDict.GetEventDict(lpevent).Color == Brushes.LightGreen) anylpevent = true;
                                    }
                                }
                                // SetLP and ClearLP are called only when the combined state
                                // differs from LowPower, so a steady state makes no repeated
                                // calls.
                                if (anylpevent == true && LowPower == false)
                                {
                                    SetLPClass.SetLP();
                                    LowPower = true;
                                } 
                                else if(anylpevent == false && LowPower == true)
                                {
                                    ClearLPClass.ClearLP();
                                    LowPower = false;
                                }
                            }

                            if (ResetIndexDefined)
                            {
                                // Reset follows the display color rather than the raw bit, so it
                                // stays true as long as the entry is kept LightGreen.
                                if(eventDict.GetEventDict(ResetIndex).Color == Brushes.LightGreen)
                                {
                                    Reset = true;
                                } else
                                {
                                    Reset = false;
                                }

                                // SetReset or ClearReset is called only on a change of Reset;
                                // PrevReset then records the new state for the next comparison.
                                if(PrevReset != Reset)
                                {
                                    if(eventDict.GetEventDict(ResetIndex).Color == Brushes.LightGreen)
                                    {
                                        SetResetClass.SetReset();
                                    } else
                                    {
                                        ClearResetClass.ClearReset();
                                    }
                                }

                                PrevReset = Reset;
                            }
                        }
                    }
                }
            }
            else if(EventMode == true && EventsToClear == true)
            {
                // Reached only on a tick with no frames queued. It greys every entry marked
                // SetToClear by a deferred clear or by auto-clear in UpdateFlag, then resets the
                // flag.
                foreach (KeyValuePair<string, SingleEventModel> kvp in eventDict.eventDict)
                {
                    if (kvp.Value.SetToClear == true)
                    {
                        kvp.Value.Color = Brushes.LightGray;
                        kvp.Value.SetToClear = false;
                    }
                }
                EventsToClear = false;
            }
        }

        /// <summary>
        /// Shows an entry green for EventsDisplayTime, and Updating marks that window so
        /// Events_Tick defers greying. When called from Events_Tick, the code after the await
        /// resumes on the dispatcher thread. Afterwards an auto-clear entry is queued for the next
        /// idle tick, and an entry cleared in the meantime turns grey at once.
        /// </summary>
        public async void UpdateFlag(SingleEventModel Event)
        {
            Event.Color = Brushes.LightGreen;
            Event.Updating = true;
            await Task.Delay(ICModel.CurrentIC.EventsDisplayTime);
            if (Event.IsAutoClear == true)
            {
                Event.SetToClear = true;
                EventsToClear = true;
            }
            Event.Updating = false;
            if (Event.IsSet == false)
            {
                Event.Color = Brushes.LightGray;
            }
        }

        /// <summary>
        /// Builds a grey SingleEventModel for each event node under every module child of
        /// /IC/Modules/Events and registers it in eventDict. It also sets EventsNode to the shared
        /// Events node, which a later SetupEvents call replaces with the per-id node if one exists.
        /// </summary>
        public void CreateEventsIfViewNotIncluded()
        {            
            EventsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events");
            {
                foreach (XmlNode moduleNode in EventsNode.ChildNodes) //Events_0, Events_1
                {
                    foreach (XmlNode singleEventNode in moduleNode.ChildNodes)
                    {
                        var sem = new SingleEventModel()
                        {
                            Color = Brushes.LightGray,
                            Name =  singleEventNode.Attributes["Name"].Value
                        };
                        singleEventModels.Add(sem);
                        if (singleEventNode.Attributes["BitIndex"].Value.Contains(":"))   
                        //new method for multibyte events - it already contains the required byte and bit indices in one string
                        {
                            // The key becomes "byte-bits", so BitIndex "3:0-2" is stored as
                            // "3-0-2", the form Events_Tick looks up.
                            eventDict.SetEventDict(singleEventNode.Attributes["BitIndex"].Value.Split(':')[0] + "-" + singleEventNode.Attributes["BitIndex"].Value.Split(':')[1], sem);
                            // ByteIndex and BitIndex keep the split form, so Events_Tick and
                            // StopEvents read the byte from ByteIndex and the bits from BitIndex.
                            sem.ByteIndex = int.Parse(singleEventNode.Attributes["BitIndex"].Value.Split(':')[0]);
                            sem.BitIndex = singleEventNode.Attributes["BitIndex"].Value.Split(':')[1];
                        }
                        else //old method for single byte events - it contains the byte and bit indices in separate strings
                        {
                            // In the single-byte form the byte comes from the module node's Index
                            // attribute; Index "2" with BitIndex "5" gives key "2-5".
                            eventDict.SetEventDict(moduleNode.Attributes["Index"].Value + "-" + singleEventNode.Attributes["BitIndex"].Value, sem);
                            sem.ByteIndex = int.Parse(moduleNode.Attributes["Index"].Value);
                            sem.BitIndex = singleEventNode.Attributes["BitIndex"].Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and greys each event's entries. A multi-bit field has all its 2^n value
        /// entries greyed, e.g. 8 keys for bits "0-2", while a single bit greys its one "byte-bit"
        /// key.
        /// </summary>
        public void StopEvents()
        {
            dt_Events.Stop();
            foreach (SingleEventModel sem in singleEventModels)
            {
                // A multi-bit "byte:bits" form keeps its byte in ByteIndex, so only the bits are
                // read here, as Events_Tick does.
                string BitPoint = sem.BitIndex.Split(':').Last();
                if (BitPoint.Contains("-"))
                {
                    int numbits = int.Parse(BitPoint.Split('-')[1]) - int.Parse(BitPoint.Split('-')[0]) + 1;
                    for (int m = 0; m < Math.Pow(2, numbits); m++)
                    {
                        eventDict.GetEventDict(sem.ByteIndex.ToString() + "-" + BitPoint + "-" + m.ToString()).Color = Brushes.LightGray;
                    }
                }
                else
                {
                    eventDict.GetEventDict(sem.ByteIndex.ToString() + "-" + sem.BitIndex).Color = Brushes.LightGray;
                }
            }
        }

        /// <summary>
        /// Prefixes the text with the local time to the millisecond, so "X set" becomes
        /// "[09:05:01.250]: X set".
        /// </summary>
        public void PublishEventLogEntry(string text, Brush color) 
        {
            DateTime time_now = DateTime.Now;
            EventLogEntries.Add(new EventLogEntry { 
                EventLogEntryText = "[" + time_now.ToString("HH:mm:ss.fff") + "]: " + text,
                EventLogEntryColor = color });
        }
    }
}

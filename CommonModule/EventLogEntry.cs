/*
 * Wraps a text and a brush in an EventLogEntry and publishes it on EventLogEntriesAggregator, so
 * each subscriber of PubSubEvent<EventLogEntry> receives that same object.
 */
using Prism.Events;
using System.Windows.Media;

namespace CommonModule
{
    public class EventLogEntry
    {
        public string EventLogEntryText { get; set; }
        public Brush EventLogEntryColor { get; set; }
    }

    public static class EventLogEntryClass
    {
        public static void PublishEventLogEntry(string text, Brush color)
        {
            EventAg.EventLogEntriesAggregator.GetEvent<PubSubEvent<EventLogEntry>>()
                .Publish(new EventLogEntry { EventLogEntryText = text, EventLogEntryColor = color });
        }
    }
}

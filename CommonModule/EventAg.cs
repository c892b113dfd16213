using Prism.Events;

namespace CommonModule
{
    /// <summary>
    /// The aggregators shared by every module: EventsEventAggregator carries the rebuild of the
    /// events panels, EventLogEntriesAggregator the new event log lines.
    /// </summary>
    public static class EventAg
    {
        public static IEventAggregator EventsEventAggregator = new EventAggregator();
        public static IEventAggregator EventLogEntriesAggregator = new EventAggregator();
    }
}

using Prism.Events;

namespace CommonModule.DevicePanel
{
    public static class CreateEventsClass
    {
        /// <summary>
        /// Every EventsView rebuilds its panel from the edited document.
        /// </summary>
        public static void GenerateEvents()
        {
            EventAg.EventsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
}

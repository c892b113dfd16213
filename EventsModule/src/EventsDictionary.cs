/*
 * Holds SingleEventModel entries by string key, as EventLog builds them, e.g. "3-5". A lookup
 * never adds: a missing key yields a new light-gray model the dictionary does not keep.
 * SetEventDict adds the key or replaces its model.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace EventsModule
{
    public class EventsDictionary
    {
        public Dictionary<string, SingleEventModel> eventDict = new Dictionary<string, SingleEventModel>();
        public int counter = 0;

        public SingleEventModel GetEventDict(string key)
        {
            SingleEventModel model;
            if (eventDict.TryGetValue(key, out model))
                return model;
            else
            {
                return new SingleEventModel { Color = Brushes.LightGray };
            }

        }

        public void SetEventDict(string key, SingleEventModel model)
        {
            if (eventDict.ContainsKey(key))
                eventDict[key] = model;
            else
                eventDict.Add(key, model);
        }
    }
}

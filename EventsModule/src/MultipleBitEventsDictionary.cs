/*
 * Holds MultipleBitEventModel entries by string key. A missing key yields a new default model that
 * is not stored, so changes to it are kept only once passed to SetEventDict, which adds the key or
 * replaces its model.
 */
using System.Collections.Generic;

namespace EventsModule
{
    public class MultipleBitEventsDictionary
    {
        public Dictionary<string, MultipleBitEventModel> multipleBitEventDict = new Dictionary<string, MultipleBitEventModel>();
        public int counter = 0;

        public MultipleBitEventModel GetEventDict(string key)
        {
            MultipleBitEventModel model;
            if (multipleBitEventDict.TryGetValue(key, out model))
                return model;
            else
            {
                return new MultipleBitEventModel();
            }
        }

        public void SetEventDict(string key, MultipleBitEventModel model)
        {
            if (multipleBitEventDict.ContainsKey(key))
                multipleBitEventDict[key] = model;
            else
                multipleBitEventDict.Add(key, model);
        }
    }
}

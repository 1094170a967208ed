/*
 * Static JSON helpers over Newtonsoft.Json: one reads a whole file and deserializes it to the
 * requested type, the other serializes any object as indented text.
 */
using System.IO;
using Newtonsoft.Json;

namespace Obvivel.Gui.Utilities
{
    public static class JsonHelper
    {
        public static T DeserializeObjectFromJsonFile<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
    }
}

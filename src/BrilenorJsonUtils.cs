using Newtonsoft.Json;

namespace Brilenor.UnityKit
{
    public static class BrilenorJsonUtils
    {
        /// <summary>
        /// JSON text to T, filling public fields and properties. Throws on incomplete text.
        /// </summary>
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json.Linq;

static partial class TattooMenu
{
    private partial class Zone
    {
        /// <summary>
        /// The zone's OVERLAY entries as a list: the JSON gives a single object or an array of them.
        /// </summary>
        public List<Overlay> Overlays =>
            Overlay is JArray array ? array.ToObject<List<Overlay>>()
            : Overlay is JObject single ? new List<Overlay> { single.ToObject<Overlay>() }
            : null;
    }
}

using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// Maps an effect id to the asset bundle and asset that EffectPool loads.
    /// </summary>
    public class EffectData : Data
    {
        public string id;

        public string assetBundleName;

        public string assetName;
    }
}

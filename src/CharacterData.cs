/*
 * Base record for characters with id, race, bundle name, movement values and an effect lookup
 * keyed by eEffectType. BuilderData adds nothing to it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
    public class CharacterData : Data
    {
        /// <summary>
        /// Order -2 puts id and race ahead of properties with no explicit order when Newtonsoft
        /// serializes.
        /// </summary>
        [JsonProperty(Order = -2)]
        public string id;

        [JsonProperty(Order = -2)]
        public eRaceType race;

        public string bundleName;

        public float moveSpeed;

        public float rotationSpeed;

        public Dictionary<eEffectType, string> effectDictionary = null;
    }

    public class BuilderData : CharacterData
    {
    }
}

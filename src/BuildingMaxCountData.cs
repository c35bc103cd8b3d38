/*
 * Data record pairing a string id with an array of integer counts.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    public class BuildingMaxCountData : Data
    {
        public string id;

        public int[] counts;
    }
}

/*
 * Data record with a string id and a dictionary from integer to integer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
    public class MinionCountData : Data
    {
        public string id;

        public Dictionary<int, int> dictionary;
    }
}

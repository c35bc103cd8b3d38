/*
 * Lazily builds one JsonSerializerSettings object, shared by packet and log serialization, on
 * first read and returns that same object afterward.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalvoVia
{
    // =======================================================================================================
    // PacketUtil
    // 
    // =======================================================================================================
    public class PacketUtil
    {
        private static JsonSerializerSettings m_json_ops = null;

        public static JsonSerializerSettings json_ops
        {
            get
            {
                if(m_json_ops == null)
                {
                    m_json_ops = new JsonSerializerSettings();
                    // Null fields are left out of the JSON and unknown JSON members are skipped
                    // when reading, while zero and false values are still written.
                    m_json_ops.NullValueHandling = NullValueHandling.Ignore;
                    m_json_ops.MissingMemberHandling = MissingMemberHandling.Ignore;
                    m_json_ops.DefaultValueHandling = DefaultValueHandling.Include;

                    // Enums are written by name, not by number.
                    m_json_ops.Converters.Add(new StringEnumConverter());

                    IsoDateTimeConverter dateConverter = new IsoDateTimeConverter();
                    // Capital F digits drop trailing zeros, and the dot too when all are zero. K
                    // adds Z for UTC times, an offset for local times and nothing for unspecified
                    // ones.
                    dateConverter.DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";
                    dateConverter.DateTimeStyles = System.Globalization.DateTimeStyles.RoundtripKind; 
                    m_json_ops.Converters.Add(dateConverter);
                };

                return m_json_ops;
            }
        }
    }
}

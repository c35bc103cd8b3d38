// Replacement of BestHTTP's SignalR JSON encoders on Newtonsoft.Json: turns the package's received arguments into plain values.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BestHTTP.SignalR.JsonEncoders
{
    public interface IJsonEncoder
    {
        object[] DecodeArguments(IList<JToken> arguments);
    }

    // As Json.NET decodes a message into objects: numbers, strings and booleans become their .NET values,
    // objects and arrays stay JObject and JArray.
    public class JSonDotnetEncoder : IJsonEncoder
    {
        public object[] DecodeArguments(IList<JToken> arguments)
        {
            return arguments.Select(a => a is JValue v ? v.Value : (object)a).ToArray();
        }
    }
}

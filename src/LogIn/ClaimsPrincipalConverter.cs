/*
 * Lets Json.NET store a ClaimsPrincipal as a plain object of an authentication type plus
 * type/value claim pairs, and rebuild it on read.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json;

namespace Flex.Desktop.Common.LogIn
{
    public class ClaimsPrincipalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ClaimsPrincipal) == objectType;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
          JsonSerializer serializer)
        {
            var obj = serializer.Deserialize<ClaimsPrincipalLite>(reader);

            // Rebuilds one identity that uses ClaimTypes.Name and ClaimTypes.Role as its name and
            // role claim types. Stored ValueType values are not read, so every claim comes back
            // with the default string value type. A JSON null gives null.
            return obj != null ? new ClaimsPrincipal(new ClaimsIdentity(obj.Claims.Select(x => new Claim(x.Type, x.Value)), obj.AuthenticationType, ClaimTypes.Name, ClaimTypes.Role)) : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var obj = (ClaimsPrincipal)value;

            // Takes the authentication type of the primary identity but the claims of all
            // identities.
            var o = new ClaimsPrincipalLite
            {
                AuthenticationType = obj.Identity.AuthenticationType,
                Claims = obj.Claims.Select(x => new ClaimLite { Type = x.Type, Value = x.Value }).ToArray(),
            };

            serializer.Serialize(writer, o);
        }
    }

    public class ClaimsPrincipalLite
    {
        public string AuthenticationType { get; set; }
        public ClaimLite[] Claims { get; set; }
    }

    public class ClaimLite
    {
        public ClaimLite()
        {
            ValueType = "http://www.w3.org/2001/XMLSchema#string";
        }
        public string Type { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
    }
}

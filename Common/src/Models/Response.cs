/*
 * Carries a response's Status Code and dynamic Body and renders both for logging. ToString
 * reflects over the public properties, printing an enum property as its text and an ExpandoObject
 * as indented JSON with every Password member at any depth replaced by "*".
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using Common.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models
{
    public class Response
    {
        #region Properties
        public Status Code { get; set; }
        public dynamic Body { get; set; } = new ExpandoObject();
        #endregion
        #region Override
        public override string ToString()
        {
            PropertyInfo[] propertyInfo = GetType().GetProperties();
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo property in propertyInfo)
            {
                object value = property.GetValue(this) ?? "(null)";
                // Code takes the enum branch and prints its text, while Body starts empty here and
                // is filled only by the ExpandoObject branch below.
                string json = property.PropertyType.IsEnum ? value.ToString() : string.Empty;
                if (value is ExpandoObject)
                {
                    // Serializing and then parsing builds a separate JObject, so the masking never
                    // touches the live Body.
                    JObject jObject = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(value));
                    var passwords = jObject.SelectTokens("$..Password").Select(v => v.Path).ToList();
                    foreach (var p in passwords)
                    {
                        if (jObject.SelectToken(p) is JToken jToken)
                        {
                            jToken.Replace("*");
                        }
                    }
                    json = JsonConvert.SerializeObject(jObject, Formatting.Indented);
                }
                sb.AppendLine($"{property.Name}: {json}");
            }
            return sb.ToString();
        }

        #endregion
    }
}

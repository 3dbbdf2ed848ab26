/*
 * Carries a request's payload in a dynamic ExpandoObject Body and renders it for logging. ToString
 * reflects over the public properties, round-trips each ExpandoObject through JSON into a JObject,
 * replaces every Password member at any depth with "*", and prints indented JSON.
 */
using Common.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Common.Models
{
    public class Request
    {

        #region Propertise
        /// <summary>
        /// Each instance starts with its own empty ExpandoObject, so members can be added without a
        /// null check.
        /// </summary>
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
                string json = string.Empty;
                // Any value that is not an ExpandoObject, including the "(null)" placeholder,
                // leaves json empty, so only "Body: " is printed.
                if (value is ExpandoObject)
                {
                    JObject jObject = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(value));
                    // Paths are collected into a list before any Replace, so the tree is not
                    // changed while SelectTokens is still enumerating it.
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


        #endregion Override

    }
}

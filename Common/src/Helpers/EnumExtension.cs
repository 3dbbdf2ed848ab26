/*
 * Reads DescriptionAttribute text from enum members: one value's text, or all texts of an enum
 * type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Common.Helpers
{
    static public class EnumExtension
    {
        public static string GetDescription(this Enum en)
        {
            Type type = en.GetType();
            MemberInfo[] memInfo = type.GetMember(en.ToString());

            if (null != memInfo && 0 < memInfo.Length)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (null != attrs && 0 < attrs.Length)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            // Undefined values and flag combinations find no single member here, so their ToString
            // text is returned.
            return en.ToString();
        }

        public static List<string> GetDescriptions(Type type)
        {
            List<string> descriptions = new List<string>();

            // Names come in Enum.GetNames order. Members without the attribute add nothing, so
            // list positions need not match member positions.
            foreach (string s in Enum.GetNames(type))
            {
                FieldInfo f = type.GetField(s);
                var attributes = f.GetCustomAttributes(typeof(DescriptionAttribute), true);
                foreach (var attribute in attributes)
                {
                    descriptions.Add(((DescriptionAttribute)attribute).Description);
                }
            }

            return descriptions;

        }
    }
}

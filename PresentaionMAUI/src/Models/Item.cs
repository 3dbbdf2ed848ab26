/*
 * Holds a key, code and description, and ToString reflects over every public property to print one
 * "Name: value" line each.
 */
using System.Text;

namespace Presentaion.MAUI.Models;

public class Item
{
    public string Key { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// 获取对象属性值及属性名
    /// </summary>
    public override string ToString()
    {
        var properties = GetType().GetProperties();
        var stringBuilder = new StringBuilder();
        foreach (var property in properties)
        {
            // Null properties print as "(null)" rather than an empty value.
            var value = property.GetValue(this, null) ?? "(null)";
            stringBuilder.AppendLine($"{property.Name}: {value}");
        }

        return stringBuilder.ToString();
    }
}

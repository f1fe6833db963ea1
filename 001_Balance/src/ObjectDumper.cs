/*
 * Writes an object's public fields and readable properties as text, one "name: value" per line,
 * for logs.
 */
using System.Reflection;
using System.Text;

public static class ObjectDumper
{
    public static string Dump(object obj)
    {
        if (obj == null)
            return "null";

        var type = obj.GetType();
        var sb = new StringBuilder(type.FullName).AppendLine();
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            sb.AppendFormat("{0}: {1}", field.Name, field.GetValue(obj)).AppendLine();
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (property.CanRead && property.GetIndexParameters().Length == 0)
                sb.AppendFormat("{0}: {1}", property.Name, property.GetValue(obj, null)).AppendLine();
        }
        return sb.ToString();
    }
}

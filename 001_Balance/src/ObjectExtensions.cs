/*
 * Reflection and serialization helpers for arbitrary objects: copying public fields, reading or
 * writing a field by name, swapping, and deep cloning through an in-memory binary round trip.
 */
using System.Reflection;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class ObjectExtensions {

    public static void CopyFields<DerivedT, BaseT>(this DerivedT destinationObject, BaseT sourceObject) where DerivedT : BaseT {
        if (sourceObject != null) {
            // Fields come from the source's runtime type and include only public ones; a null
            // source leaves the destination untouched.
            var fields = sourceObject.GetType().GetFields();
            foreach (var field in fields) {
                field.SetValue(destinationObject, field.GetValue(sourceObject));
            }
        }
    }

    public static T GetFieldValue<T>(this object obj, string name) {
        var fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var field = ArrayExtensions.Find(fields, x => x.Name == name);
        if (field == null)
        {
            // A missing field gives default(T); a value of another type makes the cast throw
            // InvalidCastException.
            return default(T);
        }
        return (T)field.GetValue(obj);
    }

    public static void SetFieldValue<T>(this object obj, string name, T value)
    {
        var fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var field = ArrayExtensions.Find(fields, x => x.Name == name);
        // An unknown name is ignored silently.
        if (field != null)
        {
            field.SetValue(obj, value);
        }
    }

    public static string Dump(this object obj)
    {
        return ObjectDumper.Dump(obj);
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        var tmp = lhs;
        lhs = rhs;
        rhs = tmp;
    }

    public static T DeepClone<T>(this T a)
    {
        using (var stream = new MemoryStream()) {
            var formatter = new BinaryFormatter();
            // BinaryFormatter needs every type in the object graph marked [Serializable] and
            // throws SerializationException otherwise; the stream is rewound before the copy is
            // read back.
            formatter.Serialize(stream, a);
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }
    }
}

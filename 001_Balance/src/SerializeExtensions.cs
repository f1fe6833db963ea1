/*
 * Deep-copies objects by serializing them to FullSerializer data with one serializer and reading
 * that data back with a second. The two serializers are built on first use. They differ only in
 * their asset-reference converter and share the name-setting processor, so every clone passes
 * through both conversions.
 */
using System;

using FullSerializer;

public static class SerializeExtensions
{
    static fsSerializer _deserializer = null;
    static fsSerializer deserializer
    {
        get
        {
            if (_deserializer == null)
            {
                _deserializer = new fsSerializer();
                _deserializer.AddConverter(new BalanceAssetRefDeserializer());
                _deserializer.AddProcessor(new BalanceObjectNameSetter());
            }

            return _deserializer;
        }
    }

    static fsSerializer _serializer = null;
    static fsSerializer serializer
    {
        get
        {
            if (_serializer == null)
            {
                _serializer = new fsSerializer();
                _serializer.AddConverter(new BalanceAssetRefSerializerRuntime());
                _serializer.AddProcessor(new BalanceObjectNameSetter());
            }

            return _serializer;
        }
    }

    /// <summary>
    /// Uses the static type T as the storage type, not the runtime type of obj.
    /// </summary>
    public static T Clone<T>(this T obj, bool verbose = false)
    {
		return (T)Clone(typeof(T), obj, verbose);
	}

	public static object Clone(Type storageType, object obj, bool verbose = false)
	{
		fsData data;
		var result = serializer.TrySerialize(storageType, obj, out data);
		// Logs before the success check, so the data is printed even when serialization failed.
		if (verbose)
		{
			LogModule<LogModuleConfigs.Global>.i(data.ToString());
		}
        // A failure in either step logs its messages and returns null instead of a partial copy.
        if (!result.Succeeded)
		{
			LogModule<LogModuleConfigs.Global>.e(result.FormattedMessages);
			return null;
		}

        object serializedData = null;
        result = deserializer.TryDeserialize(data, storageType, ref serializedData);
        if (!result.Succeeded)
        {
            LogModule<LogModuleConfigs.Global>.e(result.FormattedMessages);
            return null;
        }

        return serializedData;
	}
}

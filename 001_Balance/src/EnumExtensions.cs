/*
 * Parses strings into enum values with a logged fallback, and tests flag bits on [Flags] enums.
 * IsOptionSet first runs ValidateEnumForFlags, which checks each enum type once and caches it in
 * validatedTypes. It then compares bits as long or ulong depending on the underlying type, so
 * large unsigned 64-bit values never go through the signed conversion.
 */
using System;
using System.Collections.Generic;

public static class EnumExtensions {
	private static HashSet<Type> validatedTypes = new HashSet<Type>();
	/// <summary>
	/// Byte width of each underlying integer type; ValidateEnumForFlags uses it as the count of
	/// lowest bit positions it inspects per member.
	/// </summary>
	private static readonly Dictionary<TypeCode, int> TypeCodeLength = new Dictionary<TypeCode, int> {
		{ TypeCode.Byte, 1 },
		{ TypeCode.SByte, 1 },
		{ TypeCode.Int16, 2 },
		{ TypeCode.Int32, 4 },
		{ TypeCode.Int64, 8 },
		{ TypeCode.UInt16, 2 },
		{ TypeCode.UInt32, 4 },
		{ TypeCode.UInt64, 8 }
	}; 

	public static bool TryParseAsEnum<T>(this string input, out T value, T defaultValue = default(T)) where T : struct {
		var result = false;
		try {
			// Enum.Parse accepts member names and numeric strings; a null, empty or unknown input
			// throws and lands in the catch, which logs a warning and hands back defaultValue.
			value = (T)Enum.Parse(typeof(T), input);
			result = true;
		} catch (Exception e) {
			Log.w("Failed to parse enum: {0}", e);
			value = defaultValue;
			result = false;
		}
		return result;
	}

	public static T ParseAsEnum<T>(this string input, T defaultValue = default(T)) where T : struct {
		T result;
		TryParseAsEnum(input, out result, defaultValue);
		return result;
	}

	private static bool IsSignedTypeCode(TypeCode code) {
		switch (code) {
			case TypeCode.Byte:
			case TypeCode.UInt32:
			case TypeCode.UInt64:
			case TypeCode.UInt16:
				return false;
			default:
				return true;
		}
	}

	public static bool IsOptionSet(this Enum value, Enum option) {
		ValidateEnumForFlags(value);
		if (IsSignedTypeCode(value.GetTypeCode())) {
			var val = Convert.ToInt64(value);
			var opt = Convert.ToInt64(option);
			// All bits of option must be present: value 3 with option 2 gives 3 & 2 == 2, so true;
			// an option of 0 is always reported as set.
			return (val & opt) == opt;
		} else {
			var val = Convert.ToUInt64(value);
			var opt = Convert.ToUInt64(option);
			return (val & opt) == opt;
		}
	}

	private static void ValidateEnumForFlags(Enum value) {
		var type = value.GetType();
		if (validatedTypes.Contains(type))
			return;

		if (!type.IsDefined(typeof(FlagsAttribute), false))
			throw new Exception("Trying to get flags from non System.Flags enum: " + type);

		foreach (var subType in Enum.GetValues(type)) {
			if (IsSignedTypeCode(value.GetTypeCode())) {
				var x = Convert.ToInt64(subType);
				if (x == 0)
					continue;
				var maxBits = TypeCodeLength[value.GetTypeCode()];
				for (var bitOffset = 0; bitOffset < maxBits; bitOffset += 1) {
					var mask = 1 << bitOffset;
					// Throws when one of the checked low bits is set alongside any other bit, so a
					// member of value 3 (bits 0 and 1) is rejected while 1, 2 and 4 pass.
					if ((x & mask) != 0 && (x & mask) != x)
						throw new Exception("Invalid flag defined in type: " + type + " with value: " + x);
				}
			} else {
				var x = Convert.ToUInt64(subType);
				if (x == 0)
					continue;
				var maxBits = TypeCodeLength[value.GetTypeCode()];
				for (var bitOffset = 0; bitOffset < maxBits; bitOffset += 1) {
					var mask = (UInt64)(1 << bitOffset);
					if ((x & mask) != 0 && (x & mask) != x)
						throw new Exception("Invalid flag defined in type: " + type + " with value: " + x);
				}
			}
		}

		// Only types that passed are cached, so a failing type throws again on every call.
		validatedTypes.Add(type);
	}
}

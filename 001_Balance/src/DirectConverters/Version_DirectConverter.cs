/*
 * Serializes a System.Version for FullSerializer as a single string member "v", e.g. 1.2.3 becomes
 * {"v":"1.2.3"}.
 */
using System;
using System.Collections.Generic;

using FullSerializer;

namespace DirectConverters
{
	public class Version_DirectConverter : fsDirectConverter<Version>
	{
		protected override fsResult DoSerialize(Version model, Dictionary<string, fsData> serialized)
		{
			fsResult status = fsResult.Success;

			status += this.SerializeMember(serialized, "v", model.ToString());

			return status;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Version model)
		{
			fsResult status = fsResult.Success;

			string buf;
			status += this.DeserializeMember(data, "v", out buf);

			// A missing or empty "v" keeps the model's own value, which starts as the 0.0 version
			// from CreateInstance.
			if(string.IsNullOrEmpty(buf))
			{
				buf = model.ToString();
			}

			model = new Version(buf);

			return status;
		}

		public override object CreateInstance(fsData data, Type storageType)
		{
			return new Version();
		}
	}
}

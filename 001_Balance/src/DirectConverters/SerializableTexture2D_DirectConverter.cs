/*
 * Serializes a SerializableTexture2D for FullSerializer by its texture's content: "name", "w", "h"
 * and "pixels", every pixel as eight hex digits of RGBA, row by row from the bottom. A missing
 * texture is written with no members and read back as none.
 */
using System;
using System.Collections.Generic;
using System.Text;

using FullSerializer;
using UnityEngine;

namespace DirectConverters
{
	public class SerializableTexture2D_DirectConverter : fsDirectConverter<SerializableTexture2D>
	{
		protected override fsResult DoSerialize(SerializableTexture2D model, Dictionary<string, fsData> serialized)
		{
			fsResult status = fsResult.Success;
			Texture2D texture = model.Texture;
			if (texture == null)
				return status;

			var pixels = new StringBuilder();
			foreach (Color32 c in texture.GetPixels32())
				pixels.AppendFormat("{0:x2}{1:x2}{2:x2}{3:x2}", c.r, c.g, c.b, c.a);

			status += this.SerializeMember(serialized, "name", texture.name);
			status += this.SerializeMember(serialized, "w", texture.width);
			status += this.SerializeMember(serialized, "h", texture.height);
			status += this.SerializeMember(serialized, "pixels", pixels.ToString());
			return status;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref SerializableTexture2D model)
		{
			fsResult status = fsResult.Success;
			if (!data.ContainsKey("pixels"))
				return status;

			string name, pixels;
			int width, height;
			status += this.DeserializeMember(data, "name", out name);
			status += this.DeserializeMember(data, "w", out width);
			status += this.DeserializeMember(data, "h", out height);
			status += this.DeserializeMember(data, "pixels", out pixels);

			var colors = new Color32[width * height];
			for (int i = 0; i < colors.Length; i++)
				colors[i] = new Color32(Hex(pixels, i * 8), Hex(pixels, i * 8 + 2), Hex(pixels, i * 8 + 4), Hex(pixels, i * 8 + 6));
			var texture = new Texture2D(width, height) { name = name, filterMode = FilterMode.Point };
			texture.SetPixels32(colors);
			texture.Apply();
			model.Texture = texture;
			return status;
		}

		private static byte Hex(string text, int index)
		{
			return Convert.ToByte(text.Substring(index, 2), 16);
		}

		public override object CreateInstance(fsData data, Type storageType)
		{
			return new SerializableTexture2D();
		}
	}
}

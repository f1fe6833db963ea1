/*
 * Builds the full save location by joining Paths.privateDataPath with the serialized relative
 * _savePath.
 */
using System.IO;
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class SaveSettings : BalanceObject<SaveSettings>
	{
		[SerializeField]
		private string _savePath;

		public string savePath
		{
			get
			{
				return Path.Combine(Paths.privateDataPath, this._savePath);
			}
		}
	}
}

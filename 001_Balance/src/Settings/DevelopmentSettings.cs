/*
 * A ScriptableObject asset that only holds developer names and two flags.
 */
using UnityEngine;

namespace Settings
{
	public class DevelopmentSettings : ScriptableObject
	{
		public string[] developerNames;
		public bool skipDeveloperVerification;
		public bool forceHideAllDevelopersSettings;
	}
}

/*
 * Groups every specific culture under the neutral culture that is its parent, once, in the static
 * constructor, then answers name lookups from that map. A lookup finds the neutral culture by the
 * part before the first dash, then returns the specific culture matching the whole name, or the
 * first one listed. It logs and falls back to the thread's current culture when the neutral
 * culture is unknown or has no specific cultures.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class CultureInfoHelper
{
    static Dictionary<CultureInfo, List<CultureInfo>> specificCulturesWithNeutral;

    static CultureInfoHelper()
    {
        specificCulturesWithNeutral = new Dictionary<CultureInfo, List<CultureInfo>>();
        var neutralCultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
        var specificCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

        foreach (var neutralCulture in neutralCultures)
        {
            var specific = new List<CultureInfo>();
            foreach (var specificCulture in specificCultures)
            {
                if (specificCulture.Parent.Equals(neutralCulture))
                {
                    specific.Add(specificCulture);
                }
            }   

            specificCulturesWithNeutral.Add(neutralCulture, specific);
        }
    }

    /// <summary>
    /// For "pt-BR" the neutral part is "pt" and the whole "pt-br" is matched case-insensitively
    /// against its specific cultures; for "de" with no region the first specific culture in
    /// GetCultures order is returned directly.
    /// </summary>
    public static CultureInfo GetFirstSpecificCultureForCulture(string name)
    {
        var fullName = name.ToLowerInvariant();
        var splittedName = fullName.Split('-');
        var cultureName = splittedName[0];
        var regionName = splittedName.Length > 1 ? splittedName[1] : null;

        foreach (var pair in specificCulturesWithNeutral)
        {
            if (pair.Key.Name.ToLowerInvariant() == cultureName)
            {
                if (pair.Value.Count == 0)
                {
                    Debug.LogErrorFormat("Neutral culture does not contains any specific cultures: {0}", cultureName);
                    // break leaves the loop, so an empty neutral culture ends up returning the
                    // current culture below.
                    break;
                }

                if (regionName != null)
                {
                    foreach (var specificCulture in pair.Value)
                    {
                        if (specificCulture.Name.ToLowerInvariant() == fullName)
                        {
                            return specificCulture;
                        }
                    }

                    // A region that is not found only produces a warning; the first specific
                    // culture is still returned.
                    Debug.LogWarningFormat("Neutral culture '{0}' does not contains specific culture : {1}, returning first found", cultureName, regionName);
                }

                return pair.Value[0];
            }
        }

        Debug.LogWarningFormat("Can't find neutral culture with name: {0}, returning current culture", cultureName);
        return CultureInfo.CurrentCulture;
    }
}

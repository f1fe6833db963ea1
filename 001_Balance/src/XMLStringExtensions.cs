  /*
   * Turns the five predefined XML entities back into characters, leaving null or empty input
   * untouched.
   */
  using System;
using UnityEngine;
using System.Xml.Serialization;

public static class XMLStringExtensions
{
  public static string UnescapeXML( this string s )
  {
    if(string.IsNullOrEmpty(s))
    {
      return s;
    }

    string returnString = s;
    returnString = returnString.Replace("&apos;", "'");
    returnString = returnString.Replace("&quot;", "\"");
    returnString = returnString.Replace("&gt;", ">");
    returnString = returnString.Replace("&lt;", "<");
    // Replacing "&amp;" last keeps "&amp;lt;" as "&lt;" instead of turning it into "<".
    returnString = returnString.Replace("&amp;", "&");
    
    return returnString;
  }
}

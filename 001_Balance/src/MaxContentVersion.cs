/*
 * Parses an XML document whose root element must be named "version" and reads its "value"
 * attribute. Any parse or lookup failure is logged and leaves isValid false.
 */
using UnityEngine;
using System;

public class MaxContentVersion
{
	private class Log : LogModule<LogModuleConfigs.Application> {};

	public bool isValid;
	public string version;

	public MaxContentVersion(string xmlString)
	{
		isValid = false;
		try
		{
			NanoXML.NanoXMLDocument rootDoc = new NanoXML.NanoXMLDocument(xmlString);

			if (rootDoc.RootNode.Name != "version") throw new Exception("RootNode is not 'version'");
			version = rootDoc.RootNode.GetAttribute("value").Value;

			isValid = true;
		}
		catch (Exception e)
		{
			Log.e(e);
		}
	}
}

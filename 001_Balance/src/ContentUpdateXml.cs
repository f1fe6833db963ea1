/*
 * Parses a content update XML string whose root must be downloadable_content: it reads the
 * version, min_client and user_data attributes, then one Item per child node, each with one File
 * per grandchild. Any exception is caught and logged, leaving isValid false and keeping items
 * already added. GetFirstFileFromItem returns null for an unknown id or an empty item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NanoXML;

[Serializable]
public class ContentUpdateXml {
	private class Log : LogModule<LogModuleConfigs.Application> { }

	// Fields

	public bool isValid;

	public string version;

	public string minClient;

	public string userData;

	public Dictionary<string, Item> items = new Dictionary<string, Item>();

	[Serializable]
	public class Item {
		[Serializable]
		public class File {
			public string relPath;
			public string url;
			public string hash;
			public long size;
			public string attr;
		}
		
		public List<File> files = new List<File>();
	}

	// Methods

	public ContentUpdateXml(string xmlString) {
		try {
			var xml = new NanoXMLDocument(xmlString);
			if (xml.RootNode.Name != "downloadable_content") {
				throw new Exception("RootNode is not 'downloadable_content'");
			}

			version = xml.RootNode.GetAttribute("version").Value;
			minClient = xml.RootNode.GetAttribute("min_client").Value;
			userData = xml.RootNode.GetAttribute("user_data").Value;

			foreach (var itemNode in xml.RootNode.SubNodes) {
				var item = new Item();
				foreach (var fileNode in itemNode.SubNodes) {
					var file = new Item.File();
					file.relPath = fileNode.GetAttribute("rel_path").Value;
					file.url = fileNode.GetAttribute("url").Value;
					file.hash = fileNode.GetAttribute("hash").Value;
					// Invariant culture makes parsing independent of the device locale; a
					// non-numeric size throws and aborts the whole parse.
					file.size = long.Parse(fileNode.GetAttribute("size").Value, CultureInfo.InvariantCulture);
					file.attr = fileNode.GetAttribute("attr").Value;
					item.files.Add(file);
				}

				// The id is read after the item's files are parsed; a duplicate id makes
				// Dictionary.Add throw, which ends parsing with isValid false.
				var itemId = itemNode.GetAttribute("id").Value;
				items.Add(itemId, item);
			}

			// Reached only when the whole document parses without an exception.
			isValid = true;

		} catch (Exception exception) {
			Log.e("Failed to parse ContentUpdateXml: {0}", exception);
		}
	}

	public Item.File GetFirstFileFromItem(string itemId) {
		if (!items.ContainsKey(itemId)) {
			return null;
		}
		var item = items[itemId];
		if (item.files.Count == 0) {
			return null;
		}
		return item.files[0];
	}
}

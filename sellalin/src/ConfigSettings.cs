using System;
using System.IO;
using System.Configuration;
using System.Xml;

namespace sellalin {
	internal class ConfigSettings {
		private ConfigSettings()
		{}

		internal static bool cnfExists() {
			return File.Exists(getConfigFileName());
		}

		internal static void cnfCreate() {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<configuration>\r\n<appSettings>\r\n</appSettings>\r\n</configuration>");
			doc.Save(getConfigFileName());
		}

		/// <summary>
		/// Returns the value loaded when the configuration was read; a later WriteSetting is not
		/// seen here without refreshing the section. Missing keys give null.
		/// </summary>
		internal static string ReadSetting(string key) {
			return ConfigurationManager.AppSettings[key];
		}
		
		/// <summary>
		/// The key is placed into an XPath literal unescaped, so a key containing a single quote
		/// breaks the query. The search starts from the document root, not just from appSettings.
		/// </summary>
		internal static void WriteSetting(string key, string value) {		
			// load config document for current assembly
			XmlDocument doc = loadConfigDocument();

			// retrieve appSettings node
			XmlNode node = doc.SelectSingleNode("//appSettings");

			if (node == null)
				throw new InvalidOperationException("appSettings section not found in config file.");

			try {
				// select the 'add' element that contains the key
				XmlElement elem = (XmlElement)node.SelectSingleNode("//add[@key='" + key + "']");

				if (elem != null) {
					// key exists - so update value		
					elem.SetAttribute("value", value);
				}
				else {
					// key doesn't exist - so create new entry
					elem = doc.CreateElement("add");
					elem.SetAttribute("key", key);
					elem.SetAttribute("value", value);
					node.AppendChild(elem);
				}

				// save the configuration file
				doc.Save(getConfigFileName());
			}
			catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// A missing key makes RemoveChild receive null; that is turned into a "does not exist"
		/// error.
		/// </summary>
		internal static void RemoveSetting(string key) {
			// load config document for current assembly
			XmlDocument doc = loadConfigDocument();

			// retrieve appSettings node
			XmlNode node = doc.SelectSingleNode("//appSettings");

			try {
				if (node == null)
					throw new InvalidOperationException("appSettings section not found in config file.");

				// remove 'add' element with coresponding key
				node.RemoveChild(node.SelectSingleNode("//add[@key='" + key + "']"));
				doc.Save(getConfigFileName());
			}
			catch (NullReferenceException e) {
				throw new Exception("The key " + key + " does not exist.", e);
			}
		}

		private static XmlDocument loadConfigDocument() {
			try {
				XmlDocument doc = new XmlDocument();

				doc.Load(getConfigFileName());
				return doc;
			}
			catch (FileNotFoundException e) {
				throw new Exception("No configuration file found.", e);
			}
		}
		
		/// <summary>
		/// Edits the config file beside the executable, whose name is built from APP_NAME; renaming
		/// the executable without changing APP_NAME makes writes go to a file the application does
		/// not read.
		/// </summary>
		private static string getConfigFileName()
		{
			return AppDomain.CurrentDomain.BaseDirectory + "\\" + CGeneral.APP_NAME + ".exe.config";
		}
	}
}

/*
 * Reads and writes values stored as child elements of the root of Configuration.xml in the
 * application's base directory, through one shared instance. Every call loads the file again from
 * disk, and each write saves the whole document back, so values set elsewhere are seen on the next
 * read. The string constants are element names callers pass in. ToJson is a separate static helper
 * that turns a resource set into a JSON object string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Configuration;
using System.Resources;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;

namespace ServerLogic.Utility
{
	public class ConfigWrapper
	{
		/// <summary>
		/// Created once when the type is initialized; the private constructor keeps it the only
		/// instance.
		/// </summary>
		private static ConfigWrapper m_Instanse = new ConfigWrapper();

        public static ConfigWrapper Instance
		{
			get
			{
				return m_Instanse;
			}
		}
		
		private const string CONFIGURATION_FILE = "Configuration.xml";
		public const string CLIENT_SITE_URL     = "ClientSiteURL";
		public const string SITE_IP             = "SiteLicenseIP";
		public const string SERVER_IP           = "ServerIP";
		public const string SERVER_VERSION      = "ServerVersion";
		public const string DB_NAME             = "DBName";
        public const string DEBUG_LOG           = "DebugLog";
        public const string ALARMS_COUNT        = "AlarmsCount";
        public const string WO_COUNT            = "WorkOrdersCount";
        public const string LOG_COUNT           = "LogsCount";
        public const string SYS_NAME            = "ServerName";
        public const string SYS_CONTACT         = "SysContact";
        public const string SYS_LOCATION        = "SysLocation";
    	public const string SYS_DOWN            = "SysDown";
        public const string DISABLE_OUTLET      = "DisableOutlet";
        public const string EMAIL_SENT          = "EmailSent";
        public const string CURRENT_CULTURE     = "Culture";
        public const string AD_GROUP            = "ADGroup";
		public const string LAST_DISCOVERY		= "LastDiscovery";
		public const string IS_DISCOVERY_STARTED = "IsDiscoveryStarted";
		public const string LAST_BACKUP			= "LastBackup";
		public const string SERVER_WAN_NAME			= "ServerWanName";

		string configFileDir = AppDomain.CurrentDomain.BaseDirectory;

		private ConfigWrapper()
		{
		}

        /// <summary>
        /// A missing element gives an empty string, so a missing value and an empty one look the
        /// same to callers.
        /// </summary>
        public string Read(string elemName)
		{
            XElement element = XElement.Load(Path.Combine(configFileDir, CONFIGURATION_FILE));
            if (element.Element(elemName) != null)
                return element.Element(elemName).Value;
            return "";
        }

        /// <summary>
        /// Takes the resources for the current UI culture, falling back to parent cultures. Each
        /// key and value is quoted and escaped by JsonConvert.ToString, so entries A=x and B=y give
        /// { "A": "x", "B": "y" }.
        /// </summary>
        public static string ToJson(ResourceManager rm)
        {
            ResourceSet resourceSet = rm.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

            string res = "";

            foreach (var item in resourceSet)
            {
                if (res != "")
                    res += ", ";
                res += JsonConvert.ToString(Convert.ToString(((DictionaryEntry)item).Key)) + ": " + JsonConvert.ToString(Convert.ToString(((DictionaryEntry)item).Value));
            }

            return "{ " + res + " }";
        }

		/// <summary>
		/// SetElementValue adds the element if it is missing and replaces its value otherwise.
		/// </summary>
		public void Write(string elemName, string elemValue)
		{
			string filePath = Path.Combine(configFileDir, CONFIGURATION_FILE);
            XElement element = XElement.Load(filePath);

			element.SetElementValue(elemName, elemValue);

            element.Save(filePath);
		}

        /// <summary>
        /// A single name binds to Read(string), not to this overload; passing the same name twice
        /// makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string> Read(params string[] elemNames)
        {
            var resDict = new Dictionary<string, string>();

            XElement element = XElement.Load(Path.Combine(configFileDir, CONFIGURATION_FILE));
            string value = "";
            foreach (var elemName in elemNames)
            {
                value = element.Element(elemName) == null ? "" : element.Element(elemName).Value;
                resDict.Add(elemName, value);
            }

            return resDict;
        }

        /// <summary>
        /// All values are applied to one loaded document and saved together.
        /// </summary>
        public void Write(Dictionary<string, string> parameters)
        {
            string filePath = Path.Combine(configFileDir, CONFIGURATION_FILE);
            XElement element = XElement.Load(filePath);
            foreach (var p in parameters)
            {
                element.SetElementValue(p.Key, p.Value);
            }

            element.Save(filePath);
        }
	}
}

/*
 * Reads brand settings from an XML document embedded in this assembly and hands them out through
 * one shared instance. The constructor parses the whole resource once. Read returns the text of a
 * direct child of the root element and caches each value it finds. GetHelpFilePath builds on Read
 * to put a language into the help path. The public constants are the element names that callers
 * pass to Read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CommonServersLib.Brands
{
    public class BrandConfManager
    {
        /// <summary>
        /// Manifest resource name, so the XML must be compiled into this assembly under exactly
        /// this name for the constructor to find it.
        /// </summary>
        private const string BRAND_CONFIGURATION_FILE = "CommonServersLib.Brands.BrandConf.xml";

        /// <summary>
        /// Element names under the XML root, used as keys for Read; each value is the text of the
        /// matching child element.
        /// </summary>
        public const string BRAND_NAME = "BrandName";
        public const string SYSTEM_NAME = "SystemName";
        public const string HELP_FILE_PATH = "HelpFilePath";
        public const string SNMP_OID = "SnmpOID";
        public const string SCANNER_TRAP_OID = "ScannerTrapOID";
        public const string PANEL_TRAP_OID = "PanelTrapOID";
        public const string PANELPORT_TRAP_OID = "PanelPortTrapOID";
        public const string OUTLET_TRAP_OID = "OutletTrapOID";
        public const string PC_TRAP_OID = "PCTrapOID";
        public const string WO_TRAP_OID = "WOTrapOID";
        public const string DISCOVERY_TRAP_OID = "DiscoveryTrapOID";
        public const string LICENSING_TRAP_OID = "LicensingTrapOID";
        public const string GENERAL_TRAP_OID = "GeneralTrapOID";
        public const string ACTIVE_DIRECTORY_TRAP_OID = "ActiveDirectoryTrapOID";
        public const string SERVER_NAME_OID = "ServerNameOID";
        public const string DATE_OID = "DateOID";
        public const string ALARM_ID_OID = "AlarmIdOID";
        public const string ALARM_DETAILS_OID = "AlarmDetailsOID";
        public const string MESSAGE_OID = "MessageOID";
        public const string OBJECT_DETAILS_OID = "ObjectDetailsOID";
        public const string SCANNER_ID_OID = "ScannerIdOID";
        public const string CONTACTPORT_TRAP_OID = "ContactPortTrapOID";
        public const string PASSIVEPORT_TRAP_OID = "PassivePortTrapOID";

        private XDocument _brandConfFileContent;
        /// <summary>
        /// Cache of values already found in the document, keyed by element name; names with no
        /// matching element are never stored here.
        /// </summary>
        private Dictionary<string, string> _brandConfDictionary;

        /// <summary>
        /// Created when the class is first used, so the embedded XML is parsed once and shared by
        /// all callers.
        /// </summary>
        private static BrandConfManager _instanse = new BrandConfManager();
        public static BrandConfManager Instance
        {
            get
            {
                return _instanse;
            }
        }

        private BrandConfManager()
        {	
            Stream brandConfStream = GetType().Assembly.GetManifestResourceStream(BRAND_CONFIGURATION_FILE);
            _brandConfFileContent = XDocument.Load(XmlReader.Create(brandConfStream));
            _brandConfDictionary = new Dictionary<string, string>();
        }

        public string Read(string elemName)
        {
            string elementReq = "";
            // On a cache miss TryGetValue leaves elementReq null, so it is reset to empty; a name
            // absent from the document returns an empty string and is searched again on every
            // call.
            if (!_brandConfDictionary.TryGetValue(elemName, out elementReq))
            {
                elementReq = "";
                if (_brandConfFileContent != null)
                {
                    if (_brandConfFileContent.Root.Element(elemName) != null)
                    {
                        elementReq = _brandConfFileContent.Root.Element(elemName).Value;
                        _brandConfDictionary.Add(elemName, elementReq);
                    }
                }
            }
            return elementReq;
        }

        private const string HELP_FILE_PATH_PARAMETER = "{lang}";
        public string GetHelpFilePath(string culture = null)
        {
            string sampleHelpFilePath = Read(HELP_FILE_PATH);
            // Only a path holding the {lang} token is localized: "help/{lang}/index.htm" with
            // culture "en-US" gives "help/en-us/index.htm"; without the token, or with no culture,
            // the stored path comes back unchanged, token included.
            if (Instance.Read(HELP_FILE_PATH).Contains(HELP_FILE_PATH_PARAMETER))
            {
                if (culture != null)
                {
                    return Read(HELP_FILE_PATH).Replace(HELP_FILE_PATH_PARAMETER, culture.ToLower());
                }
                else
                    return sampleHelpFilePath;
            }
            else
                return sampleHelpFilePath;
        }
    }
}

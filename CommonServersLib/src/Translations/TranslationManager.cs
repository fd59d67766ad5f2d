/*
 * Serves translated strings for eight categories from per-language JSON files. Each category has a
 * static dictionary that starts null. The first lookup that finds its dictionary null loads every
 * category still null under one shared lock, and later lookups read from memory. Lookups return
 * null instead of throwing when a key or a file is missing. ClearResources drops all dictionaries
 * so that the next lookup reloads them, and the path getters expose file locations for a given
 * language.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;

namespace CommonServersLib.Translations
{
    public class TranslationManager
    {
        /// <summary>
        /// Lock object held around the null check, load and lookup in GetResource, and around
        /// ClearResources.
        /// </summary>
        private static object _resourcesLoader = new object();
        /// <summary>
        /// Maps resource key to entry and stays null until loaded; the cache is not keyed by
        /// culture, so it holds the language that was current on the thread that loaded it.
        /// </summary>
        private static Dictionary<string, TranslatedResource> _alarms = null;
        private static Dictionary<string, TranslatedResource> _captions = null;
        private static Dictionary<string, TranslatedResource> _exceptions = null;
        private static Dictionary<string, TranslatedResource> _messages = null;
        internal static Dictionary<string, TranslatedResource> _properties = null;
        private static Dictionary<string, TranslatedResource> _logs = null;
        private static Dictionary<string, TranslatedResource> _traps = null;
        private static Dictionary<string, TranslatedResource> _smtps = null;

        public static void ClearResources()
        {
            // Taking the lock means a concurrent GetResource never sees a half-cleared set;
            // afterwards the next lookup reloads using that thread's current culture.
            lock (_resourcesLoader)
            {
                _alarms = null;
                _captions = null;
                _exceptions = null;
                _messages = null;
                _properties = null;
                _logs = null;
                _traps = null;
                _smtps = null;
            }
        }

        /// <summary>
        /// Called from GetResource with the lock held; it loads every category that is still null,
        /// not just the requested one, so one miss fills the whole cache.
        /// </summary>
        private static void LoadResources()
        {
            if (_alarms == null)
            {
                // The field is assigned before its file is read, so LoadResourceFile fills the
                // static dictionary in place.
                _alarms = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Alarms", ref _alarms);
            }

            if (_captions == null)
            {
                _captions = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Captions", ref _captions);
            }

            if (_exceptions == null)
            {
                _exceptions = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Exceptions", ref _exceptions);
            }

            if (_messages == null)
            {
                _messages = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Messages", ref _messages);
            }

            if (_properties == null)
            {
                _properties = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Properties", ref _properties);
            }

            if (_traps == null)
            {
                _traps = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Traps", ref _traps);
            }

            if (_logs == null)
            {
                _logs = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Logs", ref _logs);
            }

            if (_smtps == null)
            {
                _smtps = new Dictionary<string, TranslatedResource>();
                LoadResourceFile("Smtp", ref _smtps);
            }
        }

        private static void LoadResourceFile(string prefix, ref Dictionary<string, TranslatedResource> dict)
        {
            string fileName = GetTranslatedResourcesPath(prefix);
            try
            {
                // The file must be a JSON object whose properties are the keys, each holding an
                // object with "value" and "format" members; for {"Save": {"value": "Sauver"}} the
                // entry gets key Save and Value Sauver.
                dynamic jDoc = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(fileName));
                foreach (dynamic item in jDoc)
                {
                    dict.Add(item.Name,
                        new TranslatedResource()
                        {
                            Key = item.Name,
                            Value = item.First["value"],
                            Format = item.First["format"]
                        });
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or malformed JSON, surfaces as a
                // FormatException whose message is the file path; the original exception is not
                // attached.
                throw new FormatException(fileName);
            }
        }

        /// <summary>
        /// gets the file path to the translated resource file.
        /// to support standalone operation, use platform specific file path.
        /// </summary>
        /// <param name="prefix">the file name related prefix</param>
        /// <param name="language">the language for which to return the translated resources file path. if null, the current language will be used</param>
        /// <returns>the file path to the translated resource file.</returns>
        private static string GetTranslatedResourcesPath(string prefix, string language = null)
        {
            // With no language given, the thread's culture name is used: fr-FR with prefix Alarms
            // gives App_Data/Translations/Alarms/AlarmsResources_fr-FR.json.
            if (language == null)
                language = Thread.CurrentThread.CurrentCulture.Name;

            // web browsers send the Chinese locale as zh causing to a failure in finding the language resources file zh.json
            // therefore we'll change the 'zh' to 'zh_Hans'
            if (language == "zh")
                language = "zh_Hans"; 
            
            // Outside an ASP.NET request there is no HttpContext, so the path is resolved against
            // the application base directory with the platform separator; inside one, MapPath
            // resolves the same path from the site root.
            if (HttpContext.Current == null)
            {
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                var filePath = $"App_Data/Translations/{prefix}/{prefix}Resources_{language}.json";
                return Path.Combine(baseDirectory, filePath.Replace('/', Path.DirectorySeparatorChar));
            }
                
            return HttpContext.Current.Server.MapPath("~/App_Data/Translations/" + prefix + "/" + prefix + "Resources_" + language + ".json");
        }

        private static string GetResource(ref Dictionary<string, TranslatedResource> dict, string key)
        {
            try
            {
                // dict is passed by ref so that, once LoadResources assigns the static field, the
                // lookup below sees the loaded dictionary rather than the null it started with.
                lock (_resourcesLoader)
                {
                    if (dict == null)
                    {
                        LoadResources();
                    }

                    // A missing key throws KeyNotFoundException and a failed load throws
                    // FormatException; the catch turns both into null, so callers must handle a
                    // null result.
                    return dict[key].Value;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each getter binds one category dictionary to GetResource; the first call to any of them
        /// loads all categories.
        /// </summary>
        public static string GetAlarm(string key)
        {
            return GetResource(ref _alarms, key);
        }

        public static string GetCaption(string key)
        {
            return GetResource(ref _captions, key);
        }

        public static string GetException(string key)
        {
            return GetResource(ref _exceptions, key);
        }

        public static string GetMessage(string key)
        {
            return GetResource(ref _messages, key);
        }

        public static string GetProperty(string key)
        {
            return GetResource(ref _properties, key);
        }

        public static string GetLog(string key)
        {
            return GetResource(ref _logs, key);
        }

        public static string GetTrap(string key)
        {
            return GetResource(ref _traps, key);
        }

        public static string GetSmtp(string key)
        {
            return GetResource(ref _smtps, key);
        }

        /// <summary>
        /// These getters only build the path for the given language, with null meaning the current
        /// culture and zh mapped to zh_Hans; they neither read nor cache the file.
        /// </summary>
        public static string GetAlarmsFilePath(string language)
        {
            return GetTranslatedResourcesPath("Alarms", language);
        }

        public static string GetExceptionsFilePath(string language)
        {
            return GetTranslatedResourcesPath("Exceptions", language);
        }

        public static string GetMessagesFilePath(string language)
        {
            return GetTranslatedResourcesPath("Messages", language);
        }

        public static string GetCaptionsFilePath(string language)
        {
            return GetTranslatedResourcesPath("Captions", language);
        }

        public static string GetPropertiesFilePath(string language)
        {
            return GetTranslatedResourcesPath("Properties", language);
        }

        public static string GetLogsFilePath(string language)
        {
            return GetTranslatedResourcesPath("Logs", language);
        }

        public static string GetTrapsFilePath(string language)
        {
            return GetTranslatedResourcesPath("Traps", language);
        }

        public static string GetSmtpFilePath(string language)
        {
            // Uses the same "Smtp" prefix as the loader, so the path matches the file GetSmtp reads.
            return GetTranslatedResourcesPath("Smtp", language);
        }
    }
}

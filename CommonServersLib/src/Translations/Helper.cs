/*
 * Maps enum values to translated display names and parses such names back into enum values.
 * Translation keys are built as the enum type name, an underscore and the member name, and are
 * looked up through TranslationManager. A value with no translation is shown by its member name.
 * ParseEnum first tries the text as a member name, then searches the loaded translations for an
 * entry whose text equals it.
 */
namespace CommonServersLib.Translations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class Helper
    {

        /// <summary>
        /// Lists every public static field of the argument's type, which for an enum is each
        /// declared member, so the value passed only supplies the type.
        /// </summary>
        public static IEnumerable<Enum> GetEnumValues(Enum enumeration)
        {
            return enumeration
                    .GetType()
                    .GetFields(BindingFlags.Static | BindingFlags.Public)
                    .Select(gfield => (Enum)gfield.GetValue(enumeration));
        }

        public static List<string> GetEnumDescriptions(Enum enumeration)
        {
            List<string> ls = new List<string>();
            foreach (Enum ef in GetEnumValues(enumeration))
            {
                ls.Add(GetEnumValueName(ef));
            }
            return ls;
        }


        public static string GetEnumValueName(this Enum enumValue)
        {
            // Returns the member name when the lookup yields null.
            string res = TranslationManager.GetProperty(enumValue.GetType().Name + "_" + enumValue.ToString());
            if (res != null)
                return res;
            return enumValue.ToString();
        }


        public static string GetStringName(object value)
        {
            return TranslationManager.GetProperty(value.ToString());
        }

        public static string GetCompexName(string prefix, string name)
        {
            return TranslationManager.GetProperty(prefix + "_" + name);
        }

        public static object ParseEnum(Type enumType, string value)
        {
            // Text that already names a member is parsed directly, without consulting
            // translations.
            if (enumType.GetMember(value).Length > 0)
            {
                return Enum.Parse(enumType, value);
            }
            string name = null;
            // A property lookup makes sure the translations are loaded.
            TranslationManager.GetProperty(enumType.Name + "_" + value);
            var properties = TranslationManager._properties;
            // Only entries whose key carries this enum's prefix are checked.
            if (properties != null)
            foreach (TranslatedResource tr in properties.Values.Where(p => p.Key.StartsWith(enumType.Name + "_")).ToList())
            {
                // If several translations share the same text, the last one matched wins.
                if (tr.Value != null && tr.Value == value)
                {
                    name = tr.Key.Substring((enumType.Name + "_").Length);
                }

            }
            if (name != null)
            {
                return Enum.Parse(enumType, name);
            }

            // Reached when the text is neither a member name nor any translation of one.
            throw new InvalidOperationException();
        }

    }
}

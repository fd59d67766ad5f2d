/*
 * Plain data holder for one translation: its Key, translated Value and a Format string.
 */
namespace CommonServersLib.Translations
{
    public class TranslatedResource
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Format { get; set; }

    }
}

/*
 * Declares an empty internal class with no members.
 */
namespace CommonServersLib.Translations
{
    class HttpResponseMessage
    {
    }
}

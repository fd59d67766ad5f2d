/*
 * Two categories, User valued 0 and General valued 1.
 */
namespace ServerLogic
{
    public enum Category
    {
        User = 0,
        General = 1
    }
}

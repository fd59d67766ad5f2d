/*
 * Permission group kinds; None is 0, so it is the default value.
 */
namespace ServerLogic.Security
{
    public enum PermGroupType
    {
        None = 0,
        Admininstrators = 1,
        ReadOnly = 2,
    }
}

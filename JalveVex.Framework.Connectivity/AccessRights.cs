/*
 * Names the access rights an item can have; All is the only value.
 */
namespace JalveVex.Framework.Connectivity
{
    public enum AccessRights
    {
        All
    }
}

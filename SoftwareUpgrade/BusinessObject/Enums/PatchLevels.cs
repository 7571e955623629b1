/*
 * Enumerates two patch levels: Program (0) and User (1).
 */
namespace SoftwareUpgrade.BusinessObject.Enums
{
    public enum PatchLevels
    {
        Program = 0,
        User
    }
}

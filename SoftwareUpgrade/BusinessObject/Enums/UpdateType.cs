/*
 * Names two update kinds: Patchs (0) and Setup (1).
 */
namespace SoftwareUpgrade.BusinessObject.Enums
{
    public enum UpdateType
    {
        Patchs,
        Setup
    }
}

/*
 * Icon index enum whose only named value, Default, is zero.
 */
namespace SybeFen.Functions.Enums
{
    public enum IconIndex
    {
        Default = 0
    }
}

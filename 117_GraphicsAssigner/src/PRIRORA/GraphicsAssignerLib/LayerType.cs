/*
 * Lists three layer kinds, user, system and temporary, with the explicit values 0, 1 and 2.
 */
namespace PRIRORA.GraphicsAssignerLib
{
    public enum LayerType
    {
        User = 0,
        System = 1,
        Temporary = 2,
    }
}

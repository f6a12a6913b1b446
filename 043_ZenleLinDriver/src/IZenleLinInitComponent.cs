namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Marks the init components of the ZenleLin driver: MEF creates every export of this contract
    /// when the server bootstrap composes ZenleLinInitComponentImporter.
    /// </summary>
    internal interface IZenleLinInitComponent
    {
    }
}

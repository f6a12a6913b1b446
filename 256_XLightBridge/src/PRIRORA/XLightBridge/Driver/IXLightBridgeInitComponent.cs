namespace PRIRORA.XLightBridge.Driver
{
    /// <summary>
    /// Marks an X-Light Bridge part that MEF creates at start-up: each one is exported under this
    /// type and composed by the bootstrap component that imports them all.
    /// </summary>
    public interface IXLightBridgeInitComponent
    {
    }
}

namespace PRIRORA.BlacklightIIBridge.Driver
{
    /// <summary>
    /// Marks a Blacklight II Bridge part that MEF creates at start-up: each one is exported under
    /// this type and composed by the bootstrap component that imports them all.
    /// </summary>
    public interface IBlacklightBridgeInitComponent
    {
    }
}

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A conventient delegate for APIs, that may requore a arguments parameter,
    /// but does not require an argument model.
    /// This can prevent breaking API changes by allowing the API to adapt to reading internal
    /// values without needing to change the method sigature.
    /// </summary>
    /// <param name="args">The interpreted command line arguments</param>
    /// <remarks>To know what we can do here, we need publish API documentation that describes
    /// all of the information that we can read from the arguments parameter.</remarks>
    public delegate void ConfigProvider(StubLoader args);
}

namespace PRIRORA.DisplayUtils.DisplayStrings
{
    /// <summary>
    /// Implemented by classes that provide variants of a string stored
    /// as different CharacterSet enums (for use with IHSource.SetDisplayString)
    /// or just for convenience in a C# class
    /// </summary>
    public interface IRepresentsNameValue
    {
        /// <summary>
        /// Long form name text
        /// </summary>
        string LongName { get; }

        /// <summary>
        /// Short form text
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// Formatting section that is not stored as a value <see cref="ValueAndFormatElement"/>
        /// </summary>
        string FormatComponent { get; }
    }
}

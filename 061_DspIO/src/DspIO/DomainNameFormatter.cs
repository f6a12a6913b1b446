namespace DspIO { using PRIRORA.RoutingEngine;
    /// <summary>
    /// Width that every formatted name is padded to; a name longer than this is left whole rather
    /// than cut, and zero means no padding.
    /// </summary>
    internal class DomainNameFormatter { private ushort width; public DomainNameFormatter() { } public ushort Justification { get { return width; } set { width = value; } }
    /// <summary> Generate a string that names the item, padded to the justification width, followed by its DSP object. </summary>
    public string Format<TDspObject>(DirectoryStackDriveConverter<TDspObject> item) where TDspObject : class, PRIRORA.RoutingEngine.IO.IRoutable { string name = ((object)item.DomainName).ToString(); int padding = Justification - name.Length; string spaces = padding > 0 ? new string(' ', padding) : string.Empty; return string.Format("{0}{1} ({2})", (object)name, (object)spaces, (object)item.DspObject); }
    /// <summary> Generate strings that name each of the items in an input list, padded to the longest name, followed by their DSP objects. </summary>
    public static System.Collections.Generic.IEnumerable<string> Format<TDspObject>(System.Collections.Generic.IList<DirectoryStackDriveConverter<TDspObject>> items) where TDspObject : class, PRIRORA.RoutingEngine.IO.IRoutable { PRIRORA.UtilsLib.PriroraAssert.Assert(items != null); PRIRORA.UtilsLib.PriroraAssert.Assert(PRIRORA.UtilsLib.PriroraAssert.ForAll<DirectoryStackDriveConverter<TDspObject>>(items, item => item != null)); string longest = PRIRORA.DspIO.Diagnostics.Helper.Longest(System.Linq.Enumerable.Select<DirectoryStackDriveConverter<TDspObject>, string>(items, item => ((object)item.DomainName).ToString())); DomainNameFormatter formatter = new DomainNameFormatter(){Justification = (ushort)longest.Length}; return System.Linq.Enumerable.Select<DirectoryStackDriveConverter<TDspObject>, string>(items, new System.Func<DirectoryStackDriveConverter<TDspObject>, string>(formatter.Format<TDspObject>)); } }
}

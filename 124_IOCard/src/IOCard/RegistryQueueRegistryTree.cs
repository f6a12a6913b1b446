/*
 * Holds an AspectCollectionRegistryTree with four ushort values and a flag, and provides four
 * shared predefined entries that ResolveDockingPane finds by integer code, returning the same
 * instance on every lookup.
 */
using System.Collections.Generic;

namespace PRIRORA.IOCard;

public class RegistryQueueRegistryTree
{
    /// <summary>
    /// All four constants equal 16, the value the predefined entries assign to their ushort
    /// properties.
    /// </summary>
    public const int urlList = 0x10;

    public const int cancelInitialized = 0x10;

    public const int parentVersion = 0x10;

    public const int childUrl = 0x10;

    private readonly AspectCollectionRegistryTree _collection;

    private ushort _hideMethod;

    private ushort _extractBuilder;

    private ushort _disposeDirectory;

    private ushort _processNetwork;

    /// <summary>
    /// Properties not named in an initializer stay 0, so this entry has DisposeDirectory and
    /// ProcessNetwork at 0.
    /// </summary>
    public static readonly RegistryQueueRegistryTree userDataID = new(
            AspectCollectionRegistryTree.urlList
        )
        { IsStandard = true, HideMethod = 16, ExtractBuilder = 16 };

    public static readonly RegistryQueueRegistryTree categoryID = new(AspectCollectionRegistryTree.urlList)
    {
        IsStandard = true,
        HideMethod = 16
    };

    public static readonly RegistryQueueRegistryTree keywordsCount = new(AspectCollectionRegistryTree.urlList)
    {
        IsStandard = true,
        ExtractBuilder = 16
    };

    public static readonly RegistryQueueRegistryTree queryCache = new(
            AspectCollectionRegistryTree.cancelInitialized
        )
        { IsStandard = true, DisposeDirectory = 16, ProcessNetwork = 16 };

    /// <summary>
    /// The dictionary is declared after the four entries because static initialization runs in
    /// textual order, so the entries are already assigned when it is built.
    /// </summary>
    private static readonly Dictionary<int, RegistryQueueRegistryTree> s_byStatusCode = new()
    {
        { 19, userDataID }, { 18, categoryID }, { 17, keywordsCount }, { 35, queryCache }
    };

    public AspectCollectionRegistryTree CheckMenuItem => _collection;

    /// <summary>
    /// Only code in this class can set this flag, so entries built elsewhere keep it false.
    /// </summary>
    public bool IsStandard { get; private set; }

    /// <summary>
    /// The setters are public and the predefined entries are shared, so a change made through one
    /// lookup is seen by every caller.
    /// </summary>
    public ushort HideMethod
    {
        get => _hideMethod;
        set => _hideMethod = value;
    }

    public ushort ExtractBuilder
    {
        get => _extractBuilder;
        set => _extractBuilder = value;
    }

    public ushort DisposeDirectory
    {
        get => _disposeDirectory;
        set => _disposeDirectory = value;
    }

    public ushort ProcessNetwork
    {
        get => _processNetwork;
        set => _processNetwork = value;
    }

    public RegistryQueueRegistryTree(AspectCollectionRegistryTree baseValue)
    {
        _collection = baseValue;
    }

    /// <summary>
    /// Unknown codes return null: for example, 35 gives queryCache and 20 gives null.
    /// </summary>
    public static RegistryQueueRegistryTree ResolveDockingPane(int baseValue)
    {
        if (!s_byStatusCode.ContainsKey(baseValue)) return null;
        return s_byStatusCode[baseValue];
    }
}

/*
 * A name-valued generic function for the sound object name, with showfile storage and no grouping.
 * Its default long name follows the assigner's SelectMemory: each windowCollection event on
 * _status rebuilds it, so for example SelectMemory 3 gives "OSC Channel 3".
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

namespace AudioServer;

class PaneOptions : GenericFunction
{
    private readonly ComponentInvoker _status;
    private readonly string[] _options = { "SObN", "Sound object name" };
    private string _freeList;
    private const string DefaultLongName = "OSC Channel ";
    public static NameValueEventArgs DefaultValue = new NameValueEventArgs(NameEditStatus.Default, string.Empty);

    internal PaneOptions(ComponentInvoker assigner) : base(DefaultValue, false)
    {
        _status = assigner;
        SetFunctions(new DirectoryScope("DbSoundscapeSoundObjectName", _status.Regularity, _status.Regular, 0, _options, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
        _status.windowCollection += OpenAspect;
    }

    public string FreeCommand
    {
        get { return _freeList; }
        set
        {
            // An unchanged value is ignored. A new value refreshes the assigner function only
            // while the current name is still in Default edit status, so names in any other status
            // are not refreshed.
            if (_freeList == value)
            {
                return;
            }
            _freeList = value;
            NameValueEventArgs oldValue = CurrentValue as NameValueEventArgs;
            if (oldValue != null && oldValue.LongNameEditStatus == NameEditStatus.Default)
            {
                RefreshAssignerFunction();
            }
        }
    }

    private void OpenAspect(object s, EventArgs e)
    {
        FreeCommand = DefaultLongName + _status.SelectMemory.ToString();
    }

    protected override void UpdateHardware()
    {
    }
}

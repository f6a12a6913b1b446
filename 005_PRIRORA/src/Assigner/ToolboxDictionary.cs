/*
 * Wraps a named value-in, value-out assigner function and forwards each generic input value to
 * nextSyncObject subscribers.
 */
namespace PRIRORA.AssignerLib;

using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

internal class ToolboxDictionary<T> : AssignerFunction
{
    public ToolboxDictionary(string name, int regular, AssignerRegularity regularity, int parentPath)
        : base(
            name,
            regularity,
            regular,
            parentPath,
            DisplayAs.Text,
            null,
            InputValidity.Value,
            OutputValidity.Value,
            DisplayUnits.Percent,
            LedColourType.Forbidden,
            true
        )
    {
    }

    public event Action<T>? nextSyncObject;

    protected internal override void Input(ValueEventArgs e)
    {
        // Other event-argument types are ignored; the cast to T goes through object, so a value of
        // another type throws InvalidCastException.
        if (e is GenericValueEventArgs args)
            nextSyncObject?.Invoke((T)(object)args.Value);
    }
}

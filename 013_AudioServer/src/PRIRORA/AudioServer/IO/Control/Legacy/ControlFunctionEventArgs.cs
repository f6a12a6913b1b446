/*
 * Carries the four identity fields shared by a family of snapshot mementos and stamps them into
 * new mementos, so each memento built from one family differs only in name and value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.IO.Control.Legacy
{
    public struct
    MementoFamilyId
    {
        public AssignerRegularity Regularity { get; set; }
        public int Regular { get; set; }
        public int Index { get; set; }
        public AutoSection AutoSection { get; set; }
        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento BuildMemento(string name, ValueEventArgs value)
        {
            // Each call returns a new memento holding this struct's current field values.
            return new()
            {
                Regularity = Regularity,
                Regular = Regular,
                Index = Index,
                AutoSection = AutoSection,
                Name = name,
                Value = value
            };
        }
    }
}

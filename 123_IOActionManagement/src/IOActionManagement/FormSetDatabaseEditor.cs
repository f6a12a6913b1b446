/*
 * Provides the single, lazily built registry of GpiInputAction entries. Besides the shared add,
 * lookup and removal methods, it gets the removal overload that hands back the removed action's
 * fire handler.
 */
using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class FormSetDatabaseEditor : RegistryScopeDatabaseEditor<GpiInputAction>
    {
        private static readonly Lazy<FormSetDatabaseEditor> namesInstance = new Lazy<FormSetDatabaseEditor>(() => new FormSetDatabaseEditor());

        private FormSetDatabaseEditor()
        {
        }

        public static FormSetDatabaseEditor GenerateStore
        {
            get
            {
                return namesInstance.Value;
            }
        }
    }
}

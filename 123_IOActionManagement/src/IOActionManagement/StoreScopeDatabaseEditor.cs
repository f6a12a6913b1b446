/*
 * Sealed registry-scope database editor for event input actions, exposed as one shared instance
 * through GenerateStore and built on first use.
 */
namespace IOActionManagement
{
    using PRIRORA.Utils;
    using PRIRORA.TalbeVik.InputActionLib;
    using System;
    using System.Runtime.CompilerServices;

    internal sealed class StoreScopeDatabaseEditor : RegistryScopeDatabaseEditor<EventInputAction>
    {
        /// <summary>
        /// The default Lazy mode lets concurrent first readers of GenerateStore all receive the
        /// same single instance.
        /// </summary>
        private static readonly Lazy<StoreScopeDatabaseEditor> namesInstance = new Lazy<StoreScopeDatabaseEditor>(delegate {
            return new StoreScopeDatabaseEditor();
        });

        private StoreScopeDatabaseEditor()
        {
        }

        public static StoreScopeDatabaseEditor GenerateStore =>
            namesInstance.Value;
    }
}

using System.Diagnostics.CodeAnalysis;

namespace DanteStageboxGUI
{
    /// <summary>
    /// The activator editor serializer.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "<Pending>")]
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "<Pending>")]
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "<Pending>")]
    internal enum ActivatorTokenEditorSerializer
    {
        /// <summary>
        /// Own all.
        /// </summary>
        OwnAll,

        /// <summary>
        /// Take all.
        /// </summary>
        TakeAll,

        /// <summary>
        /// Release all.
        /// </summary>
        ReleaseAll
    }
}

/*
 * Defines an assignable-control attribute whose constructor forwards both arguments to its base,
 * with null as the third.
 */
using PRIRORA.BlacklightIIBridge;

namespace BlacklightIIBridge.ViewModels
{
    class BookmarkSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public BookmarkSite(string activeSession, DeviceParameterId parentLock) : base(activeSession, parentLock, null)
        {
        }
    }
}

/*
 * Drag-and-drop selection modes; Single is the zero default value.
 */
namespace PRIRORA.NetworkTypes {
    using System;

    public enum DragAndDropSelectionMode {
        Single = 0,
        Multiple = 1,
    }
}

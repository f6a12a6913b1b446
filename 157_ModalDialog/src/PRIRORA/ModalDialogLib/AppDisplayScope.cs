/*
 * Selects which app displays show a dialog; constructors default to All.
 */
using System.Collections.Concurrent;

namespace PRIRORA.ModalDialogLib
{
  public enum AppDisplayScope
  {
    All,
    FrontPanelOnly
  }
}

/*
 * Callback type taking response data, used by DialogStackServerLayout.OnResponseReceived.
 */
namespace PRIRORA.ModalDialogLib
{
  public delegate void TextFileDictionaryServerLayout(PRIRORA.ModalDialogLib.DialogResponseData responseData);
}

/*
 * Contract of three progress-popup methods taking a title, a message with float progress, and
 * nothing.
 */
namespace AudioServer;

internal interface FormConverter
{
    void OpenProgressPopup(string title);
    void UpdateProgressPopup(string message, float progress);
    void CloseProgressPopup();
}

/*
 * Contract of three parameterless void methods with no defined call order.
 */
namespace AudioServer;

internal interface ImageConverter
{
    void ExtractAddin();
    void EnableActivity();
    void AttachDialog();
}

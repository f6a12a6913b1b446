/*
 * Contract of two parameterless methods returning FunctionEventArgs and BitmapSettings; it is an
 * interface, not an attribute.
 */
namespace AudioServer;

internal interface IconAttribute
{
    FunctionEventArgs QuoteVector();
    BitmapSettings CheckToolbox();
}

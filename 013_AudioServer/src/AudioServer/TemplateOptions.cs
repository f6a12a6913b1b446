/*
 * Contract with one method taking an integer index and an IDspDest destination.
 */
using PRIRORA.DspIO;

namespace AudioServer;

internal interface TemplateOptions
{
    void InsertTextFile(int index, IDspDest dest);
}

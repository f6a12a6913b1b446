/*
 * Declares a contract exposing a trace source, a FindPane string and a CleanOutline flag.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Diagnostics;

    internal interface PathStreamOutlineAttribute
    {
        TraceSource JoinXmlFile { get; }
        string FindPane { get; }
        bool CleanOutline { get; }
    }
}

/*
 * Declares a callback taking an integer percentage and returning nothing.
 */
using System.Collections.Concurrent;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public delegate void IconTable (int percent);
}

/*
 * Declares a uint property and a method mapping a sequence of uints to another sequence.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal interface FunctionHelper
    {
        uint ViewMenuItemAndPublishAssistant { get; }

        IEnumerable<uint> SaveTemplateAndPublishAssistant(IEnumerable<uint> xmls);
    }
}

using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Exception carrying a simple explanatory message and, where appropriate, the
    /// original exception object.
    /// </summary>
    public class TemplateServiceServerLayout : Exception
    {
        // For throw-outs from other exception handlers etc
        public TemplateServiceServerLayout(string msg, Exception ex) : base(msg, ex)
        {

        }
        /// <summary>
        /// Message only, when there is no underlying exception to wrap.
        /// </summary>
        public TemplateServiceServerLayout(string msg) : base(msg)
        {

        }
    }

}

/*
 * Applies a settings object's ITranslatable conversion to OSC values in both directions. It wraps
 * incoming-message callbacks so that arguments are reverse-translated first, and it translates and
 * then validates outgoing arguments.
 */
using PRIRORA.PriroraRugOsc.Core;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.OscControl
{
    internal static class OscTranslationHelpers
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OscTranslationHelpers");
        
        public static OscAddressCallback.Callback GetReverseTranslatingHandler(OscAddressCallback.Callback callback, OscParameterSettings settings)
        {
            // The ITranslatable check runs for each message inside the closure. Settings without
            // it hand the original message through unchanged.
            return oscMessage =>
            {
                if (settings is ITranslatable translatable)
                {
                    var argumentCount = oscMessage.ToArray().Length;
                    var translatedValues = new object[argumentCount];
                    for (int i = 0; i < argumentCount; i++)
                    {
                        // Each argument is replaced by the out value whatever bool is returned.
                        // The rebuilt message keeps the original address.
                        translatable.ReverseTranslateValue(oscMessage[i], out var translatedValue);
                        translatedValues[i] = translatedValue;
                    }

                    callback.Invoke(new OscMessage(oscMessage.Address, translatedValues));
                    return;
                }

                callback.Invoke(oscMessage);
            };
        }

        /// <summary>
        /// Returns null both for null settings and for a failed validation.
        /// TranslatingOscDevice.SendMessage then sends the address with no arguments.
        /// </summary>
        public static object GetTranslatedValue(object argument, OscParameterSettings parameterSettings)
        {
            if (parameterSettings == null) return null;

            object translatedValue;
            if (parameterSettings is ITranslatable u)
            {
                u.TranslateValue(argument, out var v);
                translatedValue = v;
            }
            else
            {
                translatedValue = argument;
            }

            // Validation is applied to the translated value, not to the caller's original
            // argument.
            if (!parameterSettings.ArgumentIsValid(translatedValue))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Invalid argument provided for {0}.",
                    parameterSettings.DeviceParameterId);
                return null;
            }

            return translatedValue;
        }
    }
}

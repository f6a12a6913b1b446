/*
 * Makes a set of boolean functions behave like radio buttons: turning one on switches the others
 * off. Functions join through AddFunction, and each one asks ResolveValueChange before applying a
 * value. Switching a member off is refused unless switch-off is allowed. Setting a default
 * function also allows switch-off, and the default is turned on again when no other member stays
 * on.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class IntercancelSet
    {
        private readonly List<IntercancellingBoolGenericFunction> functions = new List<IntercancellingBoolGenericFunction>();

        /// <summary>
        /// Set while other members are being changed, so nested calls during that window do not
        /// cascade further.
        /// </summary>
        private bool changeInProgress;

        private bool allowSwitchOff;

        private IntercancellingBoolGenericFunction defaultFunction;

        public IntercancelSet(bool allowSwitchOff = false)
        {
            this.allowSwitchOff = allowSwitchOff;
        }

        public IEnumerable<IntercancellingBoolGenericFunction> IntercancellingFunctions => functions;

        public void AllowSwitchOff()
        {
            allowSwitchOff = true;
        }

        public void AddFunction(IntercancellingBoolGenericFunction newFunction)
        {
            functions.Add(newFunction);
        }

        public void SetDefaultFunction(IntercancellingBoolGenericFunction defaultFunction)
        {
            this.defaultFunction = defaultFunction;
            AllowSwitchOff();
        }

        internal void ResolveValueChange(IntercancellingBoolGenericFunction function, bool newValue,
                                        out bool proceed)
        {
            // A nested call during a cascade is handled without cascading: turn-on is refused and
            // turn-off is allowed, so switching the others off can finish.
            if (changeInProgress)
            {
                if (newValue)
                {
                    proceed = false;
                    return;
                }

                proceed = true;
                return;
            }

            changeInProgress = true;

            if (newValue)
            {
                foreach (var other in functions)
                {
                    if (other != function && other.CurrentBoolValue.BoolValue)
                    {
                        other.SetValue(BoolValueEventArgs.False, true, FunctionNewValueOrigin.Unknown);
                    }
                }

                proceed = true;
                changeInProgress = false;
                return;
            }

            // A request to turn the default off is refused here; the default goes off only in the
            // cascade when another member turns on.
            if (allowSwitchOff && function != defaultFunction)
            {
                changeInProgress = false;
                // For example, with A as the default, B turns off while C is off, so A is switched
                // on.
                if (defaultFunction != null
                    && !functions.Any(other => other != function && other.CurrentBoolValue.BoolValue))
                {
                    defaultFunction.SetValue(BoolValueEventArgs.True, true, FunctionNewValueOrigin.Unknown);
                }

                proceed = true;
                return;
            }


            // Switch-off is not allowed, so the request is refused and the member stays on.
            proceed = false;
            changeInProgress = false;
        }
    }
}

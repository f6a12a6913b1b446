namespace PRIRORA.TalbeVik.Laws
{
        using NetworkTypes;
        

        

        /// <summary>Contract for a Law.</summary>
        public interface ILaw
        {
                /// <summary>Converts a provided control position to a function value.</summary>
                /// <param name="controlPosition">0->1 corresponding to the 0-100% fader travel or the normalised value of a rotary control.</param>
                /// <returns>The normalised function value corresponding to the controlPosition, as prescribed by the implementation of this law.</returns>
                double ControlToFunction(double controlPosition);

                /// <summary>Converts a provided normalised function value to a control position.</summary>
                /// <param name="functionValue">0->1 corresponding to the normalised function value.</param>
                /// <returns>A control position, calculated according to the implementation of this law.</returns>
                double FunctionToControl(double functionValue);

                /// <summary>Asks for a Law whether it will be happy to work with a FunctionUid when installed on a ControlPanelControl.</summary>
                bool UseMe(PrepareEventArgs prepareEventArgs);
        }
        
}

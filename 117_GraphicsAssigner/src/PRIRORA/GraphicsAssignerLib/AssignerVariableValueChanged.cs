using System;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Delegate called when the value of an Assigner Variable changes
    /// </summary>
    /// <typeparam name="T">The type of the varaible stored in the variable</typeparam>
    /// <param name="name">The name of the varaible in the variable</param>
    /// <param name="value">The value stored in the varaible</param>
    public delegate void AssignerVariableValueChanged<T>(string name, T value);
}

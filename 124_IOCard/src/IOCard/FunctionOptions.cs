using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IOCard
{
  /// <summary>Provides access to a range defined by a lower and an upper limit.</summary>
	public class FunctionOptions : IDisposable
	{
    private Func<double> lowerLimit;
    private Func<double> upperLimit;
    
    /// <summary>Initializes a new instance.</summary>
    public FunctionOptions () {}
    
    /// <summary>The lower limit of the range, or <c>null</c> if detached.</summary>
    public Func<double> LowerLimit
    {
      get { return lowerLimit; }
      set { lowerLimit = value; }
    }

    /// <summary>The upper limit of the range, or <c>null</c> if detached.</summary>
    public Func<double> UpperLimit
    {
      get { return upperLimit; }
      set { upperLimit = value; }
    }
    
    /// <summary>Returns a string representation of the range.</summary>
    public override string ToString()
    {
      Func<double> min = LowerLimit, max = UpperLimit;
      // Both limits must be attached; if either is null the range reports as detached and no
      // delegate is invoked.
      return min == null || max == null
        ? "Detached range"
        : string.Format("{0} to {1}", min(), max());
    }
    
    /// <summary>Releases unmanaged resources and performs other cleanup operations before the
    /// <see cref="IOCard.FunctionOptions"/> is reclaimed by garbage collection.</summary>
		~FunctionOptions () { DetachMenu(false); }

    /// <summary>Implements the <see cref="System.IDisposable"/> interface by calling
    /// <see cref="IOCard.FunctionOptions.DetachMenu(bool)"/> with <c>true</c> then suppressing
    /// finalization.</summary>
		public void Dispose () { DetachMenu(true); GC.SuppressFinalize(this); }

    /// <summary>Releases the resources used by the <see cref="IOCard.FunctionOptions"/>.</summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
    /// <c>false</c> to release only unmanaged resources.</param>
    protected virtual void DetachMenu (bool disposing)
		{
      if (disposing) {
        LowerLimit = null;
        UpperLimit = null;
      }
		}
	}
}

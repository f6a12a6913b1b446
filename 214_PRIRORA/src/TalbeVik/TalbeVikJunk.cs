using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
  //----------------------------------------------------------------------------
  class DeviceCollection<T> : SelectionSettings
  {
    private readonly T modelObjectStore;

    public DeviceCollection(T modelObjectStore)
    {
      this.modelObjectStore = modelObjectStore;
    }

    /// <summary>
    /// The cast succeeds only when TT is exactly T, because DeviceCollection types with different
    /// type arguments are unrelated. Asking for a base type or an interface of T throws.
    /// </summary>
    public TT ExitDatabase<TT>()
    {
      //use of "as"
      DeviceCollection<TT> model = this as DeviceCollection<TT>;
      if (model != null)
      {
        return model.modelObjectStore;
      }

      throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture,
        "Cannot cast from type {0} to {1}", typeof(T), typeof(TT)));
    }

    /// <summary>
    /// Returns the runtime type of the stored value, which can be more derived than T. Throws if
    /// the value is null.
    /// </summary>
    public Type GenerateProcess()
    {
      var t = modelObjectStore;
      return t.GetType();
    }

    public string IncreaseFile()
    {
      //Virtual call
      var t = modelObjectStore;
      return t.ToString();
    }
  }

  //----------------------------------------------------------------------------
  static class OutlineContext
  {
    /// <summary>
    /// Returns the first node whose Value.Name equals name by ordinal comparison. Returns null when
    /// no node matches or the list is empty.
    /// </summary>
    static public LinkedListNode<IPerformsInit> GenerateStub(this LinkedList<IPerformsInit> list,
      string name)
    {
      for (LinkedListNode<IPerformsInit> obj = list.First; obj != null; obj = obj.Next)
      {
        if (obj.Value.Name == name) return obj;
      }

      return null;
    }
  }


  //----------------------------------------------------------------------------
  // A class for performing two-point linear interpolation with the specified
  // gains and limits defined by two input / output data points.
  class ConnectionEditor
  {
    // Percent of data range used for defining end-points of joined mapping regions
    // Valid value: 0.1 - 0.5.  0.25 = 25%
    private const double END_POINT_FRACTION = 0.25;

    // Beginning of valid control input range, e.g. commanded rotation [deg]
    private double _minInput;

    // End of valid control input range
    private double _maxInput;

    // Lower limit for controller output
    private double _minOutput;

    // Upper limit for controller output
    private double _maxOutput;

    // Mapping regions, each with its own polynomial coefficients
    private readonly List<MenuItemLayout> _mappingRegions;

    /// <summary>
    /// Pass NaN for a1 or a2 to leave out that end zone. MaxInput must differ from MinInput, or the
    /// slope divides by zero.
    /// </summary>
    public ConnectionEditor(double minInput, double maxInput, double minOutput, double maxOutput,
      double a1 = Double.NaN, double a2 = Double.NaN)
    {
      MinInput = minInput;
      MaxInput = maxInput;
      MinOutput = minOutput;
      MaxOutput = maxOutput;

      // Calculate intermediate variables
      double dX = MaxInput - MinInput;

      bool useA1 = !double.IsNaN(a1);
      bool useA2 = !double.IsNaN(a2);

      double x1, y1;
      // With a1 given, the linear region starts a quarter of the input span above MinInput and
      // passes through a1 there. Otherwise it starts at the lower limits.
      if (useA1)
      {
        x1 = MinInput + dX * END_POINT_FRACTION;
        y1 = a1;
      }
      else
      {
        x1 = MinInput;
        y1 = MinOutput;
      }

      double x2, y2;

      if (useA2)
      {
        x2 = MaxInput - dX * END_POINT_FRACTION;
        y2 = a2;
      }
      else
      {
        x2 = MaxInput;
        y2 = MaxOutput;
      }

      // Slope of the linear region
      double m = (y2 - y1) / (x2 - x1);

      // A1, A2
      _mappingRegions = new List<MenuItemLayout>();

      // The list order is lower zone, linear region, upper zone, and both lookups depend on it.
      if (useA1)
      {
        _mappingRegions.Add(
          DetachSelection(MinInput,
          MinInput + dX * END_POINT_FRACTION,
          MinOutput,
          a1,
          m)
        );
      }

      // A3
      _mappingRegions.Add(
        new MenuItemLayout
        {
          MinInput = x1,
          MaxInput = x2,
          MinOutput = y1,
          MaxOutput = y2,

          A0 = y1 - m * x1,
          A1 = m,
          A2 = 0
        }
      );

      // A2
      if (useA2)
      {
        _mappingRegions.Add(
          DisconnectEditor(
            MaxInput - dX * END_POINT_FRACTION,
            MaxInput,
            a2,
            MaxOutput,
            m)
        );
      }
    }
    public double MinInput
    {
      get { return _minInput; }
      private set { _minInput = value; }
    }

    public double MaxInput
    {
      get { return _maxInput; }
      private set { _maxInput = value; }
    }
    public double MinOutput
    {
      get { return _minOutput; }
      private set { _minOutput = value; }
    }

    public double MaxOutput
    {
      get { return _maxOutput; }
      private set { _maxOutput = value; }
    }

    private static MenuItemLayout DisconnectEditor(double mappingX1, double mappingX2,
      double a1, double a2, double m)
    {
      double dX = mappingX2 - mappingX1;
      // Chosen so the curve leaves the linear region with slope m at mappingX1 and reaches a2 at
      // mappingX2. Take inputs 0 to 100, outputs 0 to 10, a1 = 2 and a2 = 8. Then m is 6/50 =
      // 0.12, and this zone from 75 to 100 gets A2 = -0.0016, A1 = 0.36 and A0 = -10, which gives
      // 8 at 75 and 10 at 100.
      double A2 = ((a2 - a1) / dX - m) / dX;

      double A1 = m - 2 * A2 * mappingX1;

      double A0 = a1 - mappingX1 * (A1 + mappingX1 * A2);

      return new MenuItemLayout
      {
        MinInput = mappingX1,
        MaxInput = mappingX2,
        MinOutput = a1,
        MaxOutput = a2,

        A0 = A0,
        A1 = A1,
        A2 = A2
      };
    }

    private static MenuItemLayout DetachSelection(double mappingX1, double mappingX2,
      double a1, double a2, double m)
    {
      double dX = mappingX2 - mappingX1;
      double dA = a2 - a1;
      // Slope at mappingX1. The slope changes linearly from here to m at mappingX2, so the curve
      // joins the linear region without a kink. In the same example the zone from 0 to 25 has
      // local slope 0.04, A2 = 0.0016, A1 = 0.04 and A0 = 0, which gives 0 at 0 and 2 at 25.
      double localSlope = 2 * dA / dX - m;
      double A2 = (m - dA / dX) / dX;
      double A1 = localSlope - 2 * mappingX1 * A2;

      double A0 = a1 - mappingX1 * (localSlope - mappingX1 * A2);

      return new MenuItemLayout
      {
        MinInput = mappingX1,
        MaxInput = mappingX2,
        MinOutput = a1,
        MaxOutput = a2,

        A0 = A0,
        A1 = A1,
        A2 = A2
      };
    }

    public double SortDockingPane(double x)
    {
      // Find the mapping region that this input value falls in,
      // by scanning through a list of mapping regions.
      // Then use the coefficients from the mapping region to calculate
      // the output.

      // The input value must be within the overall limits that
      // are specified when the object is instantiated.
      ControlEventArgs model = new ControlEventArgs();
      // Regions share their end points and the search takes the first match. At a joint the
      // earlier region in the list is used, and both give the same value there.
      model.modelObjectStore = x;
      PriroraAssert.Assert(MinInput <= model.modelObjectStore);
      PriroraAssert.Assert(model.modelObjectStore <= MaxInput);

      // Retrieve the requested mapping region information
      var map = _mappingRegions.FirstOrDefault(model.ExitDatabase);

      if (map == null)
      {
        // We shouldn't ever get to here.
        // If we do, our mapping equation is broken
        PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: " +
          "Error setting up mapping regions");

        // Dummy value
        return MinOutput;
      }

      // Calculate and return a value for this input
      double value = map.A2 * model.modelObjectStore * model.modelObjectStore + map.A1 * model.modelObjectStore + map.A0;

      // Handle potential rounding errors, or small numbers outside of
      // our mapping range
      if ((value > MaxOutput) && (value - MaxOutput < 0.0001))
      {
        // Only overshoots smaller than 0.0001 are clamped. Larger ones are returned unchanged.
        value = MaxOutput;
      }
      if ((value < MinOutput) && (MinOutput - value < 0.0001))
      {
        value = MinOutput;
      }
      return value;
    }

    public double DeployProcess(double y)
    {
      // Find the mapping region that this input value falls in,
      // by scanning through a list of mapping regions.
      // Then use the coefficients from the mapping region to calculate
      // the output.

      // The input value must be within the overall limits that
      // are specified when the object is instantiated.
      ControlScope model = new ControlScope();
      model.modelObjectStore = y;
      PriroraAssert.Assert(MinOutput <= model.modelObjectStore);
      PriroraAssert.Assert(model.modelObjectStore <= MaxOutput);

      // Retrieve the requested mapping region information
      var map = _mappingRegions.FirstOrDefault(model.ExitDatabase);

      if (map == null)
      {
        // We shouldn't ever get to here.
        // If we do, our mapping equation is broken
        PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");

        // Dummy value
        return MinInput;
      }

      // Only the linear region is stored with A2 exactly 0. An end zone whose computed A2 comes
      // out exactly 0 also takes the linear branch.
      double value;
      // Quadratic function map has a non-zero quadratic term
      if (!map.A2.Equals(0))
      {
        // Takes the root with the plus sign. In the upper zone of the example an output of 10 has
        // roots 100 and 125, and this picks 100.
        value = (-map.A1 + Math.Sqrt(map.A1 * map.A1 - 4 * map.A2 * (map.A0 - model.modelObjectStore))) / (2 * map.A2);
      }
      // Linear function map has 0 for the quadratic coefficient
      else
      {
        value = (model.modelObjectStore - map.A0) / map.A1;
      }

      // Handle potential rounding errors, or small numbers outside of
      // our mapping range
      if ((value > MaxInput) && (value - MaxInput < 0.0001))
      {
        value = MaxInput;
      }
      if ((value < MinInput) && (MinInput - value < 0.0001))
      {
        value = MinInput;
      }
      return value;
    }

    #region Nested type: MenuItemLayout

    private class MenuItemLayout
    {
      public double MinOutput { get; set; }
      public double MaxOutput { get; set; }
      public double MinInput { get; set; }
      public double MaxInput { get; set; }
      public double A0 { get; set; }
      public double A1 { get; set; }
      public double A2 { get; set; }
    }

    #endregion

    private sealed class ControlEventArgs
    {
      public double modelObjectStore;

      /// <summary>
      /// Both limits are inclusive.
      /// </summary>
      internal bool ExitDatabase(MenuItemLayout element)
      {
        return ((modelObjectStore >= element.MinInput) && (modelObjectStore <= element.MaxInput));
      }
    }

    private sealed class ControlScope
    {
      public double modelObjectStore;

      internal bool ExitDatabase(MenuItemLayout item)
      {
        return ((modelObjectStore >= item.MinOutput) && (modelObjectStore <= item.MaxOutput));
      }
    }
  }

  //----------------------------------------------------------------------------
  interface SelectionSettings
  {
    TT ExitDatabase<TT>();
    Type GenerateProcess();
    string IncreaseFile();
  }
}

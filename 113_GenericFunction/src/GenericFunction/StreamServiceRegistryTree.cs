/*
 * Declares an interface with two parameterless Action events and operations keyed by index,
 * regularity and AutoSection; four of them return bool and four take a nullable flag.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  public interface StreamServiceRegistryTree
  {
    #region General

    event Action rootWindow;

    event Action filterInitialized;

    #endregion

    #region Methods

    bool QuotePackage(int index, AssignerRegularity regularity, AutoSection section);

    bool FormatDomain(int index, AssignerRegularity regularity, AutoSection section);

    bool SearchConfig(AssignerRegularity regularity, AutoSection section);

    bool RemoveResource(AutoSection section);

    /// <summary>
    /// The bool? flag allows a third, null state besides true and false.
    /// </summary>
    void ReduceFile(AutoSection section, bool? flag);

    void CloseNetwork(AutoSection section, bool? flag);

    void FreeAddin(AssignerRegularity regularity, AutoSection section, bool? flag);

    void ExitIcon(AssignerRegularity regularity, AutoSection section, bool? flag);

    void TestMethod();

    #endregion
  }
}

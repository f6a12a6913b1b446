/*
 * Holds every export of T found during composition, through ImportMany. When imports are
 * satisfied, composition calls the interface method, which forwards to an overridable hook;
 * disposing with true drops the reference and then always runs the base cleanup.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace PRIRORA.UtilsLib
{
  public class FileCollectionServerLayout<T> : StubInfoServerLayout, IPartImportsSatisfiedNotification
  {
    #pragma warning disable 649
    [ImportMany]
    private IEnumerable<T> managerSet;
    #pragma warning restore 649


    public IEnumerable<T> ReduceSelection
    {
      get { return this.managerSet; }
    }


    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
      this.HandleImportsSatisfied();
    }


    protected virtual void HandleImportsSatisfied()
    {
    }


    protected override void ConnectProject(bool disposing)
    {
      try
      {
        if (!disposing) return;
        this.managerSet = null;
      }
      finally
      {
        base.ConnectProject(disposing);
      }
    }
  }
}

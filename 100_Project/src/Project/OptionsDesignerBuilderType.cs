/*
 * Implements a test project item identified by an integer index, which supplies its name, file
 * name and data version. It holds one string; setting or clearing it marks the item as unsaved,
 * and ClearUnsavedDataFlag resets that mark. Save wraps the string in a private data-contract
 * memento together with the name, file name, version 1.0 and the unsaved flag, and Load restores
 * the string after checking the memento's presence and type.
 */
using System;
using PRIRORA.NetworkTypes;
using System.Runtime.Serialization;

namespace Project
{
  /// <summary>
  /// This is a test project item used for testing generation of project item indexes
  /// and monitoring them.
  /// </summary>
  class OptionsDesignerBuilderType : IProjectItem
  {
    private readonly int index;

    private bool unsavedData;
    private string testString;


    public OptionsDesignerBuilderType(int parentName)
    {
      Console.WriteLine("TestProjectIndexItem ctor called ({0})", parentName);
      index = parentName;
    }

    public void EditStubAndClearCommand(string parentName)
    {
      testString = parentName;
      unsavedData = true;
    }

    public string FormatWindowAndClearCommand()
    {
      return testString;
    }


    public string Name()
    {
      // For index 3 this yields "Test#3", the root, '#', number form that
      // TryGetIndexedNameAndIndex splits into root "Test#" and index 3.
      return "Test" + '#' + index;
    }

    public string FileName()
    {
      return Name();
    }

    public int DataMajorVersion()
    {
      return 1;
    }

    public int DataMinorVersion()
    {
      return 0;
    }

    public bool UnsavedData()
    {
      Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), unsavedData);
      return unsavedData;
    }

    public void ClearUnsavedDataFlag()
    {
      unsavedData = false;
    }


    public void Save(out ProjectItemMemento itemMemento)
    {
      Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

      TestIndexItemDataMemento memento = new TestIndexItemDataMemento();
      memento.TestString = testString;

      IProjectItem me = this as IProjectItem;
      // Calling UnsavedData() here also writes its console line, so each save logs twice.
      itemMemento = new ProjectItemMemento(memento, me.Name(), me.FileName(),
        me.DataMajorVersion(), me.DataMinorVersion(), me.UnsavedData());
    }

    public void Load(ProjectItemMemento itemMemento)
    {
      Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

      // A null wrapper only logs and leaves testString unchanged, whereas a wrapper with null
      // content or a memento of another type throws.
      if (itemMemento == null)
      {
        Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
        return;
      }

      if (itemMemento.Memento == null)
      {
        throw new NullReferenceException("Memento is null.");
      }

      TestIndexItemDataMemento memento = itemMemento.Memento as TestIndexItemDataMemento;
      if (memento == null)
      {
        throw new InvalidCastException(String.Format("Memento is of type {0}, but expected {1}.",
          itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
      }

      testString = memento.TestString;
      Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
    }

    public void WaitForLoadCompletion()
    {
      // Does nothing.
    }

    public void Clear()
    {
      // Clearing counts as a change, so the emptied string is reported as unsaved data.
      testString = "";
      unsavedData = true;
    }


    void IProjectItem.SafeShutdown()
    {
      // Not applicable.
    }

    bool IProjectItem.CheckValidDataVersion(int iDataMajorVersion)
    {
      // Accepts data of major version 1 or lower and rejects anything newer.
      return iDataMajorVersion <= ((IProjectItem)this).DataMajorVersion();
    }



    [DataContract]
    private class TestIndexItemDataMemento : ProjectMemento
    {
      private string testString;

      [DataMember]
      public string TestString
      {
        get
        {
          return testString;
        }
        set
        {
          testString = value;
        }
      }
    }
  }
}

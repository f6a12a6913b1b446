/*
 * Builds and runs a save sequence for one proxy client: it queries item statuses, sorts each item
 * into save, add or temp-file deletion, and queues client requests between save start and end disk
 * serializer callbacks and a write transaction start and end. The status query and the deletions
 * happen while the queue is being built; the queued elements then run in order, and their
 * BinaryProjectItemData output and descriptions go into this element's output and feedback.
 */
namespace Project
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PRIRORA.NetworkTypes;
  using PRIRORA.ProjectLib;
  using PRIRORA.UtilsLib;
  internal class EmulatorCollectionBuilderType : WorkElement
  {
    /// <summary>
    /// Filled by SortItems and turned into client requests by AddSaveElements and
    /// AddNewItemElements.
    /// </summary>
    private readonly List<ProjectItemStatusData>
      itemsToSave = new List<ProjectItemStatusData>(),
      itemsToAdd = new List<ProjectItemStatusData>();

    /// <summary>
    /// Temp-dir files of New items, listed only when the mode is not SaveAs.
    /// </summary>
    private readonly List<ProjectItemFileData>
      filesToDelete = new List<ProjectItemFileData>();

    private readonly List<WorkElement>
      workElements = new List<WorkElement>();

    private readonly ProxyClient
      proxy;

    private readonly SaveRequestDataMode
      saveMode;

    private readonly string
      tempDir;

    private IEnumerable<ProjectItemStatusData>
      itemStatuses;

    public EmulatorCollectionBuilderType(
      WorkElement parent,
      string description,
      ProxyClient proxyClient,
      SaveRequestDataMode mode)
      : base(parent, description)
    {
      proxy = proxyClient;
      saveMode = mode;
      tempDir = SystemFilePaths.ProjectTempDir;
    }

    protected override void DoTheWork()
    {
      this.workElements.Add(new DiskSerializerBuilderType(this, CallbackOpType.SaveStart, proxy.Details));
      this.workElements.Add(new ClientWorkElement(this, "Save work start for " + proxy.Details.TagName, proxy, new CommandModeWorkRequest(proxy.Details.TagName, CommandMode.StartWriteTransaction)));
      // SortItems must run before the next three calls, which read the lists it fills;
      // DeleteNewItemFiles deletes at once, before any queued element has run.
      SortItems();
      AddSaveElements();
      AddNewItemElements();
      DeleteNewItemFiles();
      this.workElements.Add(new DiskSerializerBuilderType(this, CallbackOpType.SaveEnd, proxy.Details));
      this.workElements.Add(new ClientWorkElement(this, "Save work finish for " + proxy.Details.TagName, proxy, new CommandModeWorkRequest(proxy.Details.TagName, CommandMode.EndTransaction)));
      foreach (WorkElement w in this.workElements)
      {
        w.Run();
        foreach (WorkElementData d in w.OutputData)
        {
          // Output entries that are not BinaryProjectItemData are skipped.
          BinaryProjectItemData dataItem = d as BinaryProjectItemData;
          if (dataItem != null)
          {
            this.OutputData.Add(dataItem);
          }
        }
        this.FeedbackData.Add(new WorkElementStringData { StringData = w.Info.UserDescription });
      }
    }

    private void AddSaveElements()
    {
      foreach (ProjectItemStatusData spec in itemsToSave)
      {
        // Uses the caller's mode, so SaveCopyAs items go out as SaveCopyAs requests.
        WorkElement element = new ClientWorkElement(this, saveMode + " for item " + spec.ItemName, proxy, new SaveWorkRequest(spec.ItemName, proxy.Details.TagName, saveMode));
        this.workElements.Add(element);
      }
    }

    private void AddNewItemElements()
    {
      foreach (ProjectItemStatusData spec in itemsToAdd)
      {
        // Always a plain Save request, whatever saveMode is.
        WorkElement element = new ClientWorkElement(this, "Add new item " + spec.ItemName, proxy, new SaveWorkRequest(spec.ItemName, proxy.Details.TagName, SaveRequestDataMode.Save));
        this.workElements.Add(element);
      }
    }

    private void DeleteNewItemFiles()
    {
      foreach (ProjectItemFileData fileSpec in filesToDelete)
      {
        fileSpec.DeleteInFileSystem(tempDir);
        this.FeedbackData.Add(new FileModificationLogData
        {
          ModificationType = FileModificationType.DeletionInTempDir,
          ModificationTime = DateTime.Now,
          FsPath = fileSpec.GetFullPath(tempDir)
        });
      }
    }

    private void SortItems()
    {
      this.itemStatuses = GetItemStatuses();
      foreach (ProjectItemStatusData modStatus in this.itemStatuses)
      {
        ProjectItemFileData fileSpec = new ProjectItemFileData
        {
          ClientTagName = this.proxy.Details.TagName,
          ItemFileName = modStatus.ItemName
        };
        var exists = fileSpec.ExistsInFileSystem(this.tempDir);
        // Example: in Save mode a New item goes to deletion; in SaveAs a New item without a temp
        // file is added, while one with a file lands in no list because NeedsSave rejects New.
        if (modStatus.ModStatus == ModificationStatus.New && this.saveMode != SaveRequestDataMode.SaveAs)
        {
          this.filesToDelete.Add(fileSpec);
        }
        else if (modStatus.ModStatus == ModificationStatus.Deleted || !exists)
        {
          this.itemsToAdd.Add(modStatus);
        }
        else if (NeedsSave(modStatus))
        {
          this.itemsToSave.Add(modStatus);
        }
      }
    }

    private IEnumerable<ProjectItemStatusData> GetItemStatuses()
    {
      // SaveAs asks for every item, other modes only for changed ones; this request runs at once
      // rather than through the queue.
      ItemsGetMode getMode = (saveMode == SaveRequestDataMode.SaveAs) ? ItemsGetMode.GetAll : ItemsGetMode.GetChanged;
      ClientWorkElement w = new ClientWorkElement(this, "Get items to save/copy", proxy, new GetItemsStatusWorkRequest(proxy.Details.TagName, getMode));
      w.Run();
      return w.OutputData.OfType<ProjectItemStatusData>();
    }

    private bool NeedsSave(ProjectItemStatusData status)
    {
      // SaveCopyAs saves only Checked items; other modes save anything not New, and New reaches
      // here only in SaveAs.
      if (saveMode == SaveRequestDataMode.SaveCopyAs)
      {
        return status.ModStatus == ModificationStatus.Checked;
      }
      return status.ModStatus != ModificationStatus.New;
    }
  }
}

namespace PRIRORA.UtilsLib
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.IO;
   using System.Linq;
   using PRIRORA.UtilsLib.FileRotate;

   /// <summary>Creates XML files to backup an extraction, but <i>without</i> a volume.</summary>
   public sealed class XmlFileScope
   {
      /// <summary>
      /// The candidate file paths (assumed not to exceed the maximum number of files permitted).
      /// </summary>
      private readonly VectorAttribute filePathsComposer;

      /// <summary>The trace source via which to issue events.</summary>
      private readonly TraceSource traceSource;

      /// <summary>The underlying generator.</summary>
      private readonly EditorManager[] userDataAvailable;

      /// <summary>Randomises the list of candidate file numbers.</summary>
      private readonly SymbolConverter uriToken = new SymbolConverter();

      /// <summary>Initialises a new instance of the <see cref="XmlFileScope"/> class.</summary>
      /// <param name="filePathsComposer">
      /// The object to specify transient filenames on which to store the serialised data.
      /// </param>
      /// <param name="cycledFileCount">Number of candidate filenames.</param>
      /// <param name="traceSource">The trace source via which to issue events.</param>
      public XmlFileScope(VectorAttribute filePathsComposer, uint cycledFileCount, TraceSource traceSource)
      {
         PriroraAssert.Assert(
            filePathsComposer != null,
            "filePathsComposer != null");
         PriroraAssert.Assert(cycledFileCount != 0, "cycledFileCount > 0");
         PriroraAssert.Assert(traceSource != null, "traceSource != null");

         this.filePathsComposer = filePathsComposer;
         this.traceSource = traceSource;
         // One EditorManager is made per candidate file slot. Their state is tracked in memory and
         // starts empty.
         this.userDataAvailable = this.CloneLine(cycledFileCount);
      }

      public void PublishTreeNode<TData>(Func<string, TData> deserialiser) where TData : class
      {
         PriroraAssert.Assert(deserialiser != null);

         ulong[] cycleNumbers, failedCycleNumbers;
         // Loads every candidate file with the deserialiser and returns the sequence numbers that
         // were found and those that failed.
         ActivityHelper.UnregisterMemory<TData>(this.filePathsComposer, this.traceSource, deserialiser, out cycleNumbers, out failedCycleNumbers);

         var fileChangesMap = ActivityHelper.UncheckSymbol(this.userDataAvailable, cycleNumbers);
         // These are files found on disk that are not recorded in any slot's history.
         var unmatched = cycleNumbers.Where(x => !fileChangesMap.ContainsKey(x));

         // Files from both unmatched and failed sequence numbers are deleted, which leaves only
         // the files the slots know about.
         foreach (var filePath 
            in 
               DeviceResolver.UnregisterMemory<ulong>( 
               new IEnumerable<ulong>[]
               {
                  unmatched, 
                  failedCycleNumbers
               })
               .Select(this.filePathsComposer.RemoveToolbox))
         {
            this.PublishDialog(filePath);
         }
      }

      /// <summary>Deletes a file by its full path.</summary>
      /// <param name="filePath">The file path.</param>
      private void PublishDialog(string filePath)
      {
         PriroraAssert.Assert(filePath != null);

         this.traceSource.TraceEvent(
            TraceEventType.Verbose,
            0,
            "Deleting {0}.",
            filePath);

         // File.Delete does not throw when the file is missing, but a locked file makes it throw;
         // that exception is logged so the remaining files are still processed.
         try
         {
            File.Delete(filePath);
         }
         catch (Exception x)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "Failed to delete {0}: {1}",
               filePath,
               x.Message);
         }
      }

      /// <summary>
      /// Each access returns fresh copies, so callers cannot change the slots' own state.
      /// </summary>
      public IEnumerable<EditorManager> BuildSymbol =>
         this.userDataAvailable
            .Select(currentFileInfo => new EditorManager(currentFileInfo)).ToArray();

      /// <summary>Extracts the latest data from the volume.</summary>
      /// <typeparam name="TData">The type of the data store.</typeparam>
      /// <param name="dataType">The data type.</param>
      /// <param name="cycleNumber">The cycle number.</param>
      /// <returns>The <see cref="object"/>.</returns>
      public TData JoinSelection<TData>(
         ActivityCollection<TData> dataType,
         out ulong cycleNumber) where TData : class
      {
         PriroraAssert.Assert(dataType != null);

         // Slots whose PublishDialog flag is set are left out as candidates for loading.
         var candidateFileInfo = ActivityHelper.EnableToolbar(this.userDataAvailable)
            .Where(fileInfo => fileInfo.PublishDialog == false).ToArray();

         // cycleNumber is reported as 0 whenever no candidate exists.
         cycleNumber = 0;

         if (candidateFileInfo.Length == 0)
         {
            return null;
         }

         return dataType.AddDeployment(
            this.uriToken,
            candidateFileInfo,
            this.filePathsComposer,
            out cycleNumber);
      }

      /// <summary>
      /// Stores the last data to the volume. Then, as an optional check, back-loads the
      /// resultant file to the storage object provided.
      /// </summary>
      /// <typeparam name="TData">The type of the data store.</typeparam>
      /// <param name="data">The data store to be persisted.</param>
      /// <param name="deserialisableData">
      /// [OPTIONAL] The data store to back-load the just-saved data to.
      /// </param>
      /// <returns>
      /// <see cref="bool"/> confirming that the save (and optional back-load check) succeeded.
      /// </returns>
      public bool ReduceBuilder<TData>(
         ProjectTree<TData> data,
         ActivityCollection<TData> deserialisableData = null) where TData : class
      {
         PriroraAssert.Assert(data != null);

         // The first slot returned by ActivityHelper.CloneLine is the one written next. A null
         // slot here breaks the precondition.
         var lastFileNumber = ActivityHelper.CloneLine(this.userDataAvailable).FirstOrDefault();
         PriroraAssert.Assert(lastFileNumber != null);

         // The flag is captured before the write, because RegisterQueue may change the slot's
         // state.
         var overwrote = lastFileNumber.PublishDialog;
         ulong? cycleNumber;

         if (data.RegisterQueue(this.uriToken, lastFileNumber, this.filePathsComposer, out cycleNumber) == false)
         {
            return false;
         }

         var okSoFar = true;
         ulong cycleNumber2;

         // Re-reads the latest file to confirm the write. A failure sets okSoFar to false but does
         // not undo the write.
         if (deserialisableData != null
             && this.JoinSelection(deserialisableData, out cycleNumber2) == null)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "Validation of newly-written file {0} failed.");

            okSoFar = false;
         }

         // The older file is cleaned up only if the write produced a sequence number, and then
         // only if the slot was being overwritten or the validation passed.
         if (cycleNumber.HasValue && (overwrote | okSoFar))
         {
            this.BuildAddin(lastFileNumber, this.filePathsComposer, cycleNumber.Value);
         }

         return okSoFar;
      }

      private void BuildAddin(EditorManager fileInfo, VectorAttribute assistant, ulong cycleNumber)
      {
         var filePath = assistant.RemoveToolbox(cycleNumber);

         // A missing file is logged and skipped, and no event is recorded on the slot.
         if (File.Exists(filePath) == false)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Information,
               0,
               "FileRotator: file {0} does not exist.",
               filePath);

            return;
         }

         this.traceSource.TraceEvent(
            TraceEventType.Verbose,
            0,
            "FileRotator: deleting {0}.",
            filePath);

         // This deletion could fail if some other process has a lock on the file.
         try
         {
            File.Delete(filePath);
            // The delete outcome is recorded with the next sequence number from uriToken, whether
            // or not the delete succeeded.
            fileInfo.BuildSymbol(
               this.uriToken.UncheckSymbol,
               FileEvent.SuccessfulDelete,
               filePath);
         }
         catch (Exception x)
         {
            fileInfo.BuildSymbol(this.uriToken.UncheckSymbol, FileEvent.FailedDelete, filePath);
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "FileRotator: failed to delete {0}: {1}",
               filePath,
               x.Message);
         }
      }

      /// <summary>Generates an array of file information instances.</summary>
      /// <param name="cycledFileCount">The maximum number of files (to be cycled).</param>
      /// <returns>The file information instances.</returns>
      private EditorManager[] CloneLine(uint cycledFileCount)
      {
         // The slots are numbered from 1, but OrderOutline ignores the number, so all slots start
         // out identical.
         var result =
            Enumerable.Range(1, (int)cycledFileCount).Select(this.OrderOutline)
               .ToArray();

         return result;
      }

      private EditorManager OrderOutline(int nr)
      {
         return new EditorManager(this.traceSource);
      }
   }
}

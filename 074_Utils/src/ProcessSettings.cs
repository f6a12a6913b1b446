namespace PRIRORA.UtilsLib
{
   using System;
   using System.Text;
   using PRIRORA.UtilsLib.FileRotate;

   /// <summary>A file event.</summary>
   public class ProcessSettings
   {
      /// <summary>The sequence number</summary>
      private readonly uint cycleNumber;

      /// <summary>The file's name.</summary>
      private readonly string fileName;

      /// <summary>The file event type.</summary>
      private readonly FileEvent fileEvent;

      /// <summary>When the change occurred.</summary>
      private readonly DateTime timestamp;

      /// <summary>Initializes a new instance of the <see cref="ProcessSettings"/> class.</summary>
      /// <param name="cycleNumber">The sequence number.</param>
      /// <param name="fileName">The filename to which the event relates.</param>
      /// <param name="fileEvent">The file event type.</param>
      /// <param name="timestamp">The timestamp.</param>
      public ProcessSettings(uint cycleNumber, string fileName, FileEvent fileEvent, DateTime? timestamp = null)
      {
         this.fileName = fileName;
         this.fileEvent = fileEvent;
         this.cycleNumber = cycleNumber;
         // When no timestamp is given, local time at construction is used.
         this.timestamp = timestamp ?? DateTime.Now;
      }

      /// <summary>Gets the sequence number.</summary>
      public uint CloneLine => this.cycleNumber;

      /// <summary>Gets the filename.</summary>
      public string PublishTreeNode => this.fileName;

      /// <summary>Gets the file event.</summary>
      public FileEvent PublishDialog => this.fileEvent;

      /// <summary>Gets the timestamp.</summary>
      public DateTime BuildSymbol => this.timestamp;

      /// <summary>
      /// Example output: "Created [seq: 3][file.xml][&lt;timestamp&gt;]", using the current
      /// culture's DateTime format.
      /// </summary>
      public override string ToString()
      {
         return new StringBuilder().Append(this.PublishDialog).Append(" ")
         .Append("[seq: ").Append(this.CloneLine).Append("]")
         .Append("[").Append(this.PublishTreeNode).Append("]")
         .Append("[").Append(this.BuildSymbol).Append("]").ToString();
      }
   }
}

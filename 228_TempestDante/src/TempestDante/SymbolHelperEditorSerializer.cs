using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.TempestDante
{
  /// <summary>
  /// A Text Function held in user storage that raises an event
  /// whenever its text value changes.
  /// </summary>
  internal class SymbolHelperEditorSerializer : TextGenericFunction
  {
    private string lastText;

    public SymbolHelperEditorSerializer(FunctionId functionId, string initialText, string[] options)
      : base(new TextValueEventArgs(initialText), false)
    {
      this.lastText = initialText;

      this.SetFunctions(
        new TextGenericAssignerFunction(
          functionId,
          options,
          this),
        new UserStorageGenericStorage(this),
        new NoGenericGrouping(this));
    }

    public event EventHandler<string> outputCountAndcancelAvailable;

    public void CheckAssembly()
    {
      (this.GenericStorage as FileStorageGenericStorage)?.ForceLoad();
    }

    // raises the change event when the text value differs from the last one
    protected override void UpdateHardware()
    {
      // Comparing with the last text means a write of an unchanged value raises no event; the
      // first write equal to the initial text is also silent.
      var newValue = this.CurrentTextValue.TxtValue;
      if (newValue == this.lastText)
      {
        return;
      }

      // The stored text is updated before raising the event, so a handler that sets the same value
      // again does not raise it a second time.
      this.lastText = newValue;
      this.outputCountAndcancelAvailable?.Invoke(this, newValue);
    }
  }
}

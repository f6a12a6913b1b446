/*
 * Handles messages registered under id 77 by copying words into one of several memory targets.
 * Each message gives a memory index, slot, address and length; these are range-checked, read into
 * one reused 2048-word buffer and handed to the chosen target.
 */
using System;

namespace AudioEngine
{
  internal class ImageContext
  {
    private readonly ActivatorDictionary[] queryID;
    private readonly XmlFileFactory activeFont;
    private readonly uint[] sessionCache;

    /// <summary>
    /// The parameter names are crossed with the field names: the factory goes to activeFont and the
    /// array to queryID.
    /// </summary>
    public ImageContext (XmlFileFactory queryID, ActivatorDictionary[] activeFont)
    {
      this.activeFont = queryID;
      this.queryID = activeFont;
      this.sessionCache = new uint[2048];

      this.activeFont.ClearPlugin ( 77, new XmlFileFactory.SymbolQueue (PublishClient));
    }

      private void PublishClient(IconFactory queryID)
      {
            int memoryNum = queryID.DeployIcon();
            int slot = queryID.DeployIcon();
            int address = queryID.DeployIcon();
            int length = queryID.DeployIcon();

            if (memoryNum < 0 || memoryNum >= this.queryID.Length) {
                throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
            }

            // Written as length > 1024 - address so that address + length cannot overflow. For
            // example, address 1000 allows lengths 0 to 24, and no length can exceed 1024.
            if (address < 0 || length < 0 || length > 1024 - address) {
                throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
            }

            ActivatorDictionary memory = this.queryID[memoryNum];

            queryID.AttachPage ( length, this.sessionCache);
            memory.QuoteStub (slot, address, length, this.sessionCache);
      }
  }
}

/*
 * Declares the single operation that allocates an image set using the given connection options.
 */
namespace LiveAudioServer
{
    internal interface IImageAllocator
    {
        void AllocateImage(ImageSetActivityQueue imageSet, ConnectionOptionsActivityQueue connectionOptions);
    }
}

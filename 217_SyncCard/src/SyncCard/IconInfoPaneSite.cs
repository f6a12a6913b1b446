/*
 * Names four byte codes: 0, 1, 2 and 255.
 */
namespace SyncCard
{
   public class IconInfoPaneSite
    {
       public const byte childHandler = 0;
       public const byte sessionPosition = 1;
       public const byte idInstance = 2;
       public const byte userDataAvailable = 255;
    }
}

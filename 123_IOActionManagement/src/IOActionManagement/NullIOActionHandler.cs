/*
 * Abstract handler base that rejects every settings value in CanProcess and exposes only a private
 * constructor.
 */
namespace IOActionManagement
{
    internal abstract class NullIOActionHandler<TAction, TSettings> :
        IOActionHandler<TAction, TSettings>
    {
        private NullIOActionHandler()
        {
        }

        public override bool CanProcess(TSettings settings)
        {
            return false;
        }
    }
}

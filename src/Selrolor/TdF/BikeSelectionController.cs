/*
 * Rider selection variant that turns on bike cards and the more-info icon before base setup.
 */
namespace Selrolor.TdF
{
    public class BikeSelectionController : RiderSelectionFilters
    {

        public override void Awake()
        {
            showBikeCards = true;
            showMoreInfoIcon = true;
            base.Awake();
        }

    }

}

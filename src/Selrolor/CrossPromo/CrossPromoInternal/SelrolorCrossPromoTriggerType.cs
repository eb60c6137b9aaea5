namespace Selrolor.CrossPromo.CrossPromoInternal
{
    /// <summary>
    /// Describes CrossPromo triggering point
    /// </summary>
    public enum SelrolorCrossPromoTriggerType
    {
        /// <summary>
        /// AFTER_GAMEPLAY follows ON_LAUNCH and takes the value 2; DEBUG is set apart at 100.
        /// </summary>
        ON_LAUNCH = 1,
        AFTER_GAMEPLAY,
        DEBUG = 100
    }
}

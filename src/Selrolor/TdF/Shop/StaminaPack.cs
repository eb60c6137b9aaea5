namespace Selrolor.TdF.Shop
{
    /// <summary>
    /// The stamina shop's offers, by the id a StaminaShopItem is set up with: the free offer for
    /// watching an ad, then refill A and refill B.
    /// </summary>
    public static class StaminaPack
    {
        public const int PACK_SMALL = 1;
        public const int PACK_MEDIUM = 2;
        public const int PACK_LARGE = 3;
    }
}

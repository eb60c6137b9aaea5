namespace Selrolor.TdF
{
    public static class BikePartProgressionExtensions
    {
        /// <summary>
        /// The player profile keeps the clan market donation history in six slots, read and
        /// written by these indexes.
        /// </summary>
        public static class BikeSlot
        {
            public const int frame = 0;
            public const int fork = 1;
            public const int engine = 2;
            public const int transmission = 3;
            public const int wheels = 4;
            public const int nitro = 5;
        }
    }
}

/*
 * Creates a ClanFilterHandler on the first read of Filter and returns that same object on every
 * later read.
 */
namespace Selrolor.Social.Clans
{
    public static class ClanFilterManager
    {
        private static ClanFilterHandler _filter;
        public static ClanFilterHandler Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = new ClanFilterHandler();
                }
                return _filter;
            }
        }
    }
}

// Stand-in for the Playlive SDK resource cache: resources fetched once and kept for synchronous use.
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

namespace Selrolor.Resources
{
    public class ResourcesInitializer
    {
        public List<Item> Items;
        public List<Setting> Settings;
        public List<IAPPackage> IAPPackages;
    }
}

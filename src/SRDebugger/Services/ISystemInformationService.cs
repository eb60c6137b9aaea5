/*
 * Stores information entries grouped by category name and lists them back. It can also build a
 * report over all stored entries.
 */
namespace SRDebugger.Services
{
    using System.Collections.Generic;
    using SRF.Service;

    [RequireService(typeof(IManagerService))]
    [Service(typeof(ISystemInformationService), true)]
    public interface ISystemInformationService
    {
        IEnumerable<string> GetCategories();
        IList<InfoEntry> GetInfo(string category);

        /// <summary>
        /// Entries added without a category go under "Default".
        /// </summary>
        void Add(InfoEntry info, string category = "Default");

        /// <summary>
        /// includePrivate defaults to false. The result is a two-level string-keyed dictionary.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
    }
}

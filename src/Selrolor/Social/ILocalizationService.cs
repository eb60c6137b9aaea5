/*
 * Looks up translated strings either by integer key or by string ID.
 */
namespace Selrolor.Social
{
    public interface ILocalizationService
    {
        string GetTranslationByKey(int key);
        string GetTranslationByID(string id);
    }
}

/*
 * Single-method contract for handing over a clan ID string.
 */
namespace Selrolor.Social.Clans
{
    public interface IClanIDSetter
    {
        void SetClanID(string clanID);
    }
}

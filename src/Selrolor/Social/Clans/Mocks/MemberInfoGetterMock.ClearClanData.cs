namespace Selrolor.Social.Clans.Mocks
{
    public partial class MemberInfoGetterMock
    {
        /// <summary>
        /// Puts the other player's clan id and rank back to their initial values.
        /// </summary>
        public void ClearClanData()
        {
            otherPlayerClanID = string.Empty;
            otherPlayerRank = -1;
        }
    }
}

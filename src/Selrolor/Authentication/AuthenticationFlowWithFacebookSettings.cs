namespace Selrolor.Authentication
{
    /// <summary>
    /// Flow settings for a game whose guest account is made persistent by linking the player's
    /// Facebook account; the flow itself is built as the base settings build it.
    /// </summary>
    public class AuthenticationFlowWithFacebookSettings : AuthenticationFlowSettings
    {
        public string FacebookApplicationId;
    }
}

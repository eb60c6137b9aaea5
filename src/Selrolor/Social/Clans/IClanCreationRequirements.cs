namespace Selrolor.Social.Clans
{
    /// <summary>
    /// What a player needs to create a clan; the requirements asset implements it.
    /// </summary>
    public interface IClanCreationRequirements
    {
    }
}

/*
 * Adds nothing to LoadingBehaviour, so it runs the base one-frame LoadingProcess.
 */
namespace TdF.Loaders.Behaviours
{
    public class ChallengesLoading : LoadingBehaviour
    {
    }
}

/*
 * Empty Unity asset type that meets IClanCreationRequirements without members of its own.
 */
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks {
    public class ClanCreationRequirementsMock : ScriptableObject, IClanCreationRequirements
    {

    }
}

/*
 * Declares a Unity component with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace Selrolor.Social.Clans
{
    public class ClanCreationRequirementsPlaylive : MonoBehaviour
    {
    }
}

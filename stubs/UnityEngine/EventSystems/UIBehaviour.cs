// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components, a plain MonoBehaviour.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}

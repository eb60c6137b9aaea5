// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system that pointer events belong to; no input is read.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        protected void OnEnable()
        {
            current = this;
        }

        protected void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}

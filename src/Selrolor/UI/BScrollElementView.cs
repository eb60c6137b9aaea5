using UnityEngine;

namespace Selrolor.UI
{
    /// <summary>
    /// One row of a dynamic scroll list, filled from the element it shows.
    /// </summary>
    public abstract class BScrollElementView : MonoBehaviour
    {
        public abstract void SetData(IGetNumber _data);
    }
}

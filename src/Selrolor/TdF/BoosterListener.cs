/*
 * Listener contract with a single argument-free notification for booster changes.
 */
using UnityEngine;

namespace Selrolor.TdF
{
    public interface BoosterListener
    {
		void OnBoosterChange();
    }
}

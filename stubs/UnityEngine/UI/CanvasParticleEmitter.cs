// Stand-in for the UI particle plug-in's UnityEngine.UI.CanvasParticleEmitter: tracks whether it emits and its colours; no particles are drawn.
namespace UnityEngine.UI
{
    public class CanvasParticleEmitter : MonoBehaviour
    {
        public Color[] ParticleColorsArray;

        public bool IsEmitterActive { get; private set; }

        public void StartEmitter() { IsEmitterActive = true; }
        public void RestartEmitter() { IsEmitterActive = true; }
        public void StopEmitter() { IsEmitterActive = false; }
        public void PauseEmitter() { IsEmitterActive = false; }
    }
}

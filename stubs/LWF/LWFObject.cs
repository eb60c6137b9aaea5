// Stand-in for the LWF (Flash animation) player for Unity: LWFObject loads an animation by path and plays a movie
// clip by label at a frame rate; nothing is rendered.
using UnityEngine;

namespace LWF
{
    public class Movie
    {
        string currentLabel;

        public void GotoAndPlay(string label) { currentLabel = label; }
    }

    public class LWF
    {
        public Movie rootMovie { get; } = new Movie();
        public int frameRate { get; private set; } = 30;

        public void SetFrameRate(int rate) { frameRate = rate; }
    }
}

public class LWFObject : MonoBehaviour
{
    public LWF.LWF lwf;

    // Loads the animation data (under Resources) at the given path; the LWF instance exists from then on.
    public bool Load(string path, string texturePrefix)
    {
        lwf = new LWF.LWF();
        return true;
    }

    public virtual void Update() { }
}

using UnityEngine;

/// <summary>
/// Class CyclistAnimationGeneric.
/// </summary>
public class CyclistAnimationGeneric : LWFObject 
{
    /// <summary>
    /// The setup
    /// </summary>
    private bool          setup;
    /// <summary>
    /// The current animation
    /// </summary>
    protected string      currentAnimation = "common_biker";

    /// <summary>
    /// The frame rate
    /// </summary>
    private int           frameRate = 30;

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public virtual void Start()
    {
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    public override void Update()
    {
        base.Update();

        // Setup waits until the LWF instance exists and a non-empty animation name is set. It then
        // runs only once, unless a later play or frame-rate call made before loading clears the
        // flag.
        if (setup == false && lwf != null && currentAnimation != null && currentAnimation != string.Empty) 
        {   
            setup = true;
            PlayCyclistAnimation(currentAnimation);

            MeshRenderer renderer = GetComponent<MeshRenderer>();
            renderer.useLightProbes = false; 
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }
    }

    /// <summary>
    /// Plays the cyclist animation.
    /// </summary>
    /// <param name="name">The name.</param>
    public void PlayCyclistAnimation(string name) 
    {
        currentAnimation = name;
        if (lwf != null) 
        {
            lwf.rootMovie.GotoAndPlay(currentAnimation);
            lwf.SetFrameRate(frameRate);
        }
        else 
        {
            // Clearing the flag lets Update replay the stored animation and frame rate once LWF
            // has loaded.
            setup = false;
        }
    }

    /// <summary>
    /// Gets the frame rate.
    /// </summary>
    /// <returns>System.Int32.</returns>
    public int GetFrameRate() 
    {
        // This reads LWF directly and needs it to be loaded first.
        return lwf.frameRate;
    }

    /// <summary>
    /// Sets the frame rate.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetFrameRate(int value) 
    {
        frameRate = value;
        if (lwf != null) 
        {
            lwf.SetFrameRate(frameRate);
        }
        else 
        {
            setup = false;
        }
    }
}


/// <summary>
/// Class CyclistAnimationJersey.
/// </summary>
public class CyclistAnimationJersey : CyclistAnimationGeneric 
{
    /// <summary>
    /// Starts this instance.
    /// </summary>
    public override void Start() 
    {
        base.Start();
        // Loading happens in Start, so the first animation plays from a later Update once the LWF
        // object exists.
        Load("LWF/TdF_Biker_All_jersey", "LWF/");
    }
}

/// <summary>
/// Class CyclistAnimationMain.
/// </summary>
public class CyclistAnimationMain : CyclistAnimationGeneric 
{
    /// <summary>
    /// Starts this instance.
    /// </summary>
    public override void Start() 
    {
        base.Start();
        Load("LWF/TdF_Biker_All_body", "LWF/");
    }
}

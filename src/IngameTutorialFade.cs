/*
 * Fades an image from transparent to opaque black over a given time and then runs a callback once.
 * ShowFade activates the object and resets the timer. Update uses scaled delta time and sets alpha
 * to timer / animationTime, for example 0.25 after 0.5 s of a 2 s fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialFade : MonoBehaviour
{
    [SerializeField]
    private Image Fade;
    private float timer;
    private float animationTime;
    private Action finishCallback;
    private bool isFinished = true;

    void Update()
    {
        if (!isFinished)
        {
            timer += Time.deltaTime;

            if (timer < animationTime)
            {
                Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, timer / animationTime);
            }
            else
            {
                // Ends on exact black, which overrides the image's own rgb. With animTime 0 this
                // happens on the first frame.
                Fade.color = Color.black;
                isFinished = true;
                if (finishCallback != null) finishCallback();
            }
        }
    }

    public void ShowFade(float animTime, Action callback)
    {
        Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, 0);
        gameObject.SetActive(true);
        isFinished = false;
        animationTime = animTime;
        timer = 0;
        finishCallback = callback;
    }
}

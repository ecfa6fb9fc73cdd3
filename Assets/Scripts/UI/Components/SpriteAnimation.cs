/*
 * Plays the sprites loaded from a Resources folder on an Image, choosing the frame from the time
 * elapsed since playAnimation; it either loops or stops on the last frame and fires
 * AnimationFinished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SpriteAnimation : MonoBehaviour
{
    [SerializeField]
    private string folder;
    [SerializeField]
    private bool autoPlay;
    [SerializeField]
    private float fps = 15;
    [SerializeField]
    private bool loop;
    public AnimationFinishEvent AnimationFinished = new AnimationFinishEvent();
    private Sprite[] sprites;
    private bool playing;
    private float startTime;

    [Serializable]
    public class AnimationFinishEvent : UnityEngine.Events.UnityEvent { }

    private void Start()
    {
        sprites = Resources.LoadAll<Sprite>(folder);
        if (autoPlay)
        {
            playAnimation();
        }
    }

    private void Update()
    {
        if (playing)
        {
            // Uses scaled Time.time, so a zero time scale freezes the animation; at 15 fps, 0.5 s
            // in gives frame 7.
            int frame = (int)((Time.time - startTime) * fps);
            if (loop)
            {
                frame = frame % sprites.Length;
            }
            else
            {
                frame = Mathf.Min(frame, sprites.Length - 1);
                // Fires once, in the frame the last sprite is reached, since playing is cleared
                // here.
                if (frame == sprites.Length - 1)
                {
                    playing = false;
                    AnimationFinished?.Invoke();
                }
            }
            GetComponent<Image>().sprite = sprites[frame];
        }
    }

    public void playAnimation()
    {
        startTime = Time.time;
        playing = true;
    }
}

/*
 * Plays or stops the AudioSource on the child named by the argument; an empty name is skipped, so
 * blank sound entries mean silence.
 */
using UnityEngine;

public class CutsceneSounds : MonoBehaviour
{
    public void PlaySound(string name)
    {
        if(name.Length > 0)
            transform.Find(name).GetComponent<AudioSource>().Play();

    }

    public void StopSound(string name)
    {
        if (name.Length > 0)
            transform.Find(name).GetComponent<AudioSource>().Stop();
    }
}

/*
 * Plays this object's AudioSource when passed true; false does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
public class TogglePlaySound : MonoBehaviour
{
    public void PlaySound(bool b)
    {
        if (b)
        {
            GetComponent<AudioSource>().Play();
        }
    }
}

/*
 * Plays a random soundtrack clip at start and, each time playback stops, picks another clip that
 * differs from the last one whenever there is more than one.
 */
using UnityEngine;
public class MusicList : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] soundtrack;
    [SerializeField]
    private AudioSource audio;
    private int lastIndex;
    void Start()
    {
        lastIndex = Random.Range(0, soundtrack.Length);
        audio.clip = soundtrack[lastIndex];
        audio.Play();
    }

    void Update()
    {
        if (!audio.isPlaying)
        {

            // Draws from Length - 1 indices and shifts those at or above lastIndex up by one, so
            // with 4 clips and lastIndex 2, draws 0, 1, 2 become 0, 1, 3.
            int soundIndex = Random.Range(0, soundtrack.Length - 1);
            if (soundIndex >= lastIndex && soundtrack.Length > 1)
            {
                soundIndex++;
            }
            lastIndex = soundIndex;
            audio.clip = soundtrack[soundIndex];
            audio.Play();
        }
    }
}

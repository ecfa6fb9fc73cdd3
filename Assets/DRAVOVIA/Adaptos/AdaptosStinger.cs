/*
 * Stinger asset: a clip played over a part switch on its own mixer group. advance sets its lead
 * time as the fraction x/y of four beats, so (4,16) at 120 bpm starts 0.5 s early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
namespace DRAVOVIA.Adaptos
{
    [CreateAssetMenuAttribute(fileName = "New Adaptos Stinger", menuName = "Adaptos/New Stinger", order = 1)]
    public class AdaptosStinger : ScriptableObject
    {
        public AudioClip clip;

        public AudioMixerGroup stingerGroup;
        [Tooltip("Advance time of this stinger. [0,16] plays immediately if song is changed, [4,16] plays 1/4 of bar in advance.")]
        public Vector2 advance = new Vector2(0, 16);

        public List<AdaptosSongPart> nextSongConditions = new List<AdaptosSongPart>();
    }
}

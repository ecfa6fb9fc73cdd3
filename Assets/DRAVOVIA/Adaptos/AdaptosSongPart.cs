/*
 * Song part asset: a block of barsLength bars that plays one of its clips through its mixer group.
 * It exposes stingers to play when switching to another part. It also sets how early Adaptos may
 * leave the part, through enterZone and skipBarsCuePoints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System.Linq;
namespace DRAVOVIA.Adaptos
{
    /// <summary>
    /// fromLastEnd makes Adaptos wait for the current part's end before entering, unless that song
    /// sets overrideSwitchOnBar.
    /// </summary>
    public enum EnterZone
    {
        fromAnyBar,
        fromLastEnd
    }

    [CreateAssetMenuAttribute(fileName = "New Adaptos Song Part", menuName = "Adaptos/New Song Part", order = 1)]
    public class AdaptosSongPart : ScriptableObject
    {

        public List<AudioClip> clips = new List<AudioClip>();
        public AudioMixerGroup mixerGroup;
        
        [SerializeField]
        List<AdaptosStinger> stingers = new List<AdaptosStinger>();
        [SerializeField]
        List<AdaptosStinger> conditionalStingers = new List<AdaptosStinger>();
        public EnterZone enterZone = EnterZone.fromAnyBar;

        /// <summary>
        /// Cue count is barsLength / skipBarsCuePoints in integer division; with 6 and 4, one cue
        /// falls at bar 4 and the part ends at bar 6.
        /// </summary>
        public int barsLength = 4;
        public int skipBarsCuePoints = 1; // nedovolím odbočku v každém taktu ale ve 2, 4 apod.


        /// <summary>
        /// The first conditional stinger whose list contains the incoming part wins, in list order;
        /// otherwise a random general stinger, or null when none exist.
        /// </summary>
        public AdaptosStinger GetStinger(AdaptosSongPart nextSongPart)
        {
            foreach (var s in conditionalStingers)
            {
                if (s.nextSongConditions != null)
                {
                    if (s.nextSongConditions.Contains(nextSongPart))
                        return s;
                }
            }
            if (stingers.Count > 0)
                return stingers[Random.Range(0, stingers.Count)];
            return null;
        }
        /// <summary>
        /// With one clip it is returned even if already playing; with several, the playing clip is
        /// excluded so consecutive plays differ; no clips gives null.
        /// </summary>
        public AudioClip GetAudioClip()
        {
            if (clips.Count == 1)
            {
                return clips[0];
            }
            else if (clips.Count > 1)
            {
                AudioClip[] tmp = new AudioClip[clips.Count];
                clips.CopyTo(tmp);
                var takenClips = tmp.ToList();
                if (takenClips.Contains(Adaptos.Instance.playingClip))
                    takenClips.Remove(Adaptos.Instance.playingClip);

                return takenClips[Random.Range(0, takenClips.Count)];
            }
            return null;
        }
    }
}

/*
 * Song asset holding tempo, meter and an ordered part list, with an optional intro. Refresh
 * derives the beat and bar durations from bpm and measure, and resets the part pointer playStatus.
 * GetNextSongPart advances playStatus, and Adaptos reads both durations when it schedules
 * switches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [CreateAssetMenuAttribute(fileName = "New Adaptos Song", menuName = "Adaptos/New Song", order = 1)]

    public class AdaptosSong : ScriptableObject
    {
        public double bpm = 120d;
        public Vector2 measure = new Vector2(4, 4);

        [HideInInspector]
        public double beatsPerSecond = 2d;
        public double beatDuration = 0.5d, barDuration = 2.0d;

        /// <summary>
        /// −1 means no part is taken yet, −2 means the intro was taken, and 0 or more indexes
        /// songParts.
        /// </summary>
        public int playStatus = -1;
        public List<AdaptosSongPart> songParts = new List<AdaptosSongPart>();
        public AdaptosSongPart intro;
        public bool overrideSwitchOnBar = false;

        public bool callLastPartEvent = false;
        public OnSongEndAction onSongEndPlay = OnSongEndAction.any;
        public void Refresh()
        {
            beatsPerSecond = bpm / 60;
            beatDuration = 60 / bpm;
            // With bpm 90 in 6/8, beatDuration is 0.667 s and barDuration is 0.75 × 4 × 0.667 =
            // 2.0 s, since beats are counted in quarter notes.
            barDuration = ((double)measure.x / measure.y) * 4 * beatDuration;
            playStatus = -1;
        }

        /// <summary>
        /// Returns the intro whenever playStatus is negative and an intro exists; without an intro,
        /// negative values give null.
        /// </summary>
        public AdaptosSongPart GetPlayingPart()
        {
            if(playStatus < 0 && intro != null)
            return intro;

            if(songParts == null)
            return null;

            if(playStatus < 0)
            return null;

            if(songParts[playStatus] != null)
            return songParts[playStatus];

            return null;
        }

        public bool ShouldSongContinue()
        {
            return false;
        }
        /// <summary>
        /// With an intro and three parts, successive calls give intro, 0, 1, 2, 0; songParts must
        /// not be empty.
        /// </summary>
        public AdaptosSongPart GetNextSongPart()
        {

            if (playStatus == -1 && intro != null)
            {
                playStatus = -2;
                return intro;
            }
            playStatus = (playStatus >= 0 && playStatus < songParts.Count - 1) ? playStatus + 1 : 0;
            if (songParts[playStatus] == null)
                Debug.LogError(string.Format("Part {0} in Song named {1} is null!", playStatus, name));
            return songParts[playStatus];
        }
    }
}

/*
 * Playlist asset that hands songs to the Adaptos singleton through PlaySong. Its firstSong plays
 * once, unless it was the last song played. After that, calls pick uniformly among songs and drop
 * lastSong when repeats are off and another song remains.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace DRAVOVIA.Adaptos
{
    [CreateAssetMenuAttribute(fileName = "New Adaptos Playlist", menuName = "Adaptos/New Playlist", order = 1)]
    public class AdaptosPlaylist : ScriptableObject
    {
        public List<AdaptosSong> songs = new List<AdaptosSong>();
        public bool songsCanRepeat = true;
        public AdaptosSong firstSong;
        public bool playedFirst = false;

        public void PlayRandomSong(AdaptosSong lastSong = null, bool canRepeat = true)
        {
            if (firstSong && firstSong != lastSong && !playedFirst)
            {
                Adaptos.Instance.PlaySong(firstSong, false);
                playedFirst = true;
            }

            else
            {
                // A copy, so removing lastSong leaves the asset's list unchanged; songs must not
                // be empty.
                AdaptosSong[] tmp = new AdaptosSong[songs.Count()];
                songs.CopyTo(tmp);
                var takenSongs = tmp.ToList();
                if (takenSongs.Contains(lastSong) && !canRepeat && takenSongs.Count > 1)
                    takenSongs.Remove(lastSong);

                Adaptos.Instance.PlaySong(takenSongs[UnityEngine.Random.Range(0, takenSongs.Count())], false);
            }
        }
    }

}

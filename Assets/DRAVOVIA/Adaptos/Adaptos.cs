/*
 * Persistent singleton that plays adaptive music by scheduling song parts against the DSP clock on
 * a pool of AudioSources. PlaySong advances the song's part pointer and starts SwitchCoroutine.
 * That coroutine picks a switch time from the current part's bar cue points, schedules any
 * stinger, ends the old source and starts the new one. One bar before the new part ends, it calls
 * OnSongLastPartPlanned to queue what follows. Times in endTimes, nextEndTime and currentMusicTime
 * are seconds since startMusicTime, so a DSP time is that value plus startMusicTime.
 * StopPlayingSong and FadeOut pause the pool and reset this timeline, then continue from a
 * playlist or raise OnProcessAdaptiveModel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Audio;

namespace DRAVOVIA.Adaptos
{

    public class Adaptos : MonoBehaviour
    {
        public delegate void ProcessAdaptiveModel();
        /// <summary>
        /// Static, so subscribers need no instance; raised every frame from Update and after a stop
        /// whose action is processAdaptiveModel.
        /// </summary>
        public static event ProcessAdaptiveModel OnProcessAdaptiveModel;

        /// <summary>
        /// Overwritten in Prepare by every AdaptosSong found under Resources, so entries set in the
        /// inspector do not survive Awake.
        /// </summary>
        [SerializeField]
        private List<AdaptosSong> songs = new List<AdaptosSong>();

        public AdaptosSong playingSong = null;

        /// <summary>
        /// Read by AdaptosSongPart.GetAudioClip so a part with several clips does not pick the one
        /// just played.
        /// </summary>
        [HideInInspector]
        public AudioClip playingClip = null;
        /// <summary>
        /// current holds the source of the newest scheduled part; stingers is a dedicated source
        /// kept out of the pool.
        /// </summary>
        AudioSource current, stingers;
        public GameObject sourcePrefab;
        List<AudioSource> sources;
        /// <summary>
        /// True from PlaySong until the scheduled part actually starts; while set, restart requests
        /// are ignored.
        /// </summary>
        bool switchSongOccupied = false;
        bool isFadingOut = false;
        /// <summary>
        /// DSP time at which each source was first paused; ReturnOrCreateSource reclaims entries
        /// older than 10 seconds.
        /// </summary>
        Dictionary<AudioSource, double> pausedSources = new Dictionary<AudioSource, double>();

        double startMusicTime, currentMusicTime, nextEndTime;
        /// <summary>
        /// Bar cue points of the scheduled part where a switch may happen; an empty array makes the
        /// next switch land at music time 2.
        /// </summary>
        public double[] endTimes;

        /// <summary>
        /// reverbTopValue is the reverbLevel reached at the swell's peak; reverbHoldValueTime adds
        /// seconds of hold at that peak.
        /// </summary>
        public float reverbHoldValueTime = 0, reverbTopValue = 1000;
        public AdaptosPlaylist actualPlaylist = null;
        /// <summary>
        /// The pending SwitchCoroutine, kept so StopPlayingSong can stop it; cleared once the new
        /// part has started.
        /// </summary>
        IEnumerator activeSwitching = null;

        public float lastTimeDanger = -1000;

        public List<DangerThreshold> dangerUpThresholds = new List<DangerThreshold>();

        public AdaptosSong FindSong(string songName)
        {
            // Exact match on the asset name; the first match wins and null is returned when none
            // matches.
            AdaptosSong song = songs.Where(obj => obj.name == songName).FirstOrDefault();
            return song;
        }

        protected static Adaptos _instance;
        public static Adaptos Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Called by SwitchCoroutine one bar before the scheduled part ends, so the chosen
        /// follow-up is queued at that part's end.
        /// </summary>
        public void OnSongLastPartPlanned(AdaptosSong lastsong, OnSongEndAction onEndAction)
        {
            Debug.Log("Adaptos: on last part planned, last playing song was called: " + lastsong.name);
            switch (onEndAction)
            {
                case OnSongEndAction.thisSong:
                    {
                        // PlaySong on the same song advances to its next part, intro first and
                        // then wrapping through songParts.
                        PlaySong(playingSong, false);
                    }
                    break;
                case OnSongEndAction.fromPlaylist:
                    {
                        if(actualPlaylist)
                            actualPlaylist.PlayRandomSong(playingSong, actualPlaylist.songsCanRepeat);
                        else
                            Debug.LogError("Adaptos: Playlist is not assigned! Aborting.");
                    }
                    break;
                // Every other action, including nothing and processAdaptiveModel, lands here and
                // picks a random loaded song.
                default:
                    {
                        // Works on a copy so removing the last song never changes the songs list;
                        // at least one song must be loaded for the index to be valid.
                        AdaptosSong[] tmp = new AdaptosSong[songs.Count];
                        songs.CopyTo(tmp);
                        var takenSongs = tmp.ToList();
                        if (takenSongs.Contains(lastsong) && onEndAction == OnSongEndAction.anyExceptThis && takenSongs.Count > 1)
                            takenSongs.Remove(lastsong);

                        PlaySong(takenSongs[UnityEngine.Random.Range(0, takenSongs.Count())], false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The first instance survives scene loads and prepares the pool; any later instance
        /// destroys its own GameObject at once.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(transform);
                _instance = this;
                playingSong = null;
                Prepare();
            }
            else
            {
                DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Fades every pooled source, not the stinger, linearly to silence and then stops with a
        /// 2-second restart delay; with fadeTime 2, volume is 0.75 after 0.5 s.
        /// </summary>
        public IEnumerator FadeOut(float fadeTime, OnSongEndAction onEndAction = OnSongEndAction.processAdaptiveModel)
        {
            float totalFadeTime = fadeTime;
            isFadingOut = true;
            while (playingSong && fadeTime > 0)
            {
                fadeTime -= Time.deltaTime;
                sources.ForEach(a => a.volume = (fadeTime) / totalFadeTime);
                yield return new WaitForEndOfFrame();
            }
            isFadingOut = false;
            StopPlayingSong(onEndAction, 2f);

        }

        /// <summary>
        /// Resets the music timeline so nextEndTime is 2 s ahead, and splits the child AudioSources
        /// into one stinger source and the playback pool.
        /// </summary>
        void Prepare()
        {
            DontDestroyOnLoad(gameObject);
            songs = Resources.LoadAll<AdaptosSong>("").ToList();
            songs.ForEach(s => s.Refresh());

            startMusicTime = AudioSettings.dspTime;
            currentMusicTime = AudioSettings.dspTime - startMusicTime;
            nextEndTime = currentMusicTime + 2d;

            if (stingers == null)
            {
                // GetComponentInChildren also searches this GameObject, so the first AudioSource
                // found there or below becomes the stinger source.
                stingers = GetComponentInChildren<AudioSource>();
                if (stingers == null)
                    stingers = Instantiate(sourcePrefab, transform).GetComponent<AudioSource>();
            }

            sources = GetComponentsInChildren<AudioSource>().Where(n => n != stingers).ToList();


            sources.ForEach(s => s.Stop());
            switchSongOccupied = false;
        }

        /// <summary>
        /// Stops the pending switch, wets the current source's reverb, then hands off to
        /// StopPlaying after skipFrames frames.
        /// </summary>
        public void StopPlayingSong(OnSongEndAction onEndAction = OnSongEndAction.processAdaptiveModel, float nextTimeDelay = 5f, int skipFrames = 0)
        {
            // Stopping the coroutine prevents its later OnSongLastPartPlanned call; the part it
            // already scheduled is silenced by the pause in StopPlaying.
            if (activeSwitching != null)
                StopCoroutine(activeSwitching);
            var reverbToRemove = new List<AudioReverbFilter>();
            if (current != null && current.GetComponent<AudioReverbFilter>())
                reverbToRemove.Add(current.GetComponent<AudioReverbFilter>());
            reverbToRemove.ForEach(r =>
            {
                r.dryLevel = 0.0f;
                r.room = -1000.0f;
                r.roomHF = -698.0f;
                r.roomLF = 0.0f;
                r.decayTime = 7.24f;
                r.decayHFRatio = 0.33f;
                r.reflectionsLevel = -1166.0f;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200.0f;
                r.reverbDelay = 0.003f;
                r.hfReference = 5000.0f;
                r.lfReference = 250.0f;
                r.diffusion = 100.0f;
                r.density = 100.0f;
            });

            StartCoroutine(StopPlaying(skipFrames, nextTimeDelay, onEndAction));
            
        }


        /// <summary>
        /// Pauses the pool, rewinds every song's part pointer and the timeline, then either plays
        /// from the playlist or clears playingSong.
        /// </summary>
        IEnumerator StopPlaying(int delayByFrames = 0, float nextTimeDelay = 0, OnSongEndAction onEndAction = OnSongEndAction.processAdaptiveModel)
        {
            while (delayByFrames > 0)
            {
                delayByFrames--;
                yield return null;
            }


            sources.ForEach(a =>
            {
                a.Pause();
                // Only the first pause time is stored, so the 10-second reuse age counts from the
                // earliest pause.
                if(!pausedSources.ContainsKey(a))
                    pausedSources.Add(a, AudioSettings.dspTime);
                // Restores the volume that FadeOut lowered, so reused sources start at full
                // volume.
                a.volume = 1f;


            });


            songs.ForEach(s => s.Refresh());
            startMusicTime = AudioSettings.dspTime;
            currentMusicTime = AudioSettings.dspTime - startMusicTime;
            // An empty endTimes makes the next SwitchCoroutine start at music time 2.
            endTimes = new double[] { };
            nextEndTime = currentMusicTime + nextTimeDelay;

            if(onEndAction == OnSongEndAction.fromPlaylist)
            {
                // playingSong is kept here and passed as the last song with repeats off, so the
                // stopped song is excluded when others exist.
                actualPlaylist.PlayRandomSong(playingSong, false);
                yield break;
            }

            playingSong = null;
            if (onEndAction == OnSongEndAction.processAdaptiveModel)
                OnProcessAdaptiveModel?.Invoke();
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                // Music time stays at zero while nothing plays.
                currentMusicTime = playingSong != null ? AudioSettings.dspTime - startMusicTime : 0;
                OnProcessAdaptiveModel?.Invoke();
            }
        }

        public void PlaySong(string songName, bool restartIfSameSong = false)
        {
            AdaptosSong song = FindSong(songName);
            if(song)
                PlaySong(song, restartIfSameSong);
            else
                Debug.LogError("Song not found: " + songName);
        }

        /// <summary>
        /// Chooses the next part of newSong and starts SwitchCoroutine, which does the actual
        /// scheduling.
        /// </summary>
        public void PlaySong(AdaptosSong newSong, bool restartIfSameSong = false)
        {
            if (switchSongOccupied && restartIfSameSong)
                return;

            // With nothing playing, the timeline origin moves to now so the first switch lands 2 s
            // later.
            if (playingSong == null)
            {
                startMusicTime = AudioSettings.dspTime;
                currentMusicTime = AudioSettings.dspTime - startMusicTime;
            }
            if (newSong == null)
            {
                Debug.LogError(string.Format("Song {0} not found!", newSong));
                return;
            }

            // Advances newSong's part pointer before any switch is made.
            AdaptosSongPart part = newSong.GetNextSongPart();

            if (part == null)
            {
                Debug.LogError("Adaptos: part is null");
                return;
            }
            switchSongOccupied = true;

            bool isChangingSong = false;

            if (newSong != playingSong && playingSong != null)
            {
                isChangingSong = true;
                // Refresh resets the outgoing song's pointer, so returning to it later begins at
                // its intro again.
                playingSong.Refresh();
            }
            else if (newSong == playingSong && restartIfSameSong)
            {
                // On a restart the pointer is reset after the part was taken, so the following
                // part comes from the start of the song again.
                playingSong.Refresh();
            }

            Debug.Log("Adaptos: " + newSong.name);
            activeSwitching = SwitchCoroutine(newSong, isChangingSong, part);

            StartCoroutine(activeSwitching);
        }

        /// <summary>
        /// Prefers a source paused over 10 s ago, but a later non-playing source in the pool
        /// overrides that pick; a new prefab instance is added only if neither exists.
        /// </summary>
        AudioSource ReturnOrCreateSource()
        {
            AudioSource r = null;

            foreach(KeyValuePair<AudioSource, double> pauseSource in pausedSources)
                if(pauseSource.Value + 10 < AudioSettings.dspTime)
                {
                    r = pauseSource.Key;
                    // Removing while enumerating is followed immediately by break, so the loop
                    // never continues over the changed dictionary.
                    pausedSources.Remove(pauseSource.Key);
                    break;
                }

            foreach (var source in sources)
            {
                if (!source.isPlaying)
                    r = source;
            }

            if (r == null)
            {
                r = Instantiate(sourcePrefab, transform).GetComponent<AudioSource>();
                sources.Add(r);
            }
            return r;
        }

        /// <summary>
        /// Ramps the stinger volume from 0 to 1 over fadeInTime seconds of game time.
        /// </summary>
        IEnumerator FadeInStinger(float fadeInTime = 0.1f)
        {
            float totalFadeTime = fadeInTime;
            fadeInTime = 0f;
            isFadingOut = true;
            while (fadeInTime < totalFadeTime)
            {
                fadeInTime += Time.deltaTime;
                stingers.volume = (fadeInTime) / totalFadeTime;
                yield return new WaitForEndOfFrame();
            }
            isFadingOut = false;
        }

        /// <summary>
        /// Swells reverb on the current source over beatsTilPeak beats, holds it for delay plus
        /// reverbHoldValueTime seconds, then restores the dry preset.
        /// </summary>
        IEnumerator ReverbPlayingSourcesInTempo(int beatsTilPeak = 1, float delay = 0)
        {
            if (playingSong == null)
            {
                Debug.Log("Adaptos: no song is playing");
                yield return null;
            }

            var reverbs = new List<AudioReverbFilter>();
            reverbs.Add(current.GetComponent<AudioReverbFilter>());
            reverbs.ForEach(r =>
            {
                r.dryLevel = 0.0f;
                r.room = -1000.0f;
                r.roomHF = -698.0f;
                r.roomLF = 0.0f;
                r.decayTime = 7.24f;
                r.decayHFRatio = 0.33f;
                r.reflectionsLevel = -1166.0f;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200.0f;
                r.reverbDelay = 0.003f;
                r.hfReference = 5000.0f;
                r.lfReference = 250.0f;
                r.diffusion = 100.0f;
                r.density = 100.0f;
            });

            // At 120 bpm with 2 beats, peakTime is 1 s; at t = 0.5, reverbLevel is 0.5 × 11000 −
            // 10000 = −4500, reaching reverbTopValue at the peak.
            float peakTime = (float)playingSong.beatDuration * beatsTilPeak;
            float t = 0;

            while (t < peakTime)
            {
                t += Time.deltaTime;

                reverbs.ForEach(r => r.reverbLevel = (t / peakTime) * (10000 + reverbTopValue) - 10000);
                yield return new WaitForEndOfFrame();
            }

            float holdTime = Time.time + delay + reverbHoldValueTime;
            while (Time.time < holdTime)
                yield return null;

            // The same dry preset SwitchCoroutine applies to every newly started source.
            reverbs.ForEach(r =>
            {
                r.dryLevel = 0.0f;
                r.room = -10000.0f;
                r.roomHF = -10000.0f;
                r.roomLF = 0.0f;
                r.decayTime = 1.0f;
                r.decayHFRatio = 1.0f;
                r.reflectionsLevel = -2602.0f;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200.0f;
                r.reverbDelay = 0.011f;
                r.hfReference = 5000.0f;
                r.lfReference = 250.0f;
                r.diffusion = 0.0f;
                r.density = 0.0f;
            });
            yield break;
        }

        /// <summary>
        /// Runs synchronously up to its first yield, so the stinger, old source end and new part
        /// are all scheduled before PlaySong returns.
        /// </summary>
        IEnumerator SwitchCoroutine(AdaptosSong song, bool isChangingSong, AdaptosSongPart part)
        {
            if (!song || !part)
            {
                Debug.LogError("Adaptos: song, or song part in switch routine is null!");
                yield break;
            }

            // Without a better cue point, the switch waits for the end of the current part.
            double nextPlayTime = nextEndTime;

            if (endTimes == null || endTimes.Length == 0)
            {
                nextPlayTime = 2;
            }
            else if (playingSong)
            {
                // Only cue points more than one bar ahead qualify, leaving at least a bar before
                // the switch.
                var endt = endTimes.Where(f => f > (currentMusicTime + playingSong.barDuration));
                if (endt.Any())
                {
     					// Several candidates take the earliest; a single candidate is the last
     					// cue, which equals nextEndTime when barsLength divides evenly by
     					// skipBarsCuePoints.
     					if (endt.Count() > 1)
                        nextPlayTime = endt.Min();
    					else
                        nextPlayTime = nextEndTime;
                }
            }

            // Continuing the same song, or entering a fromLastEnd part without
            // overrideSwitchOnBar, always waits for the current part's end.
            if (!isChangingSong || (part.enterZone == EnterZone.fromLastEnd && playingSong && !playingSong.overrideSwitchOnBar))
                nextPlayTime = nextEndTime;

            //stinger play
            if (playingSong != null)
            {
                if (playingSong.GetPlayingPart() != null)
                {
                    AdaptosStinger s = playingSong.GetPlayingPart().GetStinger(part);
                    if (s != null)
                    {
                        // advance is a fraction of four beats: at beatDuration 0.5 with advance
                        // (4,16), stingerAdvance is 0.5 × 4 × 0.25 = 0.5 s before the switch.
                        var stingerAdvance = playingSong.beatDuration * 4 * ((double)s.advance.x / s.advance.y);
                        if ((nextPlayTime - currentMusicTime) > stingerAdvance)
                        {
                            stingers.clip = s.clip;
                            stingers.volume = 1f;
                            stingers.priority = 0;
                            stingers.outputAudioMixerGroup = s.stingerGroup;
                            // Converts music time to DSP time by adding startMusicTime.
                            stingers.PlayScheduled(nextPlayTime + startMusicTime - stingerAdvance);
                        }
                        else
                        {
                            Debug.LogWarning("There wasn't enough time to play a stinger on time, so I faded it in.");
                            stingers.volume = 0;
                            stingers.clip = s.clip;
                            stingers.outputAudioMixerGroup = s.stingerGroup;
                            stingers.priority = 0;

                            
                            stingers.Play();
                            // How far into the clip the stinger should already be; with advance
                            // 0.5 s and the switch 0.2 s away, playback starts 0.3 s in.
                            var stingerStep = (float)(AudioSettings.dspTime - startMusicTime - nextPlayTime + stingerAdvance);
                            Debug.LogError(stingerStep);
                            stingers.time = stingerStep;
                            StartCoroutine(FadeInStinger());
                        }
                    }
                }
            }

            // Only a song change that cuts in before the current part's end swells reverb and cuts
            // the old source; otherwise the new part follows at nextEndTime.
            if (current != null && current.isPlaying && isChangingSong && nextPlayTime != nextEndTime)
            {
                // The delay is the time from now until two beats before the switch.
                StartCoroutine(ReverbPlayingSourcesInTempo(2, (float)(nextPlayTime + startMusicTime - AudioSettings.dspTime - playingSong.beatDuration * 2)));
                current.SetScheduledEndTime(nextPlayTime + startMusicTime);
                    
                 Debug.LogError("Adaptos: Stop playing");
                }

            playingSong = song;
            current = ReturnOrCreateSource();
            current.clip = part.GetAudioClip();
            playingClip = current.clip;
            current.outputAudioMixerGroup = part.mixerGroup;
            current.PlayScheduled(nextPlayTime + startMusicTime);

            // Each pooled source must carry an AudioReverbFilter; new parts start from the dry
            // preset.
            var reverb = current.GetComponent<AudioReverbFilter>();
            reverb.dryLevel = 0.0f;
            reverb.room = -10000.0f;
            reverb.roomHF = -10000.0f;
            reverb.roomLF = 0.0f;
            reverb.decayTime = 1.0f;
            reverb.decayHFRatio = 1.0f;
            reverb.reflectionsLevel = -2602.0f;
            reverb.reflectionsDelay = 50f;
            reverb.reverbLevel = 200.0f;
            reverb.reverbDelay = 0.011f;
            reverb.hfReference = 5000.0f;
            reverb.lfReference = 250.0f;
            reverb.diffusion = 0.0f;
            reverb.density = 0.0f;

            // At 120 bpm in 4/4 with barsLength 4 and skipBarsCuePoints 2, a bar is 2 s, cues fall
            // at nextPlayTime + 4 and + 8, and nextEndTime is nextPlayTime + 8; skipBarsCuePoints
            // must be positive.
            endTimes = new double[part.barsLength / part.skipBarsCuePoints];

            for (int b = 0; b < part.barsLength / part.skipBarsCuePoints; b++)
                endTimes[b] = nextPlayTime + (60 / song.bpm) * song.measure.x * (4d / song.measure.y) * (b + 1) * part.skipBarsCuePoints;
            nextEndTime = (nextPlayTime + (60 / song.bpm) * song.measure.x * (4d / song.measure.y) * part.barsLength);

            while (AudioSettings.dspTime < startMusicTime + nextPlayTime)
                yield return null;

            // Once the part is audible, the switch can no longer be cancelled and restart requests
            // are accepted again.
            activeSwitching = null;
            switchSongOccupied = false;

            // Waking one bar before the end lets the follow-up part be scheduled ahead of the
            // boundary.
            while (AudioSettings.dspTime < startMusicTime + nextEndTime - song.barDuration)
                yield return null;
            if (playingSong != null)
                OnSongLastPartPlanned(playingSong, playingSong.onSongEndPlay);
        }
    }
}

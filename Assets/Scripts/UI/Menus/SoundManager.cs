/*
 * Holds the effect and music volumes as 0..1 factors, saves them in PlayerPrefs and applies them
 * to two audio mixers as decibels. Saved values are read in Awake, defaulting to 1, and pushed to
 * the mixers in Start; the Set methods take percentages, then convert, apply, save and notify
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour {

    [SerializeField]
    AudioMixer soundMixer;

    [SerializeField]
    AudioMixer musicMixer;

    public static float soundVolume = 0.8f;
    public static float musicVolume = 0.5f;

    public static System.Action<float> OnSoundVolumeChanged;
    public static System.Action<float> OnMusicVolumeChanged;

    void Awake() {
        //初期音量の指定
        soundVolume = PlayerPrefs.GetFloat("sound_volume", 1);
        musicVolume = PlayerPrefs.GetFloat("music_volume", 1);
    }

    void Start() {
        //最初の音量のセット
        SetSoundMixerVolume();
        SetMusicMixerVolume();
    }

    /// <summary>
    /// 効果音の音量をセット
    /// 大本のMixerからSoundPlayerMixerへの変更、及び適応を合わせてここで行う
    /// </summary>
    void SetSoundMixerVolume() { 
        // Converts linear gain to decibels, so 0.5 gives about -6 dB and 1 gives 0 dB; zero maps
        // to -144 dB because Log10(0) is negative infinity.
        soundMixer.SetFloat("SfxVolume", soundVolume == 0 ? -144 : 20f * Mathf.Log10(soundVolume));
    }

    /// <summary>
    /// BGMの音量をセット
    /// 大本のMixerからMusicMixerへの変更、及び適応を合わせてここで行う
    /// </summary>
    void SetMusicMixerVolume() {
        musicMixer.SetFloat("MusicVolume", musicVolume == 0 ? -144 : 20f * Mathf.Log10(musicVolume));
    }

    /// <summary>
    /// 効果音の音量変更時
    /// </summary>
    public void SetSoundVolume(float v) {
        // Input is a percentage: 80 becomes 0.8, about -1.9 dB.
        v = v / 100f;
        soundVolume = v;
        SetSoundMixerVolume();
        PlayerPrefs.SetFloat("sound_volume", soundVolume);

        if (OnSoundVolumeChanged != null)
            OnSoundVolumeChanged(v);
    }

    /// <summary>
    /// BGMの音量変更時
    /// </summary>
    public void SetMusicVolume(float v) {
        v = v / 100f;
        musicVolume = v;
        SetMusicMixerVolume();
        PlayerPrefs.SetFloat("music_volume", musicVolume);

        if (OnMusicVolumeChanged != null)
            OnMusicVolumeChanged(v);
    }

}

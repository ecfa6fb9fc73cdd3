/*
 * Makes this scene's playlist the active one. With chanceToCutOnStart percent odds it fades out a
 * playing song; otherwise that song keeps playing. If nothing is playing, a random song starts.
 */
using DRAVOVIA.Adaptos;
using UnityEngine;

public class GbScenePlaylist : MonoBehaviour
{
	public AdaptosPlaylist playlist;
	[Range(0f, 100f)]
	public float chanceToCutOnStart = 100;

	private void Start()
	{
		bool cut = UnityEngine.Random.Range(0f, 100f) < chanceToCutOnStart;

		playlist.playedFirst = false;
		Adaptos.Instance.actualPlaylist = playlist;
		if (Adaptos.Instance.playingSong && cut)
		{
			StartCoroutine(Adaptos.Instance.FadeOut(2.5f, OnSongEndAction.fromPlaylist));
		}
		else if (Adaptos.Instance.playingSong == null)
		{
			Adaptos.Instance.actualPlaylist.PlayRandomSong();
		}
	}
}

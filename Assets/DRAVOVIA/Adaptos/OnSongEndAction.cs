/*
 * Follow-up choices read when a song's last part is planned or playback stops; anyExceptThis
 * excludes the finished song.
 */
namespace DRAVOVIA.Adaptos
{
    public enum OnSongEndAction
    {
        thisSong,
        any,
        anyExceptThis,
        fromPlaylist,
        nothing,
        processAdaptiveModel
    }
}

/*
 * Declares playback control: playing a path, or an entry within an optional playlist, stopping,
 * pausing, stepping tracks, and preview playback. It also declares repeat and shuffle toggles that
 * return a RepeatType and a bool.
 */
using Plugin.MediaManager.Abstractions.Enums;
using System.Threading.Tasks;

namespace ObnoLin.Services.AudioService
{
    public interface IAudioService
    {
        Task Play(string path);
        Task PlayFromPlaylist(AudioFileService.AudioFileInfo afi, System.Collections.Generic.List<AudioFileService.AudioFileInfo> playlist = null);
        Task Stop();
        Task PlayPause();
        Task PreviousTrack();
        Task NextTrack();
        RepeatType ToggleRepeatMode();
        bool ToggleShuffleMode();
        Task PlayAsPreview(string path);
        bool IsPreview { get; set; }
    }
}

/*
 * Passes the app's playback requests on to CrossMediaManager.Current. It turns library records
 * into file paths through the platform's IPathService, and it cycles the queue's repeat and
 * shuffle settings, returning the new state to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Services.AudioFileService;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;

namespace ObnoLin.Services.AudioService
{
    /// <summary>
    /// Plays through the shared media manager. Only PlayAsPreview sets IsPreview; every other play
    /// clears it.
    /// </summary>
    public class AudioService : IAudioService
    {
        public bool IsPreview { get; set; }

        public Task Play(string path)
        {
            IsPreview = false;
            return CrossMediaManager.Current.Play(path);
        }

        public Task PlayFromPlaylist(AudioFileInfo afi, List<AudioFileInfo> playlist = null)
        {
            IsPreview = false;
            var files = playlist ?? new List<AudioFileInfo>();
            // IndexOf compares references, because AudioFileInfo does not override Equals, so an
            // equal-looking copy that is not in the list falls into the single-song case.
            var index = files.IndexOf(afi);
            // When afi is missing from the list, or no list was given, only afi is played. For
            // example, a playlist [A, B, C] with afi B queues all three and starts at index 1.
            if (index < 0)
            {
                files = new List<AudioFileInfo> { afi };
                index = 0;
            }
            var paths = DependencyService.Get<IPathService>();
            // Each record's FileName becomes a full path in the songs folder before it is queued.
            return CrossMediaManager.Current.Play(files.Select(f => new MediaFile(paths.GetAudioFilePath(f.FileName))), index);
        }

        public Task Stop()
        {
            return CrossMediaManager.Current.Stop();
        }

        public Task PlayPause()
        {
            return CrossMediaManager.Current.PlayPause();
        }

        public Task PreviousTrack()
        {
            return CrossMediaManager.Current.PlayPrevious();
        }

        public Task NextTrack()
        {
            return CrossMediaManager.Current.PlayNext();
        }

        public RepeatType ToggleRepeatMode()
        {
            var queue = CrossMediaManager.Current.MediaQueue;
            // The repeat mode cycles None, RepeatAll, RepeatOne and back to None; any other value
            // resets to None. The new mode is returned for display.
            switch (queue.Repeat)
            {
                case RepeatType.None:
                    queue.Repeat = RepeatType.RepeatAll;
                    break;
                case RepeatType.RepeatAll:
                    queue.Repeat = RepeatType.RepeatOne;
                    break;
                default:
                    queue.Repeat = RepeatType.None;
                    break;
            }
            return queue.Repeat;
        }

        public bool ToggleShuffleMode()
        {
            CrossMediaManager.Current.MediaQueue.ToggleShuffle();
            // The shuffle state is read after the toggle, so the caller gets the new setting.
            return CrossMediaManager.Current.MediaQueue.IsShuffled;
        }

        public Task PlayAsPreview(string path)
        {
            IsPreview = true;
            return CrossMediaManager.Current.Play(path);
        }
    }
}

// Stand-in for the media player plugin (Plugin.MediaManager): an audio device with no sound.
// Only the members the app calls: a queue with a current file, shuffle and repeat, status and
// events, a position that runs while playing, and duration and metadata read from the file with
// TagLib.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum MediaPlayerStatus { Stopped, Paused, Playing, Loading, Buffering, Failed }

    public enum RepeatType { None, RepeatOne, RepeatAll }
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(MediaPlayerStatus status) { Status = status; }
        public MediaPlayerStatus Status { get; }
    }

    public class PlayingChangedEventArgs : EventArgs
    {
        public PlayingChangedEventArgs(double progress, TimeSpan position, TimeSpan duration)
        {
            Progress = progress;
            Position = position;
            Duration = duration;
        }

        /// <summary>0 to 100, as the Android player reports it.</summary>
        public double Progress { get; }
        public TimeSpan Position { get; }
        public TimeSpan Duration { get; }
    }

    public class MediaFileChangedEventArgs : EventArgs
    {
        public MediaFileChangedEventArgs(IMediaFile file) { File = file; }
        public IMediaFile File { get; }
    }

    public class QueueMediaChangedEventArgs : EventArgs
    {
        public QueueMediaChangedEventArgs(IMediaFile file) { File = file; }
        public IMediaFile File { get; set; }
    }
}

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaFileMetadata
    {
        string Title { get; }
        string Artist { get; }
        string Album { get; }
        /// <summary>The cover as the native bitmap; here its bytes.</summary>
        object AlbumArt { get; }
    }

    public interface IMediaFile
    {
        string Url { get; }
        IMediaFileMetadata Metadata { get; }
        bool MetadataExtracted { get; }
    }

    public interface IMediaExtractor
    {
        Task<IMediaFile> ExtractMediaInfo(IMediaFile file);
    }

    public interface IAudioPlayer
    {
        TimeSpan Duration { get; }
    }

    public class MediaFileMetadata : IMediaFileMetadata
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public object AlbumArt { get; set; }
    }

    public class MediaFile : IMediaFile
    {
        public MediaFile(string url) { Url = url; }
        public string Url { get; }
        public IMediaFileMetadata Metadata { get; internal set; }
        public bool MetadataExtracted { get; internal set; }
        internal TimeSpan Duration { get; set; }
    }

    public class MediaQueue
    {
        readonly List<IMediaFile> files = new List<IMediaFile>();
        List<int> order = new List<int>();
        int position = -1;
        readonly Random random = new Random();

        public event EventHandler<QueueMediaChangedEventArgs> QueueMediaChanged;

        public IReadOnlyList<IMediaFile> Files => files;
        public IMediaFile Current => position >= 0 && position < order.Count ? files[order[position]] : null;
        public RepeatType Repeat { get; set; }
        public bool IsShuffled { get; private set; }

        public void ToggleShuffle()
        {
            IsShuffled = !IsShuffled;
            Reorder();
        }

        internal void Set(IEnumerable<IMediaFile> newFiles, int index)
        {
            files.Clear();
            files.AddRange(newFiles);
            order = Enumerable.Range(0, files.Count).ToList();
            position = index;
            Reorder();
            QueueMediaChanged?.Invoke(this, new QueueMediaChangedEventArgs(Current));
        }

        void Reorder()
        {
            var current = position >= 0 && position < order.Count ? order[position] : -1;
            order = Enumerable.Range(0, files.Count).ToList();
            if (IsShuffled)
            {
                // The current file stays current and first; the others follow in random order.
                order = order.Where(i => i != current).OrderBy(i => random.Next()).ToList();
                if (current >= 0)
                    order.Insert(0, current);
            }
            position = order.IndexOf(current);
        }

        /// <summary>Moves by step through the play order; false past either end without repeat.</summary>
        internal bool Move(int step, bool wrap)
        {
            if (order.Count == 0)
                return false;
            var next = position + step;
            if (next < 0 || next >= order.Count)
            {
                if (!wrap)
                    return false;
                next = (next + order.Count) % order.Count;
            }
            position = next;
            return true;
        }
    }
}

namespace Plugin.MediaManager
{
    public class MediaManager : IAudioPlayer, IMediaExtractor
    {
        static readonly HttpClient http = new HttpClient();
        SynchronizationContext context;
        readonly Timer timer;
        DateTime startedAt;
        TimeSpan position;
        MediaPlayerStatus status = MediaPlayerStatus.Stopped;

        public MediaManager()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            // While playing, a tick every 250 ms is posted to the captured context, so the
            // PlayingChanged events and the end-of-song handling happen only when that context
            // runs its posted work.
            timer = new Timer(_ => context.Post(__ => Tick(), null));
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<PlayingChangedEventArgs> PlayingChanged;
        public event EventHandler<MediaFileChangedEventArgs> MediaFileChanged;

        public MediaQueue MediaQueue { get; } = new MediaQueue();
        public IAudioPlayer AudioPlayer => this;
        public IMediaExtractor MediaExtractor => this;
        public MediaPlayerStatus Status => status;
        public TimeSpan Duration => (MediaQueue.Current as MediaFile)?.Duration ?? TimeSpan.Zero;
        /// <summary>
        /// No audio runs. The position comes from the clock, as the stored offset plus the time
        /// since startedAt, whereas a real player reports how far the decoded audio has played.
        /// </summary>
        public TimeSpan Position => status == MediaPlayerStatus.Playing ? position + (DateTime.UtcNow - startedAt) : position;

        public Task Play(string url) => Play(new[] { new MediaFile(url) }, 0);

        /// <summary>The events then go to the thread that started playing.</summary>
        public async Task Play(IEnumerable<IMediaFile> files, int index)
        {
            context = SynchronizationContext.Current ?? context;
            MediaQueue.Set(files, index);
            await Start();
        }

        public async Task PlayPause()
        {
            if (status == MediaPlayerStatus.Playing)
            {
                position = Position;
                SetStatus(MediaPlayerStatus.Paused);
            }
            else if (MediaQueue.Current != null)
            {
                startedAt = DateTime.UtcNow;
                SetStatus(MediaPlayerStatus.Playing);
            }
        }

        public Task Stop()
        {
            position = TimeSpan.Zero;
            SetStatus(MediaPlayerStatus.Stopped);
            return Task.CompletedTask;
        }

        public async Task PlayNext()
        {
            if (MediaQueue.Move(1, true))
                await Start();
        }

        public async Task PlayPrevious()
        {
            if (MediaQueue.Move(-1, true))
                await Start();
        }

        public Task Seek(TimeSpan to)
        {
            position = to;
            startedAt = DateTime.UtcNow;
            return Task.CompletedTask;
        }

        public async Task<IMediaFile> ExtractMediaInfo(IMediaFile file)
        {
            var media = (MediaFile)file;
            if (media.MetadataExtracted)
                return media;
            try
            {
                var bytes = media.Url.StartsWith("http") ? await http.GetByteArrayAsync(media.Url) : File.ReadAllBytes(media.Url);
                using (var tagFile = TagLib.File.Create(new BytesFile(media.Url, bytes)))
                {
                    var tag = tagFile.Tag;
                    media.Duration = tagFile.Properties.Duration;
                    media.Metadata = new MediaFileMetadata
                    {
                        Title = tag.Title,
                        Artist = tag.FirstPerformer,
                        Album = tag.Album,
                        AlbumArt = tag.Pictures.Length > 0 ? tag.Pictures[0].Data.Data : null
                    };
                    media.MetadataExtracted = true;
                }
            }
            catch (Exception)
            {
                media.Metadata = new MediaFileMetadata();
            }
            return media;
        }

        async Task Start()
        {
            var file = MediaQueue.Current;
            if (file == null)
                return;
            SetStatus(MediaPlayerStatus.Loading);
            await ExtractMediaInfo(file);
            MediaFileChanged?.Invoke(this, new MediaFileChangedEventArgs(file));
            position = TimeSpan.Zero;
            startedAt = DateTime.UtcNow;
            SetStatus(MediaPlayerStatus.Playing);
        }

        void SetStatus(MediaPlayerStatus newStatus)
        {
            status = newStatus;
            if (status == MediaPlayerStatus.Playing)
                timer.Change(250, 250);
            else
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
        }

        async void Tick()
        {
            if (status != MediaPlayerStatus.Playing)
                return;
            var duration = Duration;
            var now = Position;
            // A file whose tags could not be read has a zero Duration, so the first tick after it
            // starts treats it as ended.
            if (now >= duration)
            {
                // The song ended: the same again, the next one, or the end of the queue.
                if (MediaQueue.Repeat == RepeatType.RepeatOne)
                    await Start();
                else if (MediaQueue.Move(1, MediaQueue.Repeat == RepeatType.RepeatAll))
                    await Start();
                else
                    await Stop();
                return;
            }
            var progress = duration.TotalMilliseconds > 0 ? now.TotalMilliseconds / duration.TotalMilliseconds * 100 : 0;
            PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(progress, now, duration));
        }

        class BytesFile : TagLib.File.IFileAbstraction
        {
            readonly byte[] bytes;
            public BytesFile(string name, byte[] bytes) { Name = name; this.bytes = bytes; }
            public string Name { get; }
            public Stream ReadStream => new MemoryStream(bytes, false);
            /// <summary>
            /// The write stream is the same read-only copy, so saving tags through TagLib cannot
            /// succeed and only reading works.
            /// </summary>
            public Stream WriteStream => ReadStream;
            public void CloseStream(Stream stream) => stream.Dispose();
        }
    }

    public static class CrossMediaManager
    {
        static MediaManager current;

        /// <summary>Created on first use, on the thread whose context then receives its events.</summary>
        public static MediaManager Current => current ?? (current = new MediaManager());
    }
}

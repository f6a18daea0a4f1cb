/*
 * Keeps the in-memory library of downloaded audio files and the album, artist and genre lists
 * derived from it. Load fills the library once from AudioFileDatabase, and new downloads extend it
 * as they finish. DownloadAudioFile gets a download task from IApiService and runs it inside the
 * background service. On completion, AddFile reads the file's ID3v2 tag, updates the lists and
 * stores the entry before FilesChanged fires. The getters see empty lists until Load has run.
 */
using ObnoLin.Common;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObnoLin.Services.AudioFileService
{
    public class AudioFileService: IAudioFileService
    {
        IApiService apiSvc;
        ISettingsService setSvc;

        /// <summary>
        /// Set only after a full successful load, so a failed Load leaves it false and the next
        /// call tries again.
        /// </summary>
        bool loaded = false;
        /// <summary>
        /// Master list of files. The four lists below are kept free of duplicates, and each name
        /// added to albums gets one albumInfos entry.
        /// </summary>
        List<AudioFileInfo> list = new List<AudioFileInfo>();
        List<string> albums = new List<string>();
        List<AlbumInfo> albumInfos = new List<AlbumInfo>();
        List<string> genres = new List<string>();
        List<string> artists = new List<string>();
        /// <summary>
        /// Raised after a finished download has been added to the list and database.
        /// </summary>
        public event Action FilesChanged;

        public AudioFileService(IApiService apiService, ISettingsService settingsSvc)
        {
            apiSvc = apiService;
            setSvc = settingsSvc;
        }

        public async Task Load()
        {
            if (loaded)
                return;

            try
            {
                // If GetAll returns null, the foreach throws and the catch swallows it; the check
                // after the block then sets an empty list.
                list = await AudioFileDatabase.GetAll();
                foreach (var audioFile in list)
                {
                    if (!albums.Contains(audioFile.Album))
                    {
                        albums.Add(audioFile.Album);
                        // The album's image comes from its first file; a value that isn't an
                        // absolute URI gives a null ImageUrl.
                        albumInfos.Add(new AlbumInfo {
                            Name = audioFile.Album,
                            ImageUrl = Uri.TryCreate(audioFile.ImageUrl, UriKind.Absolute, out var imageUrl) ? imageUrl : null
                        });
                    }

                    if (!genres.Contains(audioFile.Genre))
                        genres.Add(audioFile.Genre);

                    if (!artists.Contains(audioFile.Artist))
                        artists.Add(audioFile.Artist);
                }

                loaded = true;
            }
            catch (Exception) { }

            if (list == null)
                list = new List<AudioFileInfo>();
        }

        /// <summary>
        /// These return the service's own lists, not copies, so later downloads appear in lists
        /// callers already hold; GetAudioFileList returns a copy.
        /// </summary>
        public List<string> GetAlbums() { return albums; }
        public List<AlbumInfo> GetAlbumInfos() { return albumInfos; }
        public List<string> GetArtists() { return artists; }
        public List<string> GetGenres() { return genres; }
        public List<AudioFileInfo> GetFilesByAlbum(string album) { return list.Where(s => s.Album == album).ToList(); }
        public List<AudioFileInfo> GetFilesByArtist(string artist) { return list.Where(s => s.Artist == artist).ToList(); }
        public List<AudioFileInfo> GetFilesByGenre(string genre) { return list.Where(s => s.Genre == genre).ToList(); }
        public List<AudioFileInfo> GetAudioFileList() { return list?.ToList(); }

        public bool IsMusicAvailable()
        {
            return list != null && list.Count > 0;
        }

        /// <summary>
        /// Async void, so callers learn results only through the handlers. A failure is reported
        /// once per path: via errorAction when the bonus response can't be parsed, with StatusCode
        /// 0 and the message when no downloads are left, with null when the lookup returned null,
        /// and with null on DownloadFailed.
        /// </summary>
        public async void DownloadAudioFile(Bonus bonus, string serial, string code, string itemCode, BonusDownloadProgressHandler handler, DownloadFailedHandler failedHandler = null, DownloadCompletedHandler completed = null)
        {
            await DependencyService.Get<IBackgroundService>().RunBackgroundSave(Task.Run(async () =>
            {
                // Set by the error callback so the null-result branch below doesn't report the
                // same failure twice.
                bool dlError = false;
                var ret = await apiSvc.DownloadAudioFile(serial, code, bonus.BonusId, itemCode, error =>
                {
                    dlError = true;
                    failedHandler?.Invoke(bonus, error);
                });

                if (ret != null)
                {
                    if(ret.Download == null)
                    {
                        failedHandler?.Invoke(bonus, new DownloadError { StatusCode = 0, Body = ret.ErrorMessage });
                        return;
                    }
                    var dltask = ret.Download;
                    bool done = false;
                    // AddFile runs before FilesChanged and completed, so listeners find the new
                    // file already listed; completed receives the bonus count left from the
                    // lookup.
                    dltask.DownloadCompleted += async () =>
                    {
                        await AddFile(ret, bonus);
                        FilesChanged?.Invoke();
                        completed?.Invoke(bonus, ret.BonusesLeft);
                    };
                    dltask.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                        // Complete only when the total is known and reached, e.g. total 4000000
                        // with 4000000 bytes downloaded; a null total never counts. A missing
                        // percentage is reported as 0.
                        bool complete = totalFileSize <= totalBytesDownloaded && totalFileSize != null;
                        handler(bonus, progressPercentage ?? 0, complete);

                        // done keeps this Dispose to a single call and stops the code after
                        // StartDownload from disposing again.
                        if (complete && !done)
                        {
                            done = true;
                            dltask.Dispose();
                        }
                    };
                    dltask.DownloadFailed += () => {
                        failedHandler?.Invoke(bonus, null);
                    };

                    await dltask.StartDownload();
                    // A failed download, or one of unknown size, never counts as done above.
                    if (!done)
                        dltask.Dispose();
                }
                else if (!dlError)
                    failedHandler?.Invoke(bonus, null);
            }));
        }

        /// <summary>
        /// Artist, title, album and genre come from the file's ID3v2 tag when it can be read.
        /// Otherwise only artist and title come from the bonus, and album and genre stay unset. New
        /// non-empty genres and albums are registered, and the album image URL comes from the
        /// bonus.
        /// </summary>
        async Task AddFile(DownloadAudioFileResult result, Bonus bonus)
        {
            var path = DependencyService.Get<IPathService>().GetAudioFilePath(result.FileName);

            var fileInfo = new AudioFileInfo();
            bool useTagInfo = false;

            try
            {
                var file = TagLib.File.Create(path);
                var data = file.GetTag(TagLib.TagTypes.Id3v2);
                if (data != null)
                {
                    fileInfo.Artist = data.FirstPerformer;
                    fileInfo.Title = data.Title;
                    fileInfo.Album = data.Album;
                    fileInfo.Genre = data.FirstGenre;

                    if (!genres.Contains(fileInfo.Genre) && !string.IsNullOrEmpty(fileInfo.Genre))
                        genres.Add(fileInfo.Genre);
                    if (!albums.Contains(fileInfo.Album) && !string.IsNullOrEmpty(fileInfo.Album))
                    {
                        albums.Add(fileInfo.Album);
                        albumInfos.Add(new AlbumInfo {
                            Name = fileInfo.Album,
                            ImageUrl = Uri.TryCreate(bonus.ImageUrl, UriKind.Absolute, out var imageUrl) ? imageUrl : null
                        });
                    }

                    useTagInfo = true;
                }
            }
            catch (Exception) { useTagInfo = false; }

            if (!useTagInfo)
            {
                fileInfo.Artist = bonus.Artist;
                fileInfo.Title = bonus.Title;
            }

            if (!artists.Contains(fileInfo.Artist))
                artists.Add(fileInfo.Artist);

            fileInfo.ImageUrl = bonus.ImageUrl;
            fileInfo.FileName = result.FileName;
            fileInfo.BonusId = bonus.BonusId;

            // Added in memory before the database write.
            list.Add(fileInfo);

            await AudioFileDatabase.Add(fileInfo);
        }

        public async Task<ImageSource> GetAlbumCover(AlbumInfo albumInfo)
        {
            // Only the first file of the album is checked for embedded art.
            var infoFile = list?.Where(s => s.Album == albumInfo.Name)?.FirstOrDefault()?.FileName;
            if (!string.IsNullOrEmpty(infoFile))
            {
                infoFile = DependencyService.Get<IPathService>().GetAudioFilePath(infoFile);
                var file = TagLib.File.Create(infoFile);
                if (file != null && file.Tag.Pictures.Length > 0)
                {
                    // The bytes are captured once, and each stream request gets a fresh
                    // MemoryStream over them.
                    var bin = file.Tag.Pictures[0].Data.Data;
                    return ImageSource.FromStream(() => new MemoryStream(bin));
                }
            }

            // Without an image URL there is no cover. On Android the image is fetched through
            // IDownloadStream instead of letting ImageSource load the URI.
            if (albumInfo.ImageUrl == null)
                return null;
            if (Device.RuntimePlatform == Device.Android)
            {
                var dl = await DependencyService.Get<IDownloadStream>().GetDownloadStream(albumInfo.ImageUrl.OriginalString);
                return ImageSource.FromStream(() => dl.Stream);
            }
            else
                return ImageSource.FromUri(albumInfo.ImageUrl);
        }
    }
}

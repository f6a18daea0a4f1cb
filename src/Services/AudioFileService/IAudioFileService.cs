/*
 * Declares the audio library: loading, listing albums, artists and genres, and filtering files by
 * each of them. It also starts bonus downloads, reports on them through the three delegates and
 * loads album covers. FilesChanged tells listeners that the file set changed.
 */
using ObnoLin.Common;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using ObnoLin.Views;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TagLib;
using Xamarin.Forms;

namespace ObnoLin.Services.AudioFileService
{
    /// <summary>
    /// Reports a finished bonus download together with the bonusesLeft count.
    /// </summary>
    public delegate void DownloadCompletedHandler(Bonus bonus, int bonusesLeft);
    /// <summary>
    /// Reports progress for a bonus download. isDone marks the final report.
    /// </summary>
    public delegate void BonusDownloadProgressHandler(Bonus bonus, double progress, bool isDone);
    public delegate void DownloadFailedHandler(Bonus bonus, DownloadError error);

    public interface IAudioFileService
    {
        Task Load();
        List<string> GetAlbums();
        List<AlbumInfo> GetAlbumInfos();
        List<string> GetArtists();
        List<string> GetGenres();
        List<AudioFileInfo> GetFilesByAlbum(string album);
        List<AudioFileInfo> GetFilesByArtist(string artist);
        List<AudioFileInfo> GetFilesByGenre(string genre);
        bool IsMusicAvailable();
        List<AudioFileInfo> GetAudioFileList();

        /// <summary>
        /// The progress handler is required. The failure and completion handlers may be left null.
        /// </summary>
        void DownloadAudioFile(Bonus bonus, string serial, string code, string itemCode, BonusDownloadProgressHandler progressHandler,
            DownloadFailedHandler failedhandler = null, DownloadCompletedHandler completed = null);

        Task<ImageSource> GetAlbumCover(AlbumInfo albumInfo);

        event Action FilesChanged;
    }
}

/*
 * Lists the groupings for audio files: none, album, artist or genre.
 */
using ObnoLin.Services.AudioFileService;

namespace ObnoLin.Services.AudioFileService
{
    public enum AudioFilter
    {
        None,
        Album,
        Artist,
        Genre
    };
}

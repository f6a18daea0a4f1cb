namespace ObnoLin.Services.AudioFileService
{
    /// <summary>
    /// A downloaded song as the library keeps it; FileName is the file in the songs folder.
    /// </summary>
    public class AudioFileInfo
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string ImageUrl { get; set; }
        public string FileName { get; set; }
        public string BonusId { get; set; }
    }
}

using NorlaRix.Common.Parsers;

namespace NorlaRix.Common
{
    /// <summary>
    /// Header section for asset names and online identifiers.
    /// </summary>
    public class Metadata
    {
        #region Properties

        /// <summary>
        /// Background image file path
        /// </summary>
        [BeatmapProperty("Background")]
        public string Background { get; private set; } = string.Empty;

        /// <summary>
        /// Thumbnail image file path
        /// </summary>
        [BeatmapProperty("Thumbnail")]
        public string Thumbnail { get; private set; } = string.Empty;

        /// <summary>
        /// Preview offset
        /// </summary>
        [BeatmapProperty("PreviewPoint")]
        public long Preview { get; private set; }

        /// <summary>
        /// Audio file name
        /// </summary>
        [BeatmapProperty("Audio")]
        public string AudioFile { get; private set; }

        /// <summary>
        /// Beatmap ID
        /// </summary>
        [BeatmapProperty("BeatmapID")]
        public long BeatmapID { get; private set; }

        /// <summary>
        /// Beatmap Set ID
        /// </summary>
        [BeatmapProperty("BeatmapsetID")]
        public long BeatmapsetID { get; private set; }

        /// <summary>
        /// Video file name
        /// </summary>
        [BeatmapProperty("Video")]
        public string BeatmapVideo { get; private set; }

        #endregion

        public void UpdateBG(string name)
        {
            Background = name;
        }

        public void UpdateThumb(string name)
        {
            Thumbnail = name;
        }

        public void UpdateVideo(string video)
        {
            BeatmapVideo = video;
        }


        /// <summary>
        /// The set ID comes first in the parameters but is assigned second; callers must keep that
        /// order.
        /// </summary>
        public void Update(long beatmapSetID, long beatmapID)
        {
            BeatmapID = beatmapID;
            BeatmapsetID = beatmapSetID;
        }

        /// <summary>
        /// Creates a new <see cref="Metadata"/> object with some properties set to their default values
        /// </summary>
        /// <returns></returns>
        public static Metadata GetNew(string audio)
        {
            // Video is not set here and stays null until UpdateVideo is called.
            return new Metadata()
            {
                Background = string.Empty,
                Thumbnail = string.Empty,
                Preview = 0,
                AudioFile = audio,
                BeatmapsetID = 0,
                BeatmapID = 0
            };
        }

        /// <summary>
        /// Takes an int but stores it in the long Preview field.
        /// </summary>
        public void SetPreview(int preview)
        {
            Preview = preview;
        }
    }
}

using NorlaRix.Common.Beatmaps.Old.Parsers;

namespace NorlaRix.Common.Beatmaps.Old
{
    /// <summary>
    /// Header section for the song and chart names; setters are private so changes go through
    /// Update and SetMapper.
    /// </summary>
    public class General
    {
        /// <summary>
        /// Song Title name
        /// </summary>
        [BeatmapProperty("Title")]
        public string Title { get; private set; }

        /// <summary>
        /// Song artist name
        /// </summary>
        [BeatmapProperty("Artist")]
        public string Artist { get; private set; }

        /// <summary>
        /// Beatmap creator name
        /// </summary>
        [BeatmapProperty("Mapper")]
        public string Mapper { get; private set; }

        /// <summary>
        /// Difficulty name (Easy, Hard, Overkill, etc...)
        /// </summary>
        [BeatmapProperty("DiffName")]
        public string DiffName { get; private set; }

        /// <summary>
        /// Mapper is left out here and set only through SetMapper.
        /// </summary>
        public void Update(string title, string artist, string diffName)
        {
            Title = title;
            Artist = artist;
            DiffName = diffName;
        }

        public void SetMapper(string mapper)
        {
            Mapper = mapper;
        }

        /// <summary>
        /// Creates a new <see cref="General"/> object with all properties set to their default values
        /// </summary>
        /// <returns></returns>
        public static General GetNew()
        {
            // All strings start empty so serializing a fresh chart never writes null.
            return new General()
            {
                Title = string.Empty,
                Artist = string.Empty,
                Mapper = string.Empty,
                DiffName = string.Empty
            };
        }
    }
}

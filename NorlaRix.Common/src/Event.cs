/*
 * Base of timed beatmap events; CommonBeatmap sorts and looks them up by Offset.
 */
namespace NorlaRix.Common
{
    public class Event
    {
        public int Offset { get; set; }

        public Event(int offset)
        {
            Offset = offset;
        }
    }
}

/*
 * Describes one note, set whole by the constructor and compared field by field in Equals. Its
 * length is in milliseconds, and CommonBeatmap counts a short note as one combo step and any other
 * type as two.
 */
namespace NorlaRix.Common
{
    public class HitObject : IEquatable<HitObject>
    {
        public int Offset { get; set; }
        public NotePosition Position { get; set; }
        public NoteType Type { get; set; }
        public NoteDirection Direction { get; set; }
        public NoteHitSound HitSound { get; set; }
        /// <summary>
        /// In miliseconds
        /// </summary>
        public int Length { get; set; }

        public HitObject(int offset, NotePosition position, NoteType type, NoteDirection direction, NoteHitSound hitSound, int length)
        {
            Offset = offset;
            Position = position;
            Type = type;
            Direction = direction;
            HitSound = hitSound;
            Length = length;
        }

        public bool Equals(HitObject obj)
        {
            return (obj.Offset == Offset && obj.Position == Position && obj.Type == Type && obj.Direction == Direction && obj.HitSound == HitSound && obj.Length == Length);
        }
    }
}

/*
 * Holds timed chart events that share an integer offset, which is set once by the constructor
 * through an init-only property. Each subclass adds one mutable value: a fever on/off flag, a new
 * BPM or a scroll speed.
 */
namespace NorlaRix.Common;

public abstract class Event {
    public Event (int offset) {
        Offset = offset; 
    }
    public int Offset { get; init; }
}

public class Fever : Event {
    public Fever (int offset, bool state) : base (offset) {
        State = state;
    }
    public bool State { get; set; }
}
public class BPMChange : Event {
    public BPMChange (int offset, float bpm) : base (offset) { 
         BPM = bpm; 
    }
    public float BPM { get; set; }
}
public class SpeedChange : Event {
    public SpeedChange (int offset, float speed) : base (offset) {
        Speed = speed;
    }
    public float Speed { get; set; }
}

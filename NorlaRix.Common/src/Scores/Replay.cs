/*
 * Records input frames in the order they are added and reports which keys were held at an audio
 * time from the last frame at or before it. Frames must be added in ascending AudioTime.
 */
using System.Collections.Generic;
using System.Linq;
namespace NorlaRix.Common.Scores
{

    public class Replay
    {
        public List<ReplayFrame> Frames = new();

        public void AddFrame(double time, Dictionary<int, bool> inputs)
        {
            Frames.Add(new ReplayFrame()
            {
                AudioTime = time,
                Inputs = inputs
            });
        }

        /// <summary>
        /// Before the first frame, or when there are no frames, returns a fresh all-false key set;
        /// otherwise returns the frame's own dictionary, so changing it changes the frame.
        /// </summary>
        public void GetKeys(double time, out Dictionary<int, bool> inputs)
        {
            ReplayFrame frame = GetReplayFrame(time);
            if (frame == null)
                frame = new ReplayFrame()
                {
                    Inputs = EmptyInputs()
                };

            inputs = frame.Inputs;
        }

        public static Dictionary<int, bool> EmptyInputs()
        {
            var inputs = new Dictionary<int, bool>();
            // Key indices 1 to 14, the numbers of the game's input settings (0 is no input); the
            // saved format writes one bool per key in this order.
            for (int i = 1; i <= 14; ++i)
                inputs.Add(i, false);

            return inputs;
        }

        /// <summary>
        /// With frames at 0, 10 and 20, time 15 gives the frame at 10 and time -1 gives null.
        /// </summary>
        public ReplayFrame GetReplayFrame(double time)
        {
            var listHits = Frames.TakeWhile(x => x.AudioTime <= time).ToArray();
            return listHits.LastOrDefault();
        }
    }
}

/*
 * One replay sample: an audio time and the held state per key index.
 */
using System.Collections.Generic;

namespace NorlaRix.Common.Scores
{
    public class ReplayFrame
    {
        public double AudioTime;
        public Dictionary<int, bool> Inputs = new();

    }
}

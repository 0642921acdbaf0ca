/*
 * Tracks one key's last hit time and rates each hit by how soon it follows that key's previous
 * hit.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal class SingleKey
{
    private double _previousHitTime = -1;

    public double StrainValue(HitObject hitObject)
    {
        if (_previousHitTime == -1)
        {
            _previousHitTime = hitObject.StartTime;
            return 0;
        }

        // The first hit only records its time and returns 0. After that, a gap of 100 gives 0.5 +
        // 10/200 = 0.55.
        double val = 0.5 + 10 / (hitObject.StartTime - _previousHitTime + 100);

        _previousHitTime = hitObject.StartTime;
        return val;
    }
}

/*
 * Samples a Bézier curve of any degree at evenly spaced parameter steps, sums the chord lengths as
 * an approximate arc length, and maps a travelled distance to a point by walking those chords. The
 * constructor does all sampling, so later lookups only read the stored samples.
 */
using osuTK;

namespace NorlaRix.Game.UI.Elements.Particles;

public class BezierPath
{
  public IReadOnlyList<Vector2> Points { get; }
  public float TotalLength { get; private set; } = 0f;

  private readonly List<Vector2> _sampledPoints;

  public BezierPath(List<Vector2> controlPoints, int resolution = 100)
  {
    _sampledPoints = new List<Vector2>(resolution);
    Points = controlPoints.AsReadOnly();

    GeneratePath(controlPoints, resolution);
  }

  private void GeneratePath(List<Vector2> controlPoints, int resolution)
  {
    _sampledPoints.Clear();
    TotalLength = 0f;

    var previousPoint = controlPoints[0];

    // resolution + 1 samples are taken, from t = 0 through 1; the first equals controlPoints[0],
    // so it adds no length.
    for (var i = 0; i <= resolution; i++)
    {
      var t = (float)i / resolution;
      var point = EvaluateBezier(controlPoints, t);

      _sampledPoints.Add(point);

      TotalLength += Vector2.Distance(previousPoint, point);
      previousPoint = point;
    }
  }

  private Vector2 EvaluateBezier(List<Vector2> controlPoints, float t)
  {
    int n = controlPoints.Count - 1;
    var result = Vector2.Zero;

    for (var i = 0; i <= n; i++)
    {
      var binomial = BinomialCoefficient(n, i) * (float)Math.Pow(1 - t, n - i) * (float)Math.Pow(t, i);
      result += controlPoints[i] * binomial;
    }

    return result;
  }

  private int BinomialCoefficient(int n, int k)
  {
    if (k == 0 || k == n)
    {
      return 1;
    }

    int result = 1;
    // Multiplicative form: after step i the value is C(n, i+1), so each division is exact; for n =
    // 3 and k = 2 it goes 3, then 6 / 2 = 3.
    for (int i = 0; i < k; i++)
    {
      result *= (n - i);
      result /= (i + 1);
    }

    return result;
  }

  public Vector2 GetPointAtDistance(float distance)
  {
    if (distance <= 0f)
    {
      return _sampledPoints[0];
    }

    if (distance >= TotalLength)
    {
      return _sampledPoints[^1];
    }

    float accumulatedDistance = 0f;

    // Example: control points (0,0) and (100,0) at resolution 100 give chords of length 1;
    // distance 2.5 stops at i = 2 with t = 0.5 and returns (2.5, 0).
    for (var i = 0; i < _sampledPoints.Count - 1; i++)
    {
      float segmentLength = Vector2.Distance(_sampledPoints[i], _sampledPoints[i+1]);

      if (accumulatedDistance + segmentLength >= distance)
      {
        float remainingDistance = distance - accumulatedDistance;
        float t = remainingDistance / segmentLength;

        return Vector2.Lerp(_sampledPoints[i], _sampledPoints[i+1], t);
      }

      accumulatedDistance += segmentLength;
    }

    return _sampledPoints[^1];
  }
}

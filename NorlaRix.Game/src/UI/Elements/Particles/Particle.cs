/*
 * A drawable that travels along a shared BezierPath. Each Process call advances it by speed times
 * frame time and wraps it to the start past the path's end. It is also pushed sideways by a sine
 * wave whose frequency is randomised per particle.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Particles;

public class Particle : Container
{
  public float DistanceTraveled { get; set; }

  private BezierPath _path;
  private float _velocity;

  private float _randY;
  private float _randX;
  private float _randOscil;
  private Drawable _drawable;

  private Random _rand;

  public Particle(BezierPath bezierPath, Drawable drawable)
  {
    _path = bezierPath;
    _drawable = drawable;

    DistanceTraveled = 0;

    _randX = (float)GameBase.RNG.NextDouble();
    _randY = (float)GameBase.RNG.NextDouble();

    // The sine frequency falls in [0, 0.05), so with the 100 px amplitude one particle weaves
    // slowly while another stays almost on the path.
    _randOscil = (float)GameBase.RNG.NextDouble() * 0.05f;
  }

  [BackgroundDependencyLoader]
  private void Load()
  {
    AutoSizeAxes = Axes.Both;
    Child = _drawable;
  }

  public void Process(float speed)
  {
    DistanceTraveled += speed * (float)Clock.ElapsedFrameTime;

    // Wrapping resets the distance to 0, which drops any overshoot.
    if (DistanceTraveled > _path.TotalLength)
      DistanceTraveled = 0;

    var point = _path.GetPointAtDistance(DistanceTraveled);
    float r = (float)GameBase.RNG.NextDouble() * 2 - 1;

    _velocity = Math.Clamp(_velocity + r, -1, 1);

    float maxRadius = 100;
    float radius = (float)Math.Sin(DistanceTraveled * _randOscil) * maxRadius;

    Vector2 tangent = new Vector2(-point.Y, point.X); // Perpendicular direction
    Position = point + Vector2.Normalize(tangent) * radius;
  }
}

/*
 * Runs two particle effects in one container. The first is a steady stream of Particles spaced
 * evenly along a BezierPath, built at load and driven every frame. The second is short-lived
 * bursts that spawn drawables at a point, fling them outward and fade them. The stream's container
 * is attached or detached each frame from the BeatmapBackground setting, while bursts are queued
 * through Burst and processed in Update.
 */
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Particles;

public partial class ParticleEngine : Container
{
  public BezierPath Path { get; }

  public int Ppp { get; } // Pixels per particle

  public float Speed { get; }
  public bool TimeDependent { get; }

  public Container ParticlesContainer { get; } = new Container()
  {
    RelativeSizeAxes = Axes.Both
  };

  public Func<Drawable> DrawableGenerator { get; }

  private List<BurstParameters> Bursts { get; } = [];

  public ParticleEngine(BezierPath path, int ppp, float speed, bool timeDependent, Func<Drawable> drawableGenerator)
  {
    Path = path;
    Ppp = ppp;
    Speed = speed;
    TimeDependent = timeDependent;
    DrawableGenerator = drawableGenerator;
  }

  /// <summary>
  /// Leaves Path null, so Load builds no stream and only bursts are produced.
  /// </summary>
  public ParticleEngine(Func<Drawable> drawableGenerator, float speed, int ppp)
  {
    DrawableGenerator = drawableGenerator;
    Speed = speed;
    Ppp = ppp;
  }

  [BackgroundDependencyLoader]
  private void Load(AudioManager audio)
  {
    if (Path is null) return;
    AddInternal(ParticlesContainer);

    // One particle per Ppp units of length, each starting i * Ppp along the path: a 1000-long path
    // with Ppp 50 gives 20 particles 50 apart.
    for (var i = 0; i < Path.TotalLength / Ppp; i++)
    {
      var particle = new Particle(Path, DrawableGenerator.Invoke()) { DistanceTraveled = i * Ppp };
      float index = i + 1 / Path.TotalLength;

      // Speed grows with the particle's index and gains an extra term that shrinks as the value
      // from GetAdvancement grows.
      particle.OnUpdate += _ => particle.Process((index * (0.001f * Speed)) + ((1 - audio.GetAdvancement()) * 0.1f));
      ParticlesContainer.Add(particle);
    }
  }

  public class BurstParameters
  {
    public required Vector2 Position { get; init; }
    public required float Angle { get; init; }
    public required TimeSpan Duration { get; init; }
    private DateTime _until;

    /// <summary>
    /// Fixed on first read, so a burst's lifetime counts from the first Update after Burst rather
    /// than from its creation.
    /// </summary>
    public DateTime Until
    {
      get
      {
        if (_until == default)
          _until = DateTime.Now + Duration;

        return _until;
      }
    }

    public required float Intensity { get; init; }
    public required float Distance { get; init; }
    public required float Roughness { get; init; }
    public required float Persistence { get; init; }
  }

  public void Burst(BurstParameters parameters)
  {
    Bursts.Add(parameters);
  }

  [Resolved]
  private GameConfigManager GameConfigManager { get; set; } = null!;

  protected override void Update()
  {
    base.Update();

    bool beatmapBackgroundSetting = GameConfigManager.Get<bool>(MainSettings.BeatmapBackground);

    // Removed without disposal so the same container can be re-added when the setting turns back
    // on.
    if (Contains(ParticlesContainer) && !beatmapBackgroundSetting)
      Remove(ParticlesContainer, false);
    else if (!Contains(ParticlesContainer) && beatmapBackgroundSetting)
      AddInternal(ParticlesContainer);

    if (Alpha == 0) return;

    Bursts.RemoveAll(s => DateTime.Now > s.Until);

    foreach (BurstParameters burstParameter in Bursts)
    {
      // The spawn count per frame is frame time divided by Intensity and Ppp: 16 ms with Intensity
      // 2 and Ppp 4 runs j = 0 and 1, so a lower Intensity spawns more drawables.
      for (var j = 0; j < Clock.ElapsedFrameTime / burstParameter.Intensity / Ppp; j++)
      {
        var drawable = DrawableGenerator.Invoke();
        drawable.Position = burstParameter.Position;
        drawable.Rotation = GameBase.RNG.Next(360);

        float r = GameBase.RNG.NextSingle();
        // Spreads the angle by up to half of Roughness, in degrees, to either side; the same r
        // sets both how far a drawable flies and how long it takes, and the fade lasts three
        // quarters of that time.
        float randomizedAngle = (GameBase.RNG.NextSingle() - 0.5f) * burstParameter.Roughness;
        float angleRad = MathHelper.DegreesToRadians(burstParameter.Angle + randomizedAngle);
        Vector2 direction = new Vector2((float)Math.Cos(angleRad), (float)Math.Sin(angleRad));
        float distanceMultiplier = r * burstParameter.Distance;
        Vector2 targetOffsetPosition = direction * distanceMultiplier;

        AddInternal(drawable);

        drawable.MoveToOffset(targetOffsetPosition, r * burstParameter.Persistence, Easing.Out);
        drawable.FadeOut(r * (burstParameter.Persistence * 0.75f), Easing.None);
        // Expire removes the drawable once its move and fade transforms have finished.
        drawable.Expire();
      }
    }
  }
}

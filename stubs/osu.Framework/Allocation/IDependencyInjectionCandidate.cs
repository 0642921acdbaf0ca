// A stand-in for osu!framework: marks a plain class that receives [Resolved] members and [BackgroundDependencyLoader] calls through Inject.
namespace osu.Framework.Allocation
{
    public interface IDependencyInjectionCandidate
    {
    }
}

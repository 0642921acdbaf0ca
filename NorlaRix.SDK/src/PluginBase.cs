/*
 * Plugin base whose default OnEnable ignores the SDK and returns true.
 */
namespace NorlaRix.SDK
{
    public abstract class PluginBase
    {
        public virtual bool OnEnable(GameSdkBase sdk) => true;

        public virtual void OnDisable()
        {
        }
    }
}

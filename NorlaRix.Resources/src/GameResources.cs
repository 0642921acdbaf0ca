using System.Reflection;

namespace NorlaRix.Resources
{
    /// <summary>
    /// Static class for getting access to this resources assembly.
    /// </summary>
    public static class GameResources
    {
        public static Assembly ResourceAssembly
        {
            get
            {
                // Uses this type's own assembly, not the caller's, so embedded resources resolve
                // here.
                return typeof(GameResources).Assembly;
            }
        }
    }
}

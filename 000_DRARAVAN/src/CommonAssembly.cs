using System.Reflection;
using DRARAVAN.Reflection;

namespace DRARAVAN
{
    public static class CommonAssembly
    {
        /// <summary>
        /// Registers the calling assembly and this one, so their network messages are known.
        /// </summary>
        public static void Initalize()
        {
            ReflectionTools.RegisterAssembly(Assembly.GetCallingAssembly(),
                Assembly.GetExecutingAssembly());
        }
    }
}

using System.Reflection;
using DRARAVAN.Reflection;

namespace DRARAVAN.Avatars
{
    public static class AvatarsAssembly
    {
        
        /// <summary>
        /// Initalizes all DRARAVAN Components so they can benifit from one another
        /// </summary>
        public static void Initalize()
        {
            ReflectionTools.RegisterAssembly(Assembly.GetCallingAssembly(),
                Assembly.GetExecutingAssembly());
            CommonAssembly.Initalize();
        }
    }
}

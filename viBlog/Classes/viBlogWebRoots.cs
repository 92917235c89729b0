/*
 * Returns the relative images folder path, read from DataCache under "viBlog_ImagesRoot", and
 * caches the default value on a miss.
 */
using System.Web;
using telvatec.SmartEngine.Cache;

namespace viBlog.Classes
{
    public class viBlogWebRoots
    {
        public static string GetImagesRoot()
        {
            string path = (string)DataCache.GetCache("viBlog_ImagesRoot");
            if (path == null)
            {
                path = "viBlog/Images/";
                DataCache.SetCache("viBlog_ImagesRoot", path);
            }

            return path;
        }
    }
}

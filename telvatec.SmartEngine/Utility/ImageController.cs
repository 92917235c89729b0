using System;
using System.Web;

namespace telvatec.SmartEngine.Utility
{
    /// <summary>
    /// This class is used to manipulate images
    /// </summary>
    public class ImageController
    {
        /// <summary>
        /// This function update image urls in a string for accurate display
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ResolveImagesForDisplay(string data)
        {
            // Rewrites relative image-handler sources into paths that start at the site root.
            string root = Utility.WebRoots.GetWebRoot();

            // Only exact lowercase src attributes in double quotes are matched.
            string orgPath = "src=\"image.axd?picture=";
            string newPath = "src=\"" + root + "image.axd?picture=";
            
            // A null data argument throws.
            return data.Replace(orgPath, newPath);
        }
    }
}

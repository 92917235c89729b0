using System;
using System.Web;
using telvatec.SmartEngine.Utility;
using System.IO;

namespace telvatec.SmartEngine.HttpHandlers
{
    /// <summary>
    /// This class is used to serve content that is not served via the
    /// asp.net stack as images are not served any other way that simple files 
    /// for speed thus a special handler to do the job
    /// </summary>
    public class ImageHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            // Serves a file under the resources root named by the "picture" query value.
            if (!string.IsNullOrEmpty(context.Request.QueryString["picture"]))
            {
                string target = context.Request.QueryString["picture"];

                string base_res = WebRoots.GetResourcesRoot();
                try
                {
                    FileInfo file = new FileInfo(context.Server.MapPath(base_res) + target);

                    // Paths that resolve outside the resources root, such as ones using "..", end
                    // the request with no response body.
                    string resRoot = Path.GetFullPath(context.Server.MapPath(base_res));
                    if (!file.FullName.StartsWith(resRoot, StringComparison.OrdinalIgnoreCase))
                        return;

                    // A name with no dot gives index 0, so the whole name is used as the
                    // extension.
                    int ext_start = target.LastIndexOf(".") + 1;
                    string ext = target.Substring(ext_start).ToLower();

                    // Only "jpg" is mapped; any other extension becomes "image/" + ext, so "png"
                    // gives "image/png".
                    if (string.Compare(ext, "jpg") == 0)
                        context.Response.ContentType = "image/jpeg";
                    else
                        context.Response.ContentType = "image/" + ext;

                    // Any error, such as a missing file, leaves the response empty with a not-found
                    // status.
                    context.Response.TransmitFile(file.FullName);
                }
                catch { context.Response.StatusCode = 404; }
            }
        }
        #endregion
    }
}

/*
 * Renders one blog post for a page. The page sets Post and the ShowFullPost and ShowAds flags, and
 * the markup calls the helper methods. Those methods look up the description, comment count,
 * category links and tag links through the static controllers by Post.PostId. Post must be set
 * before any method is called, since each one reads Post.PostId.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using viBlog.Controllers;

namespace viBlog.Classes
{
    public class PostView : UserControl
    {

        #region Fields

        /// <summary>
        /// Defaults keep posts short and ads hidden until the page turns them on.
        /// </summary>
        private bool _ShowFullPost = false;
        private bool _ShowAds = false;
        private string _Ads;
        private Post _Post;
 
        #endregion

        #region Properties
         
         
        public bool ShowFullPost
        {
             
            get { return _ShowFullPost; }
             
            set { _ShowFullPost = value; }
        }
        
        
        public bool ShowAds
        {
             
            get { return _ShowAds; }
             
            set { _ShowAds = value; }
        }
        
        
        public string Ads
        {
             
            // Gated by ShowAds, so the stored ad markup is kept but not output while ads are off.
            get
            {
                if (_ShowAds)
                    return _Ads;

                return null;
            }
             
            set { _Ads = value; }
        }
         
        public Post Post
        {
             
            get { return _Post; }
             
            set { _Post = value; }
        }
        #endregion

        #region Methods

        
        /// <summary>
        /// Returns the full description only in full-post mode; list views get null and show
        /// nothing.
        /// </summary>
        public string Description()
        {
            if (_ShowFullPost)
                return PostController.GetPostDescription(Post.PostId);
            return null;
        }

        public int GetCommentsCount()
        {
            return CommentController.GetCommentsCount(Post.PostId);
        }

        /// <summary>
        /// Builds comma-separated category links, or null when there are none. The category name is
        /// escaped in the URL and encoded in the link text.
        /// </summary>
        public string GetCategories()
        {
            List<Category> categories = CategoryController.GetCategories(Post.PostId);

            if (categories.Count == 0)
                return null;

            string link = "<a href=\"{0}\" rel=\"category\">{1}</a>";

            List<string> links = new List<string>();
            foreach (Category category in categories)
            {
                links.Add(string.Format(link,
                    telvatec.SmartEngine.Utility.WebRoots.GetWebRoot() + "Blog/Category/" + Uri.EscapeDataString(category.Name ?? "") + ".aspx",
                    HttpUtility.HtmlEncode(category.Name)));
            }
            return string.Join(", ", links.ToArray());
        }

        /// <summary>
        /// Works like GetCategories but for tags. For tags "C#" and "web" it yields two links
        /// joined by ", ". The first link's href ends in "Blog/Tag/C%23.aspx" and its text is "C#".
        /// Returns null when the post has no tags.
        /// </summary>
        public string GetTags()
        {
            List<Tag> tags = TagController.GetTags(Post.PostId);

            if (tags.Count == 0)
                return null;

            string link = "<a href=\"{0}\" rel=\"tag\">{1}</a>";

            List<string> links = new List<string>();
            foreach (Tag tag in tags)
            {
                links.Add(string.Format(link,
                    telvatec.SmartEngine.Utility.WebRoots.GetWebRoot() + "Blog/Tag/" + Uri.EscapeDataString(tag.Name ?? "") + ".aspx",
                    HttpUtility.HtmlEncode(tag.Name)));
            }
            return string.Join(", ", links.ToArray());

        }

        #endregion
    }
}

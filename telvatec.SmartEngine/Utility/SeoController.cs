/*
 * Adds search-engine metadata to a Web Forms page: meta tags are appended to the page header's
 * controls, and the title is set directly on the page.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace telvatec.SmartEngine.Utility
{
    /// <summary>
    /// This class provides support for making the scripting engine
    /// more Search Engine Optimised
    /// </summary>
    public class SeoController
    {
        public enum MetaTags
        {
            description,
            author,
            keywords
        }

        public static void AddMetaTag(System.Web.UI.Page WebPage, MetaTags tag, string value)
        {
            // An enum value's name is never empty, so only a null or empty value skips the tag.
            if (string.IsNullOrEmpty(tag.ToString()) || string.IsNullOrEmpty(value)) return;

            HtmlMeta meta = new HtmlMeta();
            meta.Name = tag.ToString();
            meta.Content = value;

            // Each call appends a new tag, so repeating a call gives duplicate tags.
            WebPage.Header.Controls.Add(meta);
        }

        /// <summary>
        /// Accepts any name, for tags outside the enum.
        /// </summary>
        public static void AddMetaTag(System.Web.UI.Page WebPage, string name, string value)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value)) return;

            HtmlMeta meta = new HtmlMeta();
            meta.Name = name;
            meta.Content = value;

            WebPage.Header.Controls.Add(meta);
        }

        public static void AddPageTitle(System.Web.UI.Page WebPage, string Title)
        {
            WebPage.Title = Title;
        }
    }
}

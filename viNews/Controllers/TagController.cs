#region "references"
using System;
using System.Collections.Generic;
using System.Data;
using viNews.Classes;
using viNews.Providers;
using telvatec.SmartEngine.Cache;
#endregion // references

namespace viNews.Controllers
{
    /// <summary>
    /// Tag Controller
    /// <para>Keeps the list of all tags under one cache key that starts with the "news" marker</para>
    /// </summary>
    public class TagController
    {
        private const string KEY_ALL_TAGS = "newsTags";

        /// <summary>
        /// Get List of all Tags
        /// </summary>
        public static List<Tag> GetTags()
        {
            List<Tag> tags = (List<Tag>)DataCache.GetCache(KEY_ALL_TAGS);
            if (tags == null)
            {
                tags = new List<Tag>();
                using (IDataReader dr = viNewsDataProvider.Provider.GetTags())
                {
                    while (dr.Read())
                    {
                        Tag tag = new Tag();
                        if (dr["TagId"] != DBNull.Value) tag.TagId = (int)dr["TagId"];
                        if (dr["Name"] != DBNull.Value) tag.Name = (string)dr["Name"];
                        tags.Add(tag);
                    }
                }
                DataCache.SetCache(KEY_ALL_TAGS, tags);
            }
            return tags;
        }
    }
}

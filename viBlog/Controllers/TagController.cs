/*
 * Serves tags the same way CategoryController serves categories. Cached lists under keys starting
 * with "viBlogtags" are loaded from viBlogDataProvider on a miss and mapped by FillTags,
 * FillTagCount and ActualRead. Name and id lookups scan the cached full list. Every write calls
 * the provider and then clears the "viBlogtags" entries. Linking or unlinking a tag and a post
 * also clears "post" entries.
 */
using System;
using System.Collections.Generic;
using viBlog.Providers;
using viBlog.Classes;
using System.Data;
using telvatec.SmartEngine.Cache;

namespace viBlog.Controllers
{
    public class TagController
    {
        
        public static List<Tag> GetTags()
        {
            List<Tag> results = DataCache.GetCache("viBlogtags") as List<Tag>;

            if (results == null)
            {
                results = FillTags(viBlogDataProvider.Provider.GetTags());
                DataCache.SetCache("viBlogtags", results);
            }
            return results;
        }

        
        public static Tag GetTag(string TagName)
        {
            // Lowered once outside the predicate, so "CSharp" matches a tag stored as "csharp".
            // Returns null when none matches.
            string TagNameLowered = TagName.ToLower();
            return GetTags().Find(p=> p.Name.ToLower()==TagNameLowered);
        }

        
        public static Tag GetTag(int tagid)
        {
            // Scans the cached full list; null for an unknown id.
            return GetTags().Find(p => p.TagId == tagid);
        }

        
        public static List<Tag> GetTags(int PostId)
        {
            // One entry per post, e.g. "viBlogtags_7". PostView reads these to build tag links.
            string key = string.Format("viBlogtags_{0}", PostId);

            List<Tag> results = DataCache.GetCache(key) as List<Tag>;

            if (results == null)
            {
                results = FillTags(viBlogDataProvider.Provider.GetTags(PostId));
                DataCache.SetCache(key, results);
            }
            return results;
        }

        
        /// <summary>
        /// Unlike the category counts, the whole list is returned and callers pick rows by DataId.
        /// </summary>
        public static List<DataCount> GetTagCount()
        {
            List<DataCount> results = DataCache.GetCache("viBlogtagsCount") as List<DataCount>;

            if (results == null)
            {
                results = FillTagCount(viBlogDataProvider.Provider.GetTagCount());
                DataCache.SetCache("viBlogtagsCount", results);
            }
            return results;
        }

        
        /// <summary>
        /// Clears all tag caches, including the counts list, because "viBlogtagsCount" also starts
        /// with the prefix, and PostController's post lists and counts by tag.
        /// </summary>
        public static void InsertTag(int TagId, int PostId)
        {
            viBlogDataProvider.Provider.InsertTag(TagId, PostId);
            
            DataCache.DeleteCacheMultiple("viBlogtags");
            DataCache.DeleteCacheMultiple("post");
        }

         
        public static void RemoveTag(int TagId, int PostId)
        {
            viBlogDataProvider.Provider.RemoveTag(TagId, PostId);
            
            DataCache.DeleteCacheMultiple("viBlogtags");
            DataCache.DeleteCacheMultiple("post");
        }

        
        /// <summary>
        /// Only the name is sent; TagId on the argument is not read.
        /// </summary>
        public static void AddTag(Tag tag)
        {
            viBlogDataProvider.Provider.AddTag(tag.Name);
            
            DataCache.DeleteCacheMultiple("viBlogtags");
        }

        public static void DeleteTag(int TagId)
        {
            viBlogDataProvider.Provider.DeleteTag(TagId);
            
            DataCache.DeleteCacheMultiple("viBlogtags");
        }

        
        
        
        private static List<DataCount> FillTagCount(IDataReader dr)
        {
            List<DataCount> results = new List<DataCount>();
            using (dr)
            {
                while (dr.Read())
                {
                    results.Add(ActualReadTagsCount(dr));
                }
                return results;
            }
        }

        private static DataCount ActualReadTagsCount(IDataReader dr)
        {
            DataCount c = new DataCount();
            if (dr["DataId"] != DBNull.Value)
                c.DataId = (int)dr["DataId"];
            if (dr["Count"] != DBNull.Value)
                c.Count = (int)dr["Count"];
            return c;
        }

        
        /// <summary>
        /// Returns the first row mapped to a Tag, or null if there is none. Returning inside the
        /// using still disposes the reader.
        /// </summary>
        private static Tag FillTag(IDataReader dr)
        {
            using (dr)
            {
                while (dr.Read())
                {
                    return ActualRead(dr); 
                }
                return null;
            }
        }

        
        private static List<Tag> FillTags(IDataReader dr)
        {
            List<Tag> results = new List<Tag>();
            using (dr)
            {
                while (dr.Read())
                {
                    results.Add(ActualRead(dr));
                }
                return results;
            }
        }

        
        /// <summary>
        /// NULL columns leave TagId at 0 and Name at null.
        /// </summary>
        private static Tag ActualRead(IDataReader dr)
        {
            Tag t = new Tag();
            if (dr["TagId"] != DBNull.Value)
                t.TagId = (int)dr["TagId"];
            if (dr["Name"] != DBNull.Value)
                t.Name = (string)dr["Name"];
            return t;
        }
    }
}

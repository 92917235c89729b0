/*
 * Serves categories with a cache-aside pattern. Each getter tries a DataCache key and, on a miss,
 * reads rows from viBlogDataProvider, maps them through FillCategories and ActualRead, and stores
 * the list. Lookups by id or name scan the cached full list instead of querying again. Writes call
 * the provider first and then clear the "viBlogCategor" cache entries. Linking or unlinking a post
 * also clears "post" entries, so the next read reloads from the data store.
 */
using System;
using System.Collections.Generic;
using viBlog.Providers;
using viBlog.Classes;
using System.Data;
using telvatec.SmartEngine.Cache;

namespace viBlog.Controllers
{
    public class CategoryController
    {
        
        public static List<Category> GetCategories()
        {
            List<Category> results = DataCache.GetCache("viBlogCategories") as List<Category>;

            if (results == null)
            {
                results = FillCategories(viBlogDataProvider.Provider.GetCategories());
                DataCache.SetCache("viBlogCategories", results);
            }
            return results;
        }

        
        public static bool CategoryNameExist(string name)
        {
            // Exact, case-sensitive match, unlike GetCategory(string), which lowercases both
            // sides.
            return GetCategories().Exists(p => p.Name == name);
        }

        
        /// <summary>
        /// Each post gets its own entry, e.g. "viBlogCategories_7", and the name shares the prefix
        /// that writes clear.
        /// </summary>
        public static List<Category> GetCategories(int PostId)
        {
            string key = string.Format("viBlogCategories_{0}", PostId);

            List<Category> results = DataCache.GetCache(key) as List<Category>;

            if (results == null)
            {
                results = FillCategories(viBlogDataProvider.Provider.GetCategories(PostId));
                DataCache.SetCache(key, results);
            }
            return results;
        }
        /// <summary>
        /// {0} is the category id. This per-category entry is filled from the full list, not from a
        /// separate query.
        /// </summary>
        private const string KEY_CATEGORY = "viBlogCategory_{0}";

        public static Category GetCategory(int CategoryId)
        {
            string key = string.Format(KEY_CATEGORY, CategoryId);

            Category res = DataCache.GetCache(key) as Category;
            if (res == null)
            {
                // Searches the cached full list; returns null when no category has that id.
                res = GetCategories().Find(p => p.CategoryId == CategoryId);
                DataCache.SetCache(key, res);
            }
            return res;
        }

        private const string KEY_CATEGORY_POSTS_COUNT = "viblogCategoryPostsCount";

        public static int GetCategoryPostsCount(int CategoryId)
        {

            // Categories with no counts row report 0.
            DataCount cc = CategoryPostsCount().Find(p => p.DataId == CategoryId);

            if (cc != null)
                return cc.Count;
            return 0;
        }

        private static List<DataCount> CategoryPostsCount()
        {
            
            // Format with no arguments returns the constant as is.
            string key = string.Format(KEY_CATEGORY_POSTS_COUNT);
            List<DataCount> res = DataCache.GetCache(key) as List<DataCount>;
            if (res == null)
            {
                res = FillCategoryPostsCount(viBlogDataProvider.Provider.GetCategoryPostsCount());
                DataCache.SetCache(key, res);
            }
            return res;
        }

        
        public static Category GetCategory(string CategoryName)
        {
            // Lowercases both names, so "News" finds a category stored as "news". Returns null
            // when none matches.
            return GetCategories().Find(p => p.Name.ToLower() == CategoryName.ToLower());
        }

        
        public static void InsertCategory(int CategoryId, int PostId)
        {
            viBlogDataProvider.Provider.InsertCategory(CategoryId, PostId);

            // Clears every category key, including the per-post lists that PostView uses for
            // links, and PostController's post lists and counts by category.
            DataCache.DeleteCacheMultiple("viBlogCategor");
            DataCache.DeleteCacheMultiple("post");
        }

        
        public static void RemoveCategory(int CategoryId, int PostId)
        {
            viBlogDataProvider.Provider.RemoveCategory(CategoryId, PostId);
            DataCache.DeleteCacheMultiple("viBlogCategor");
            DataCache.DeleteCacheMultiple("post");
        }

        
        /// <summary>
        /// Only the name is sent; CategoryId on the argument is not read.
        /// </summary>
        public static void AddCategory(Category category)
        {
            viBlogDataProvider.Provider.AddCategory(category.Name);
            DataCache.DeleteCacheMultiple("viBlogCategor");
        }

        
        public static void UpdateCategory(Category category)
        {
            viBlogDataProvider.Provider.UpdateCategory(category.CategoryId, category.Name);
            DataCache.DeleteCacheMultiple("viBlogCategor");
        }

        
        public static void DeleteCategory(Category category)
        {
            viBlogDataProvider.Provider.DeleteCategory(category.CategoryId);
            DataCache.DeleteCacheMultiple("viBlogCategor");
        }

        
        
        private static List<DataCount> FillCategoryPostsCount(IDataReader dr)
        {
            List<DataCount> results = new List<DataCount>();
            // The using disposes the reader passed in, so the caller hands it over and must not
            // use it afterwards.
            using (dr)
            {
                while (dr.Read())
                {
                    results.Add(ActualReadCategoryPostsCount(dr));
                }
                return results;
            }
        }

        private static DataCount ActualReadCategoryPostsCount(IDataReader dr)
        {
            DataCount c = new DataCount();
            // NULL columns leave the fields at their defaults.
            if (dr["DataId"] != DBNull.Value)
                c.DataId = (int)dr["DataId"];
            if (dr["Count"] != DBNull.Value)
                c.Count = (int)dr["Count"];
            return c;
        }

        
        private static List<Category> FillCategories(IDataReader dr)
        {
            List<Category> results = new List<Category>();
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
        /// Maps one row; a NULL column leaves that property at its default.
        /// </summary>
        private static Category ActualRead(IDataReader dr)
        {
            Category c = new Category();
            if (dr["CategoryId"] != DBNull.Value)
                c.CategoryId = (int)dr["CategoryId"];
            if (dr["Name"] != DBNull.Value)
                c.Name = (string)dr["Name"];
            return c;
        }
    }
}

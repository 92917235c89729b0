/*
 * Reads and changes forum categories through the shared data provider and keeps the full list in
 * the cache. GetCategories loads all rows once and caches the list. GetCategory searches that
 * cached list, so a lookup never queries by id. Each change goes to the provider first and then
 * clears cache entries by a string that begins the list key, so the next read reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using viForum.Classes;
using viForum.Providers;
using telvatec.SmartEngine.Cache;

namespace viForum.Controllers
{
    public class CategoryController
    {
        private const string KEY_ALL_CATEGORIES = "vf_categories";

        //methods
        public static void AddCategory(Category category)
        {
            viForumDataProvider.Provider.AddCategory(category.Title);
            // "vf_cate" is the start of KEY_ALL_CATEGORIES, which ties this clear to the cached
            // list; the same call follows update and delete.
            DataCache.DeleteCacheMultiple("vf_cate");
        }

        public static void UpdateCategory(Category category)
        {
            viForumDataProvider.Provider.UpdateCategory(category.CategoryId, category.Title);
            DataCache.DeleteCacheMultiple("vf_cate");
        }

        public static void DeleteCategory(Category category)
        {
            viForumDataProvider.Provider.DeleteCategory(category.CategoryId);
            DataCache.DeleteCacheMultiple("vf_cate");
        }

        public static List<Category> GetCategories()
        {
            List<Category> categories = (List<Category>)DataCache.GetCache(KEY_ALL_CATEGORIES);

            if (categories == null)
            {
                categories = FillCategories(viForumDataProvider.Provider.GetCategories());
                DataCache.SetCache(KEY_ALL_CATEGORIES, categories);
            }
            return categories;
        }

        public static Category GetCategory(int CategoryId)
        {
            // Returns null when no category has that id; the list is loaded first if it is not
            // cached.
            return GetCategories().Find(delegate(Category p) { return p.CategoryId == CategoryId; });
        }

        #region Data Filling

        private static List<Category> FillCategories(IDataReader dr)
        {
            List<Category> categories = new List<Category>();
            using (dr)
            {
                while (dr.Read())
                {
                    categories.Add(ActualRead(dr));
                }
            }
            return categories;
        }
        private static Category ActualRead(IDataReader dr)
        {
            Category category = new Category();
            // A DBNull column leaves the default, 0 for the id or null for the title.
            if (dr["CategoryId"] != DBNull.Value) category.CategoryId = (int)dr["CategoryId"];
            if (dr["Title"] != DBNull.Value) category.Title = (string)dr["Title"];
            return category;
        }

        #endregion
    }
}

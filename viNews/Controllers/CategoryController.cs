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
    /// Category Controller
    /// <para>Reads categories from the data provider and keeps the whole list under one cache
    /// key, which starts with the "news" marker, so news writes clear it too</para>
    /// </summary>
    public class CategoryController
    {
        private const string KEY_ALL_CATEGORIES = "newsCategories";

        #region "public methods"
        /// <summary>
        /// Get Category based on CategoryId; null when there is none
        /// </summary>
        public static Category GetCategory(int CategoryId)
        {
            return GetCategories().Find(p => p.CategoryId == CategoryId);
        }

        /// <summary>
        /// Get Category by name, ignoring case, among the children of ParentId (0 for top
        /// categories)
        /// </summary>
        public static Category GetCategory(string Name, int ParentId)
        {
            string name = Name.ToLower();
            return GetCategories().Find(p => p.ParentId == ParentId && p.Name != null && p.Name.ToLower() == name);
        }

        /// <summary>
        /// Get the parent id of a category; 0 for a top category
        /// </summary>
        public static int GetParentCategoryId(int CategoryId)
        {
            Category category = GetCategory(CategoryId);
            if (category == null)
                return 0;
            return category.ParentId;
        }
        #endregion // public methods

        #region "private methods"
        private static List<Category> GetCategories()
        {
            List<Category> categories = (List<Category>)DataCache.GetCache(KEY_ALL_CATEGORIES);
            if (categories == null)
            {
                categories = FillCategories(viNewsDataProvider.Provider.GetCategories());
                DataCache.SetCache(KEY_ALL_CATEGORIES, categories);
            }
            return categories;
        }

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
            if (dr["CategoryId"] != DBNull.Value) category.CategoryId = (int)dr["CategoryId"];
            if (dr["Name"] != DBNull.Value) category.Name = (string)dr["Name"];
            if (dr["ParentId"] != DBNull.Value) category.ParentId = (int)dr["ParentId"];
            if (dr["PageId"] != DBNull.Value) category.PageId = (int)dr["PageId"];
            if (dr["ContentPageId"] != DBNull.Value) category.ContentPageId = (int)dr["ContentPageId"];
            return category;
        }
        #endregion // private methods
    }
}

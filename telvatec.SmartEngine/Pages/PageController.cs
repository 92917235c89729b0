/*
 * Keeps every page in one cached list that is loaded from the data provider on the first read.
 * Lookups by id or name scan that list. Add, update and delete go straight to the provider and
 * then clear all keys starting with "page", which removes the "pages" list, so the next read
 * reloads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;
using telvatec.SmartEngine.Repository;

namespace telvatec.SmartEngine.Pages
{
    public class PageController
    {
       

        #region CRUD Methods
        public static int AddPage(PageInfo Page)
        {
            int PageId = 0;
            // The new id is read from the first column; it stays 0 when no row or only nulls come
            // back.
            using (IDataReader dr = SmartEngineDataProvider.Provider.AddPage(Page.Name, Page.Title))
            {
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value)
                        PageId = (int)dr[0];
                }
            }

            DataCache.DeleteCacheMultiple("page");

            return PageId;
        }
        public static void DeletePage(PageInfo Page)
        {
            SmartEngineDataProvider.Provider.DeletePage(Page.PageId);

            // reset cache management only when needed
            DataCache.DeleteCacheMultiple("page");
        }
        public static void UpdatePage(PageInfo Page)
        {
            SmartEngineDataProvider.Provider.UpdatePage(Page.PageId, Page.Name, Page.Title);

            // reset cache management only when needed
            DataCache.DeleteCacheMultiple("page");
        } 
        #endregion


        #region Public Methods
        public static PageInfo GetPage(int PageId)
        {
            // Returns null when no page has this id.
            return GetPages().Find(delegate(PageInfo p) { return p.PageId == PageId; });
        }

        public static PageInfo GetPage(string Name)
        {
            string name = Name.ToLower();
            // The name match ignores case; for example "About" finds a page stored as "about".
            return GetPages().Find(delegate(PageInfo p) { return p.Name.ToLower() == name; });
        }

        public static List<PageInfo> GetPages()
        {
            string key = "pages";
            List<PageInfo> internalPages = (List<PageInfo>)DataCache.GetCache(key);
            if (internalPages == null)
            {
                IDataReader reader = SmartEngineDataProvider.Provider.GetPages();
                internalPages = FillPages(reader);
                // The list is kept for 30 minutes after its last read, unless a change clears it
                // first.
                DataCache.SetCache(key, internalPages, new TimeSpan(0, 30, 0));
            }
            return internalPages;
        }


        #endregion
        private static List<PageInfo> FillPages(IDataReader dr)
        {
            List<PageInfo> list = new List<PageInfo>();
            using (dr)
            {
                while (dr.Read())
                {
                    list.Add(ActualRead(dr));
                }
            }
            return list;
        }
        /// <summary>
        /// A NULL column leaves PageId at 0 or Name and Title at null.
        /// </summary>
        private static PageInfo ActualRead(IDataReader dr)
        {
            PageInfo current = new PageInfo();

            if (dr["PageId"] != DBNull.Value) current.PageId = (int)dr["PageId"];
            if (dr["Name"] != DBNull.Value) current.Name = (string)dr["Name"];
            if (dr["Title"] != DBNull.Value) current.Title = (string)dr["Title"];

            return current;
        }
    }
}

/*
 * Wraps the application cache of the current request's HttpContext in static helpers that read,
 * store and remove entries by string key. The controllers and path helpers in this code keep their
 * lists, types and strings through these calls. Prefix removal lets a data change clear a whole
 * family of keys at once.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace telvatec.SmartEngine.Cache
{
    public class DataCache
    {
        public static object GetCache(string key)
        {
            return HttpContext.Current.Cache[key];
        }

        public static void SetCache(string key, object value)
        {
            // Null values are never stored, so a lookup that found nothing is not remembered and
            // the next GetCache for that key returns null again.
            if (value == null)
                return;
            HttpContext.Current.Cache.Insert(key, value);
        }
        
        public static void SetCache(string key, object value, TimeSpan slidingExpiration)
        {
            if (value == null)
                return;
            HttpContext.Current.Cache.Insert(key, value, null,
                                             System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration);
        
        }


        /// <summary>
        /// Only string values are accepted here; the dependency and both expiry values are passed
        /// to Cache.Insert unchanged.
        /// </summary>
        public static void SetCache(string key, string value, System.Web.Caching.CacheDependency dependencies, System.DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            if (value == null)
                return;
            HttpContext.Current.Cache.Insert(key, value, dependencies,
                                             absoluteExpiration, slidingExpiration);
        }


        public static void DeleteCache(string key)
        {
            HttpContext.Current.Cache.Remove(key);
        }

       /// <summary>
       /// Matching is case-insensitive on the start of the key; for example exp "page" removes
       /// "pages" and "Page_3" but not "telvatec_pages".
       /// </summary>
       public static void DeleteCacheMultiple(string exp)
        {
           System.Collections.IDictionaryEnumerator CacheEnum = HttpContext.Current.Cache.GetEnumerator();

           while (CacheEnum.MoveNext())
           {
               if (CacheEnum.Key.ToString().ToLower().StartsWith(exp.ToLower()))
                DeleteCache(CacheEnum.Key.ToString());
           }            
        }



    }
}

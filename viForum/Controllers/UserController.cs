/*
 * Reads and changes forum users through the shared data provider, caching each user under
 * "vf_user_" followed by the name. Add, update and delete write to the provider first and then
 * clear entries by "vf_user", the start of that key.
 */
using System;
using System.Data;
using viForum.Providers;
using viForum.Classes;
using telvatec.SmartEngine.Cache;

namespace viForum.Controllers
{
    public class UserController
    {
        private const string KEY_USER = "vf_user_{0}";

        /// <summary>
        /// Has the (sender, EventArgs) shape of an event handler. The sender must be the user name
        /// string or the cast throws, and nothing is deleted when the lookup finds no user.
        /// </summary>
        public static void DeleteUser(object UserName, EventArgs e)
        {
            User user = GetUser((string)UserName);
            if (user != null) DeleteUser(user);
        }
        public static User GetUser(string UserName)
        {
            string cacheKey = string.Format(KEY_USER, UserName);
            User user = (User)DataCache.GetCache(cacheKey);
            if (user == null)
            {
                // FillUser reads only the first row and returns null when there is none.
                user = FillUser(viForumDataProvider.Provider.GetUser(UserName));
                DataCache.SetCache(cacheKey, user);
            }
            return user;
        }

        private static User FillUser(IDataReader dr)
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


        private static User ActualRead(IDataReader dr)
        {
            User user = new User();
            if (dr["UserName"] != DBNull.Value) user.UserName = (string)dr["UserName"];
            if (dr["PostsCount"] != DBNull.Value) user.PostsCount = (int)dr["PostsCount"];
            return user;
        }

        public static void AddUser(User user)
        {
            viForumDataProvider.Provider.AddUser(user.UserName, user.PostsCount);
            DataCache.DeleteCacheMultiple("vf_user");
        }

        public static void DeleteUser(User user)
        {
            viForumDataProvider.Provider.DeleteUser(user.UserName);
            DataCache.DeleteCacheMultiple("vf_user");
        }

        public static void UpdateUser(User user)
        {
            viForumDataProvider.Provider.UpdateUser(user.UserName, user.PostsCount);
            DataCache.DeleteCacheMultiple("vf_user");
        }
    }
}

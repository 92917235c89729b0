using System;
using System.Web.Compilation;
using System.Web.Configuration;
using telvatec.SmartEngine.Cache;

namespace telvatec.SmartEngine.Providers
{
    /// <summary>
    /// Loads and Manage the current data provider
    /// </summary>
    public class ProviderController
    {
        /// <summary>
        /// One cached Type per namespace, for example "providerType_telvatec.SmartEngine".
        /// </summary>
        public const string KEY_PROVIDER_TYPE = "providerType_{0}";
        public const string KEY_CONNECTION_STRING = "providerConnectionString";


        /// <summary>
        /// Creates the instance to the data provider
        /// </summary>
        /// <param name="ProviderType">Type of the provider</param>
        /// <param name="ProviderNamespace">Namespace of the provider</param>
        /// <returns>Intance to the data provider</returns>
        public static object Create(string ProviderType, string ProviderNamespace)
        {


            // The cache key ignores ProviderType, so two provider kinds in one namespace share a
            // single cached type.
            string key = string.Format(KEY_PROVIDER_TYPE, ProviderNamespace);

            Type myType = (Type)DataCache.GetCache(key);


            if (myType == null)
            {
                ProviderSection pConfig = (ProviderSection)System.Web.Configuration.WebConfigurationManager.GetWebApplicationSection("telvatec/" + ProviderType);

                string typename = ProviderNamespace + "." + pConfig.DefaultProvider;
                // The type name is namespace plus the configured class, for example
                // "telvatec.SmartEngine.SqlDataProvider"; the lookup is case-insensitive and
                // returns null on failure.
                myType = BuildManager.GetType(typename, false, true);
                // SetCache skips nulls, so a failed lookup is retried on every call.
                DataCache.SetCache(key, myType);
            }
            // A new instance is made on every call; only the Type is cached.
            return Activator.CreateInstance(myType);

        }

        /// <summary>
        /// Return the main connection string to the data provider
        /// </summary>
        /// <param name="ProviderType">Type of the provider</param>
        /// <returns>Return the main connection string to the data provider</returns>
        public static string GetConnectionString(string ProviderType)
        {
            // One key for all provider types; the "telvatecDatabase" connection string is always
            // the one used.
            string key = KEY_CONNECTION_STRING;
            string ConnectionString = (string)DataCache.GetCache(key);

            if (string.IsNullOrEmpty(ConnectionString))
            {
                ConnectionString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["telvatecDatabase"].ConnectionString;
                DataCache.SetCache(key, ConnectionString);
            }
            return ConnectionString;

        }

    }
}

/*
 * Configuration section that names the data provider class to load. ProviderController joins the
 * namespace and DefaultProvider to get the type name. The value must be at least one character and
 * is "SqlDataProvider" when not set.
 */
using System.Configuration;

namespace telvatec.SmartEngine.Providers
{
    public  class ProviderSection : ConfigurationSection
    { 
             [ConfigurationProperty("providers")]
            public ProviderSettingsCollection Providers
            {
                get { return (ProviderSettingsCollection)this["providers"]; }
            }


            [StringValidator(MinLength = 1), ConfigurationProperty("defaultProvider", DefaultValue = "SqlDataProvider")]
            public string DefaultProvider
            {
                get { return (string)this["defaultProvider"]; }
                set { this["defaultProvider"] = value; }
            }

    }
}

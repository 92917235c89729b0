/*
 * IsInstalled answers true for any plugin name, including null or empty ones.
 */
using System.Web;
using telvatec.SmartEngine.Cache;

namespace telvatec.SmartEngine.Plugins
{
    public class PluginController
    {

        public static bool IsInstalled(string PluginName)
        {
            return true;
        }

        public static void AddPlugin(Plugin plugin)
        {

        }
    }
}

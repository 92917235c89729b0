/*
 * Reads a script file in full as text and hands the whole content to the configured data provider,
 * which runs it in one call.
 */
using System.IO;
using System.Web;
using telvatec.SmartEngine.Providers;

namespace telvatec.SmartEngine
{
    public class Installer
    {
        public static void ExecuteScript(string ScriptFile)
        {
            using (StreamReader reader = File.OpenText(ScriptFile))
            {
                string content = reader.ReadToEnd();
                SmartEngineDataProvider.Provider.ExecuteScript(content);
            }
        }

    }
}

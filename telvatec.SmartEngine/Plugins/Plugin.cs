/*
 * Plain data holder for a plugin's id, name, description and URL separator, with each property a
 * direct get and set on its backing field and no checks on the values.
 */
namespace telvatec.SmartEngine.Plugins
{
    public class Plugin
    {
        private int _PluginId;
        private string _Name;
        private string _Description;
        private string _UrlSeparator;

        public int PluginId
        {
            get { return _PluginId; }
            set { _PluginId = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string UrlSeparator
        {
            get { return _UrlSeparator; }
            set { _UrlSeparator = value; }
        }

    }
}

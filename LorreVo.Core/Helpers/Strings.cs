/*
 * A lazily created single instance whose indexer looks up a string resource by key through the
 * Resources manager; an unknown key yields null.
 */
using System.Resources;

namespace LorreVo.Core.Helpers
{
    public class Strings
    {
        private static Strings _default;

        private Strings()
        {
        }

        public static Strings Default => _default ?? (_default = new Strings());

        public string this[string key] => Resources.ResourceManager.GetString(key);
    }
}

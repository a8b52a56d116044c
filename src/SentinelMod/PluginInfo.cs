/*
 * Constant identity strings passed to the BepInPlugin attribute; GUID and name share one value.
 */
namespace SentinelMod
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "SentinelMod";
        public const string PLUGIN_NAME = "SentinelMod";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}

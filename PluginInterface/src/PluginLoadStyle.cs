/*
 * Load styles for add-ons; Automatic, value zero, is the only one.
 */
using Rendering;

namespace PluginInterface
{
    public enum PluginLoadStyle { Automatic = 0 }
}

// Stand-in for Weikio.PluginFramework.Abstractions (not served on NuGet): the plug-in catalog the portal hands to its modules.
namespace Weikio.PluginFramework.Abstractions
{
    public interface IPluginCatalog
    {
    }

    public class PluginCatalog : IPluginCatalog
    {
    }
}

// Replaces the portal's SERP.Framework, PortalModules.Base, PortalMVC and Identity libraries; IPortalSettingService is a plain stand-in.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using SERP.Framework.Common;
using SERP.Framework.Entities;
using SERP.PortalModules.Base.Business;
using Weikio.PluginFramework.Abstractions;

namespace SERP.Framework.Common
{
    public class TenantSettings
    {
        public Guid ApplicationId { get; set; }
    }

    public static class MapExtensions
    {
        public static TDest AutoMap<TSource, TDest>(this TSource source) where TDest : new()
        {
            var dest = new TDest();
            foreach (var property in typeof(TSource).GetProperties())
            {
                typeof(TDest).GetProperty(property.Name)?.SetValue(dest, property.GetValue(source));
            }
            return dest;
        }
    }
}

namespace SERP.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            public static readonly Guid InternalSystemUserId = Guid.Empty;
        }
    }
}

namespace SERP.Framework.Entities
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}

namespace SERP.Framework.Entities.Enums
{
    public enum StatusEnum
    {
        Published
    }
}

namespace SERP.Framework.Entities.Metadata
{
    public class MetadataValue
    {
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
        public Enums.MetafieldTypeEnum FieldType { get; set; }
    }
}

namespace SERP.Framework.Entities.Metadata.Enums
{
    public enum MetafieldTypeEnum
    {
        Text
    }
}

namespace SERP.Framework.MvcModules
{
    public class ModuleViewModel
    {
        public string Title { get; set; }
    }

    public abstract class BaseModuleComponent : ViewComponent
    {
        protected BaseModuleComponent(IServiceProvider serviceProvider, IPluginCatalog pluginCatalog, IPortalSettingService portalSettingService, TenantSettings tenantSetting)
        {
        }

        public abstract Task<IViewComponentResult> InvokeAsync(string moduleViewModel);

        protected Task<ModuleViewModel> Process(string moduleViewModel) =>
            Task.FromResult(JsonSerializer.Deserialize<ModuleViewModel>(moduleViewModel, JsonSerializerOptions.Web));
    }

    public static class ViewComponentExtensions
    {
        public static string GetViewPath(this ViewComponent component, ModuleViewModel module, string moduleName, string viewName) =>
            $"~/Views/{moduleName}/{viewName}";
    }
}

namespace SERP.PortalModules.Base.Business
{
    public interface IPortalSettingService
    {
    }

    public class PortalSettingService : IPortalSettingService
    {
    }
}

namespace SERP.PortalMVC.Controller
{
    public class BaseMvcController : Microsoft.AspNetCore.Mvc.Controller
    {
        private readonly TenantSettings _tenantSetting;

        public BaseMvcController(TenantSettings tenantSetting)
        {
            _tenantSetting = tenantSetting;
        }

        protected Guid GetApplicationId() => _tenantSetting.ApplicationId;
    }
}

namespace SERP.Identity.Common
{
    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId, string userName) => new RequestUser { UserId = userId };
    }
}

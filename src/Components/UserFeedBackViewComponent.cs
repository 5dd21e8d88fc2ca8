/*
 * Renders the feedback form module. The base component's Process call turns the incoming module
 * view model string into a module, which is mapped onto the feedback view model and shown with the
 * module's UserFeedBack view.
 */
using Microsoft.AspNetCore.Mvc;
using S_ERP.PortalModules.UserFeedBack.Models;
using SERP.Framework.Common;
using SERP.Framework.MvcModules;
using Weikio.PluginFramework.Abstractions;
using SERP.PortalModules.Base.Business;
using System;
using System.Threading.Tasks;

namespace S_ERP.PortalModules.UserFeedBack.Components
{
    public class UserFeedBackViewComponent : BaseModuleComponent
    {
        public UserFeedBackViewComponent(IServiceProvider serviceProvider, IPluginCatalog pluginCatalog, IPortalSettingService portalSettingService, TenantSettings tenantSetting) : base(serviceProvider, pluginCatalog, portalSettingService, tenantSetting)
        {
        }

        /// <summary>
        /// Process must run first, because both the mapping and the view path depend on the module
        /// it returns.
        /// </summary>
        public async override Task<IViewComponentResult> InvokeAsync(string moduleViewModel)
        {
            var module = await Process(moduleViewModel);
            var viewModel = module.AutoMap<ModuleViewModel, UserFeedBackViewModel>();
            var view = this.GetViewPath(module, "UserFeedBack", "UserFeedBackViewModel.cshtml");
            return View(view, viewModel);
        }
    }
}

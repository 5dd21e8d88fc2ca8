/*
 * Form-bound feedback fields. The controller null-guards each text field and treats a null or
 * empty Attachment as none.
 */
using Microsoft.AspNetCore.Http;
using SERP.Framework.MvcModules;

namespace S_ERP.PortalModules.UserFeedBack.Models
{
    public class UserFeedBackViewModel : ModuleViewModel
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Message { get; set; }
        public string Email { get; set; }
        public IFormFile Attachment { get; set; }
    }
}

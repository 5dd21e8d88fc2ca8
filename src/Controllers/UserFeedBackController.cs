/*
 * Accepts feedback form posts and e-mails a notification about each saved one. CreateFeedBack
 * builds a feedback record from the form, keeping phone, email and an optional attachment id as
 * metadata entries. It saves the record, then stores the uploaded file linked to the saved record.
 * It always answers OK with a result message and any exception text, not with an error status. The
 * notification is queued as a Hangfire job that calls SendEmailAfterCreateFeedBack with the saved
 * record and file, and that method fills an HTML template from the web root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Hangfire;
using S_ERP.PortalModules.UserFeedBack.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using SERP.BaseFeedback.Business;
using SERP.BaseService.Entities;
using SERP.EmailService.Business;
using SERP.FileManagementService.Business;
using SERP.FileManagementService.Entities;
using SERP.Framework.Common;
using SERP.Framework.Constants;
using SERP.Framework.Entities;
using SERP.Framework.Entities.Enums;
using SERP.Framework.Entities.Metadata;
using SERP.Framework.MvcModules;
using SERP.Identity.Common;
using SERP.PortalMVC.Controller;
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Net;

namespace S_ERP.PortalModules.UserFeedBack.Controllers
{
    /// <summary>
    /// UserFeedBack Controller 
    /// </summary>
    public class UserFeedBackController : BaseMvcController
    {
        private readonly IFeedbackService _feedbackService;
        private readonly IEmailService _emailService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IFileService _fileService;
        public UserFeedBackController(IFeedbackService feedbackService
            , IFileService fileService
            , IEmailService emailService
            , IWebHostEnvironment webHostEnvironment
            , TenantSettings tenantSetting) : base(tenantSetting)
        {
            _fileService = fileService;
            _feedbackService = feedbackService;
            _emailService = emailService;
            _webHostEnvironment = webHostEnvironment;

        }
        /// <summary>
        /// Accepts multipart form posts only, and they must carry an anti-forgery token. Request
        /// bodies above 30,000,000 bytes are rejected before the action runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Consumes("multipart/form-data")]
        [RequestSizeLimit(30_000_000)]
        public async Task<IActionResult> CreateFeedBack([FromForm] UserFeedBackViewModel model)
        {
            // Both fields are always returned. On success exeception stays empty; on failure
            // result holds a fixed error text and exeception holds the caught message.
            string result = string.Empty;
            string exeception = string.Empty;
            var appId = GetApplicationId();
            // All saves run as the internal system user for this application, not as the person
            // submitting the form.
            var actor = RequestUserUtils.CreateRequestUser(
                 appId, Constants.UserConstants.InternalSystemUserId, "InternalSystem");
            try
            {
                var feedbackEntity = new FeedbackEntity
                {
                    Id = Guid.NewGuid(),
                    UserFullname = model.Name ?? string.Empty,
                    Username = model.Name ?? string.Empty,
                    Content = model.Message ?? string.Empty,
                    ApplicationId = appId,
                    Status = (int)StatusEnum.Published,
                    Subject = ((model.Name ?? string.Empty) + " " + model.Phone),
                    FeedbackType = "contact",                    
                    StatusObj = StatusEnum.Published,
                    MetadataContentObjs = new List<MetadataValue>
                        {
                            new MetadataValue
                            {
                                FieldName ="PhoneNumber",
                                FieldValues = model.Phone ?? string.Empty,
                                FieldType = SERP.Framework.Entities.Metadata.Enums.MetafieldTypeEnum.Text
                            },
                             new MetadataValue
                            {
                                FieldName ="Email",
                                FieldValues = model.Email ?? string.Empty,
                                FieldType = SERP.Framework.Entities.Metadata.Enums.MetafieldTypeEnum.Text
                            }
                        }
                };
                FileEntity fileEntity = null;
                // A zero-length upload counts as no attachment, which leaves fileEntity null so
                // the email gets no attachment row.
                if (model.Attachment != null && model.Attachment.Length > 0L)
                {
                    fileEntity = model.Attachment.ConvertIFormFileToFileEntity(appId, actor);

                    // The file is tied to the feedback by the Id generated above, before the
                    // feedback exists in storage.
                    fileEntity.ParentId = feedbackEntity.Id;
                    fileEntity.ObjectId = feedbackEntity.Id;

                    var metadataValue = feedbackEntity.MetadataContentObjs ?? new List<MetadataValue>();
                    metadataValue.Add(new MetadataValue
                    {
                        FieldName = "AttachmentId",
                        FieldValues = fileEntity.Id.ToString(),
                        FieldType = SERP.Framework.Entities.Metadata.Enums.MetafieldTypeEnum.Text

                    });
                    feedbackEntity.MetadataContentObjs = metadataValue;
                }
               
                 var res = await _feedbackService.SaveAsync(appId, feedbackEntity, actor.UserId);
                if (model.Attachment != null && model.Attachment.Length > 0L)
                {
                    // ObjectId is reset to the Id returned by the save, so the stored file points
                    // at the record as persisted.
                    fileEntity.ObjectId = res.Id;

                    fileEntity = await _fileService.CreateAsync(appId, fileEntity, model.Attachment, actor);
                }

                result = "Cảm ơn bạn đã gửi phản hồi cho chúng tôi!";

                // Enqueued only after both saves succeed. Hangfire runs the call outside this
                // request, so mail failures never reach the response.
                BackgroundJob.Enqueue(() => SendEmailAfterCreateFeedBack(appId, res, fileEntity));
            }
            catch (Exception ex)
            {
                result = "Có lỗi xảy ra, vui lòng thử lại !";
                exeception = ex.Message;
            }
            return Ok(new
            {
                result,
                exeception
            });
        }

        /// <summary>
        /// Reads the template on each call, replaces its placeholders and sends the result to the
        /// email address from the feedback's metadata. Send errors are written to the console and
        /// not rethrown.
        /// </summary>
        public async Task SendEmailAfterCreateFeedBack(Guid appId, FeedbackEntity feedbackEntity, FileEntity fileEntity)
        {
            var subject = "THÔNG BÁO XỬ LÝ LIÊN HỆ TỚI HIỆP HỘI";
            string templateHtml = System.IO.File.ReadAllText(Path.Combine(_webHostEnvironment.WebRootPath, "feedback-notification-email.html"), System.Text.Encoding.UTF8);

            var attachments = string.Empty;
            if (fileEntity != null)
            {
                var url = HtmlAttr(fileEntity.FileMetadataObject.AbsoluteUri);
                var linkText = Html(fileEntity.Name);
                // Size is appended only when positive; for example, FileSize 2048 gives " (2048)"
                // after the link.
                var sizeText = fileEntity.FileMetadataObject.FileSize > 0 ? $" ({fileEntity.FileMetadataObject.FileSize})" : string.Empty;

                attachments = $@"<tr class=""row"">
                  <td class=""label"">Tệp đính kèm</td>
                  <td class=""value""><a href=""{url}"" style=""color:#2563eb;text-decoration:none;"">{linkText}</a>{sizeText}</td>
               </tr>";
            }

            var name = feedbackEntity?.UserFullname ?? string.Empty;
            // Phone and email are read back by field name from the metadata entries written by
            // CreateFeedBack, falling back to empty text.
            var phone = feedbackEntity?.MetadataContentObjs?.FirstOrDefault(x=> x.FieldName == "PhoneNumber")?.FieldValues?.ToString() ?? string.Empty;
            var email = feedbackEntity?.MetadataContentObjs?.FirstOrDefault(x => x.FieldName == "Email")?.FieldValues?.ToString() ?? string.Empty;
            var message = feedbackEntity?.Content ?? string.Empty;
            // Every user value is HTML-encoded before insertion. Message newlines become <br>
            // after encoding so the tags survive; for example, a<b followed by a newline and c
            // becomes a&lt;b<br>c. The attachments row is inserted as built, because its parts are
            // already encoded.
            var body = templateHtml
                .Replace("{{ name }}", Html(name))
                .Replace("{{ phone }}", Html(phone))
                .Replace("{{ email }}", Html(email))
                .Replace("{{ submitted_at }}", feedbackEntity.CreatedOnDate.Value.ToString("dd-MM-yyyy HH:mm"))
                .Replace("{{ message }}", Html(message).Replace("\n", "<br>"))
                .Replace("{{ attachments }}", attachments);
            
            try
            {
                await _emailService.SendEmail(appId, email, subject, body);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Both helpers encode null as empty text, and HtmlAttr gives the same output as Html.
        /// </summary>
        private static string Html(string s) => WebUtility.HtmlEncode(s ?? string.Empty);
        private static string HtmlAttr(string s) => Html(s);
    }
}

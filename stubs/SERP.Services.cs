// Replaces the portal's SERP.BaseService, BaseFeedback, FileManagementService and EmailService libraries:
// feedback as JSON files, uploads in a folder, mail sent by SmtpClient into a pickup folder.
using System.Net.Mail;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using SERP.BaseService.Entities;
using SERP.FileManagementService.Entities;
using SERP.Framework.Entities;
using SERP.Framework.Entities.Enums;
using SERP.Framework.Entities.Metadata;

namespace SERP.BaseService.Entities
{
    public class FeedbackEntity
    {
        public Guid Id { get; set; }
        public string UserFullname { get; set; }
        public string Username { get; set; }
        public string Content { get; set; }
        public Guid ApplicationId { get; set; }
        public int Status { get; set; }
        public string Subject { get; set; }
        public string FeedbackType { get; set; }
        public StatusEnum StatusObj { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public DateTime? CreatedOnDate { get; set; }
    }
}

namespace SERP.BaseFeedback.Business
{
    public interface IFeedbackService
    {
        Task<FeedbackEntity> SaveAsync(Guid applicationId, FeedbackEntity feedback, Guid userId);
    }

    public class FeedbackService : IFeedbackService
    {
        private readonly string _folder;

        public FeedbackService(string folder)
        {
            _folder = folder;
        }

        public async Task<FeedbackEntity> SaveAsync(Guid applicationId, FeedbackEntity feedback, Guid userId)
        {
            feedback.ApplicationId = applicationId;
            feedback.CreatedOnDate = DateTime.Now;
            Directory.CreateDirectory(_folder);
            await File.WriteAllTextAsync(Path.Combine(_folder, feedback.Id + ".json"), JsonSerializer.Serialize(feedback));
            return feedback;
        }
    }
}

namespace SERP.FileManagementService.Entities
{
    public class FileEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? ObjectId { get; set; }
        public FileMetadata FileMetadataObject { get; set; } = new FileMetadata();
    }

    public class FileMetadata
    {
        public string AbsoluteUri { get; set; }
        public long FileSize { get; set; }
    }
}

namespace SERP.FileManagementService.Business
{
    public static class FormFileExtensions
    {
        public static FileEntity ConvertIFormFileToFileEntity(this IFormFile formFile, Guid applicationId, RequestUser actor) =>
            new FileEntity { Id = Guid.NewGuid(), Name = Path.GetFileName(formFile.FileName), FileMetadataObject = { FileSize = formFile.Length } };
    }

    public interface IFileService
    {
        Task<FileEntity> CreateAsync(Guid applicationId, FileEntity file, IFormFile formFile, RequestUser actor);
    }

    public class FileService : IFileService
    {
        private readonly string _folder;

        public FileService(string folder)
        {
            _folder = folder;
        }

        public async Task<FileEntity> CreateAsync(Guid applicationId, FileEntity file, IFormFile formFile, RequestUser actor)
        {
            Directory.CreateDirectory(_folder);
            var path = Path.GetFullPath(Path.Combine(_folder, file.Id + Path.GetExtension(file.Name)));
            using (var stream = File.Create(path))
            {
                await formFile.CopyToAsync(stream);
            }
            file.FileMetadataObject.AbsoluteUri = new Uri(path).AbsoluteUri;
            return file;
        }
    }
}

namespace SERP.EmailService.Business
{
    public interface IEmailService
    {
        Task SendEmail(Guid applicationId, string to, string subject, string body);
    }

    public class EmailService : IEmailService
    {
        private readonly string _folder;
        private readonly string _from;

        public EmailService(string folder, string from)
        {
            _folder = folder;
            _from = from;
        }

        public async Task SendEmail(Guid applicationId, string to, string subject, string body)
        {
            Directory.CreateDirectory(_folder);
            using var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Path.GetFullPath(_folder) };
            using var message = new MailMessage(_from, to, subject, body) { IsBodyHtml = true };
            await client.SendMailAsync(message);
        }
    }
}

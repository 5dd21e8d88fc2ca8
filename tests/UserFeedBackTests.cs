/*
 * These integration tests run the host in memory and check four things: the form renders, a post
 * with an attachment is saved, stored and mailed, a post without the antiforgery token is refused,
 * and a failed save returns the error text. Each test points DataPath at its own temporary folder,
 * so its feedback, files and mail folders start empty. The Post helper first loads the page to get
 * the token and cookie, then posts the multipart form.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

public class UserFeedBackTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder. The folder is
    /// not deleted afterwards.
    /// </summary>
    private readonly string _data = Directory.CreateTempSubdirectory().FullName;

    private WebApplicationFactory<HomeController> Start() =>
        new WebApplicationFactory<HomeController>().WithWebHostBuilder(b => b.UseSetting("DataPath", _data));

    private static async Task<HttpResponseMessage> Post(HttpClient client, bool withToken)
    {
        // This GET sets the antiforgery cookie, which the factory client keeps, and returns the
        // hidden token that must match it.
        var page = await client.GetStringAsync("/");
        var form = new MultipartFormDataContent
        {
            { new StringContent("Nguyễn Văn A"), "Name" },
            { new StringContent("0901234567"), "Phone" },
            { new StringContent("a@example.com"), "Email" },
            { new StringContent("Line one\nLine two"), "Message" },
            { new ByteArrayContent(Encoding.UTF8.GetBytes("file bytes")), "Attachment", "note.txt" }
        };
        if (withToken)
        {
            // The pattern depends on the hidden input writing name, type and value in that order.
            // With no match, an empty token is sent.
            form.Add(new StringContent(Regex.Match(page, "Token\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value), "__RequestVerificationToken");
        }
        return await client.PostAsync("/UserFeedBack/CreateFeedBack", form);
    }

    [Fact]
    public async Task PageShowsTheForm()
    {
        using var factory = Start();
        // Razor encodes the non-ASCII characters in the title as entities, so the page is decoded
        // before it is compared.
        var page = WebUtility.HtmlDecode(await factory.CreateClient().GetStringAsync("/"));
        Assert.Contains("<h2>Gửi phản hồi</h2>", page);
        foreach (var field in new[] { "__RequestVerificationToken", "Name", "Phone", "Email", "Message", "Attachment" })
        {
            Assert.Contains($"name=\"{field}\"", page);
        }
    }

    [Fact]
    public async Task FeedbackWithFileIsSavedStoredAndMailed()
    {
        using var factory = Start();
        Assert.Equal("{\"result\":\"Cảm ơn bạn đã gửi phản hồi cho chúng tôi!\",\"exeception\":\"\"}",
            await (await Post(factory.CreateClient(), true)).Content.ReadAsStringAsync());
        // Single also checks that exactly one file was written to each folder.
        var saved = File.ReadAllText(Directory.GetFiles(_data + "/feedback").Single());
        var stored = Directory.GetFiles(_data + "/files").Single();
        Assert.Equal("file bytes", File.ReadAllText(stored));
        Assert.Contains("\"PhoneNumber\",\"FieldValues\":\"0901234567\"", saved);
        Assert.Contains("\"Email\",\"FieldValues\":\"a@example.com\"", saved);
        Assert.Contains($"\"AttachmentId\",\"FieldValues\":\"{Path.GetFileNameWithoutExtension(stored)}\"", saved);

        // A Hangfire job sends the mail in the background. The loop waits up to 100 × 100 ms, or
        // 10 s, for a job to succeed.
        for (var i = 0; i < 100 && JobStorage.Current.GetMonitoringApi().SucceededListCount() == 0; i++)
        {
            await Task.Delay(100);
        }
        var mail = File.ReadAllText(Directory.GetFiles(_data + "/mail").Single());
        // The test expects the pickup file to hold headers, a blank line, then a base64 body.
        var body = Encoding.UTF8.GetString(Convert.FromBase64String(mail[(mail.IndexOf("\r\n\r\n") + 4)..]));
        Assert.Contains("To: a@example.com", mail);
        // Newlines are removed so that .* can span lines. The "\n" in the message is expected to
        // appear as <br>.
        Assert.Matches(@">Nguyễn Văn A<.*>0901234567<.*>\d\d-\d\d-\d{4} \d\d:\d\d<.*>Line one<br>Line two<", body.Replace("\n", ""));
        // The 10 is the byte length of "file bytes".
        Assert.Contains($"<a href=\"{new Uri(stored).AbsoluteUri}\" style=\"color:#2563eb;text-decoration:none;\">note.txt</a> (10)", body);
    }

    [Fact]
    public async Task PostWithoutTokenIsRefused()
    {
        using var factory = Start();
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(factory.CreateClient(), false)).StatusCode);
    }

    [Fact]
    public async Task FailedSaveAnswersWithTheError()
    {
        // A file named feedback sits where the service creates its folder, so the save throws an
        // IOException whose message starts with "The file".
        File.WriteAllText(_data + "/feedback", "not a folder");
        using var factory = Start();
        var answer = await (await Post(factory.CreateClient(), true)).Content.ReadAsStringAsync();
        Assert.Contains("\"result\":\"Có lỗi xảy ra, vui lòng thử lại !\",\"exeception\":\"The file", answer);
    }
}

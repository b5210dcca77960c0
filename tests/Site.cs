/*
 * Gives tests a cookie-keeping HTTP client on the running site and direct SQL access to its
 * database. Site keeps the last Response and its Html. Post builds its form from the hidden inputs
 * in that Html, so a page must be fetched before it is posted, and setting Html lets a test post
 * from an earlier page. Db opens a new connection for each call.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

// A signed-in browser on the running site (run.sh), and the database behind it.
public class Site
{
    public const string Address = "http://127.0.0.1:8080/";
    /// <summary>
    /// The cookie container keeps the sign-in cookie for every later request.
    /// </summary>
    public readonly HttpClient Http = new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Address) };
    public string Html = "";
    /// <summary>
    /// Null until the first Get or Post.
    /// </summary>
    public HttpResponseMessage Response;

    // A new company with its segment and user, signed in; returns the user id.
    public static Site SignedIn(out int user, string extra = "")
    {
        // For example, user 1234567890 makes company C34567890; the modulo keeps the code to C
        // plus at most eight digits.
        user = Random.Shared.Next(1000, int.MaxValue);
        Db.Run($"insert into tbl_master_company values ('C{user % 100000000}', 'Company {user}'); insert into tbl_master_companyExchange values ({user}, 'C{user % 100000000}', 2);"
            + $"insert into tbl_master_user values ({user}, 'user{user}', 'C{user % 100000000}', 2)");
        var site = new Site();
        // This sign-in response sets the cookie, and any extra text is appended to its query.
        site.Get($"signin.axd?user={user}&ReturnUrl=crm.js{extra}");
        return site;
    }

    public string Get(string page)
    {
        // Blocks on the task, then replaces both Response and Html.
        Response = Http.GetAsync(page).Result;
        return Html = Response.Content.ReadAsStringAsync().Result;
    }

    // Posts the page's form back as a browser would: its hidden fields, the given fields and files.
    public string Post(string page, Dictionary<string, string> fields, params (string Name, string FileName, string Content)[] files)
    {
        var form = new MultipartFormDataContent();
        // Only inputs written as <input type="hidden" … are picked up. Names and HTML-decoded
        // values come from the first name and value attributes, and a repeated name throws from
        // ToDictionary.
        var values = Regex.Matches(Html, @"<input type=""hidden""[^>]*>").Select(m => m.Value)
            .ToDictionary(t => Regex.Match(t, @"name=""([^""]*)""").Groups[1].Value, t => WebUtility.HtmlDecode(Regex.Match(t, @"value=""([^""]*)""").Groups[1].Value));
        // A given field overrides a hidden one of the same name.
        foreach (var field in fields) values[field.Key] = field.Value;
        foreach (var field in values) form.Add(new StringContent(field.Value), field.Key);
        foreach (var file in files)
        {
            var part = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(file.Content));
            // The name and file name are sent in quotes; an empty file name and content is how
            // tests post with no file chosen.
            part.Headers.ContentDisposition = new("form-data") { Name = $"\"{file.Name}\"", FileName = $"\"{file.FileName}\"" };
            form.Add(part);
        }
        Response = Http.PostAsync(page, form).Result;
        return Html = Response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Returns the text of the first alert or fnAlert call with a single-quoted argument, or an
    /// empty string when there is none.
    /// </summary>
    public string Alert() => Regex.Match(Html, @"(?:fnAlert|alert)\('([^']*)'\)").Groups[1].Value;
}

public static class Db
{
    const string Connection = "Host=127.0.0.1;Port=5433;Username=postgres;Database=crm";

    public static void Run(string sql)
    {
        using var con = new NpgsqlConnection(Connection);
        con.Open();
        // Several statements separated by semicolons run in this one command.
        new NpgsqlCommand(sql, con).ExecuteNonQuery();
    }

    public static List<string> Rows(string sql)
    {
        using var con = new NpgsqlConnection(Connection);
        con.Open();
        using var reader = new NpgsqlCommand(sql, con).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
        return rows;
    }
}

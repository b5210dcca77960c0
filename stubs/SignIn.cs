// Sign-in stand-in: the login screen of the larger program is not here. This plain handler signs in a
// user of tbl_master_user by id, sets the session keys that the pages read from that user's rows (and
// phonecallid or SalesVisitID when handed one, as the phone call and sales visit screens would), then
// goes on to the page asked for. An unknown user is refused.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;

public class SignIn : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        HttpRequest request = context.Request;
        string returnUrl = request["ReturnUrl"] ?? "frmProductDetails.aspx";
        int userId;
        if (request["user"] == null)
        {
            context.Response.Write("<html><body><form method=\"get\">User id <input name=\"user\" /><input type=\"hidden\" name=\"ReturnUrl\" value=\""
                + HttpUtility.HtmlAttributeEncode(returnUrl) + "\" /> <input type=\"submit\" value=\"Sign in\" /></form></body></html>");
            return;
        }
        DataTable user = new DataTable();
        if (int.TryParse(request["user"], out userId))
        {
            using (SqlDataAdapter da = new SqlDataAdapter("select u.user_id, u.user_lastCompany, u.user_lastSegment, e.exch_internalId, e.exch_segmentId from tbl_master_user u "
                + "left join tbl_master_companyExchange e on e.exch_compId = u.user_lastCompany and e.exch_segmentId = u.user_lastSegment where u.user_id = @user",
                ConfigurationManager.AppSettings["DBConnectionDefault"]))
            {
                da.SelectCommand.Parameters.AddWithValue("@user", userId);
                da.Fill(user);
            }
        }
        if (user.Rows.Count == 0)
        {
            context.Response.StatusCode = 403;
            context.Response.Write("Unknown user");
            return;
        }
        DataRow row = user.Rows[0];
        context.Session["userid"] = row["user_id"].ToString();
        context.Session["LastCompany"] = row["user_lastCompany"].ToString();
        context.Session["userlastsegment"] = row["user_lastSegment"].ToString();
        context.Session["usersegid"] = row["exch_internalId"].ToString();
        context.Session["ExchangeSegmentID"] = row["exch_segmentId"].ToString();
        foreach (string key in new string[] { "phonecallid", "SalesVisitID" })
        {
            context.Session.Remove(key);
            if (!string.IsNullOrEmpty(request[key])) context.Session[key] = request[key];
        }
        context.Response.Redirect(returnUrl);
    }
}

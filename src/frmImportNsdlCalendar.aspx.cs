/*
 * Imports an NSDL calendar file for a chosen date range. The upload is saved as a .csv under
 * SaveCSV, its text is read and written again under SaveCSVsql as .csv, and that path goes to
 * sp_Import_NsdlCalendar_test along with the user, a timestamp and both dates. btnImport_Click
 * sets the uid, cur_datetime and FileName fields, and ImportFile reads them, so ImportFile must
 * run after they are set. On first load, both date editors start at the database's current date.
 * The outcome is shown in lblImportStatus.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using System.IO;

public partial class management_frmImportNsdlCalendar : System.Web.UI.Page
{
    Converter oconverter = new Converter();
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);

    SqlConnection con;
    string strCon;
    SqlCommand cmd;
    /// <summary>
    /// Set by btnImport_Click and used in ImportFile's success message.
    /// </summary>
    string FileName;
    string uid;
    string cur_datetime;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string PageName = HttpContext.Current.Request.Url.ToString();
            // Access is checked with the full request URL, only on the first request.
            this.oDBEngine.Call_CheckPageaccessebility(PageName);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {
            this.Date();
        }

        
        // Registered on every request, postbacks included.
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
    }

    private void Date()
    {

        this.txtstartDate.EditFormatString = this.oconverter.GetDateFormat("Date");
        this.txtendDate.EditFormatString = this.oconverter.GetDateFormat("Date");
        // Converting the short date string back to a DateTime leaves the time at midnight.
        this.txtstartDate.Value = Convert.ToDateTime(this.oDBEngine.GetDate().ToShortDateString());
        this.txtendDate.Value = Convert.ToDateTime(this.oDBEngine.GetDate().ToShortDateString());
    }

    protected void btnImport_Click(object sender, EventArgs e)
    {
        if (FileUpload1.HasFile)
        {
            uid = Session["userid"].ToString();
            // Database time in string form, passed as @create_modify_datetime.
            cur_datetime = oDBEngine.GetDate().ToString();
            string strData;
            FileName = Path.GetFileName(FileUpload1.PostedFile.FileName);
            // A relative path that MapPath turns into a disk location, for example "cal.txt"
            // becomes "cal.csv" under SaveCSV.
            string sUploadPath = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSV"], System.IO.Path.ChangeExtension(FileName, ".csv"));
            FileUpload1.SaveAs(MapPath(sUploadPath));
            System.IO.FileInfo f = new System.IO.FileInfo(MapPath(sUploadPath));
            string sUploadPath2 = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

            // The .csv path under SaveCSVsql that the procedure reads.
            string convertpath = System.IO.Path.ChangeExtension(sUploadPath2, ".csv");

            // FileInfo.ToString returns the mapped path given to it, so this reads back the saved
            // upload.
            using (StreamReader sr = new StreamReader(f.ToString()))
            {
                strData = sr.ReadToEnd();
            }
            // The text is rewritten using StreamWriter's default UTF-8 encoding.
            StreamWriter sw = new StreamWriter(convertpath);
            sw.Write(strData);
            sw.Close();
            ImportFile(convertpath);
        

            if (System.IO.File.Exists(convertpath))
                System.IO.File.Delete(convertpath);

            if (System.IO.File.Exists(MapPath(sUploadPath)))
                System.IO.File.Delete(MapPath(sUploadPath));
        }
        else
        {
            lblImportStatus.Text = "Please select a file to import...";
        }
    }

    protected void ImportFile(string filePath)
    {
        // Expects three dash-separated parts and swaps the first two, so "a-b-c" becomes "b-a-c";
        // text with fewer than two dashes throws here.
        string[] startParts = txtstartDate.Text.Split('-');
       
        string fdate = startParts[1] + "-" + startParts[0] + "-" + startParts[2];
       

        string[] endParts = txtendDate.Text.Split('-');
        string tdate = endParts[1] + "-" + endParts[0] + "-" + endParts[2];

        // Uses crmConnectionString, not the DBConnectionDefault setting used by oDBEngine.
        strCon = ConfigurationManager.ConnectionStrings["crmConnectionString"].ToString();
        con = new SqlConnection(strCon);
        cmd = new SqlCommand();

        cmd.Connection = con;
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandText = "sp_Import_NsdlCalendar_test";

        // Every parameter is VarChar, so the dates and timestamp are sent as text.
        cmd.Parameters.Add("@file_path", SqlDbType.VarChar);
        cmd.Parameters.Add("@userid", SqlDbType.VarChar);
        cmd.Parameters.Add("@create_modify_datetime", SqlDbType.VarChar);
        cmd.Parameters.Add("@fromdate", SqlDbType.VarChar);
        cmd.Parameters.Add("@todate", SqlDbType.VarChar);


        cmd.Parameters["@file_path"].Value = filePath;
        cmd.Parameters["@userid"].Value = uid;
        cmd.Parameters["@create_modify_datetime"].Value = cur_datetime;
        cmd.Parameters["@fromdate"].Value = fdate;
        cmd.Parameters["@todate"].Value = tdate;

        try
        {
            con.Open();
            // Zero removes the command's time limit.
            cmd.CommandTimeout = 0;
            cmd.ExecuteNonQuery();
            lblImportStatus.Text = "File " + FileName + " has been imported successfully.";
        }
        catch (Exception ex)
        {
            // Errors from Open or ExecuteNonQuery are shown as text and not rethrown.
            lblImportStatus.Text = ex.Message;
        }
        // Runs after either outcome of the try, because the catch swallows the exception.
        cmd.Dispose();
        con.Close();
        con.Dispose();
    }
}

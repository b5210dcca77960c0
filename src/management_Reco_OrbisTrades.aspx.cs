/*
 * Handles the upload of a trade CSV and turns it into an Excel reconciliation report. The file is
 * saved under a random name, copied to a second configured folder, and that copy's path is passed
 * to the Import_Orbis_NSEFO stored procedure. The first table the procedure returns is exported to
 * Excel with a four-line header. Page_PreInit checks page access on the first request, Page_Load
 * registers client scripts, and BtnGenerate_Click runs the import and export. Both saved copies
 * are deleted right after the procedure runs and again in the finally block, so an upload does not
 * stay on disk when a step fails.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.IO;
using BusinessLogicLayer;
using DataAccessLayer;

public partial class management_Reco_OrbisTrades : System.Web.UI.Page
{
    /// <summary>
    /// A single DBEngine instance is shared by the access check, the date lookups and the company
    /// and user queries.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(string.Empty);
    protected void Page_PreInit(Object sender, EventArgs e)
    {
        // Access is checked only on the first request, not on postbacks.
        if(!IsPostBack)
        {
            string strUrl=System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(strUrl);
        }
        
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // With no user in session, SignOff is queued, but the page still renders and the height
        // script is registered.
        if (Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
    }
    protected void BtnGenerate_Click(object sender, EventArgs e)
    {
        string newPath = "";
        string sqlFilePath = "";
        try
        {
            DataTable dt = new DataTable();
            DataTable companydt = new DataTable();
            DataTable crpdt = new DataTable();
            DataTable userdt = new DataTable();
            string path = "";
            string Title = null;
            string FullPath = System.IO.Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
            string date = oDBEngine.GetDate(113).ToString();
            string filename = Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            hdnFileName.Value = filename;
            // A GUID in "N" format gives a collision-free stored name, so the client's file name
            // never forms part of a server path. The original name is kept only in hdnFileName and
            // the report header.
            string storedName = Guid.NewGuid().ToString("N") + ".csv";
            newPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + storedName);
            OFDSelectFile.PostedFile.SaveAs(newPath);//save it
            FileInfo fi = new FileInfo(newPath);
            // This second copy, not newPath, is the file the procedure receives as @FilePath. It
            // is also recorded in hdnPath.
            sqlFilePath = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], storedName);
            System.IO.File.Copy(newPath, sqlFilePath, true);
            System.IO.File.AppendAllText(sqlFilePath, "");
            string Seg = Convert.ToString(Session["userlastsegment"]);

            string exseg = Convert.ToString(Session["usersegid"]).Trim();
            hdnPath.Value = sqlFilePath;
            
            importstatus.Text = "";
            // Without a user id nothing is imported, but finally still removes both saved files.
            if (Session["userid"] != null)
            {
                companydt = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");
                userdt = oDBEngine.GetDataTable("tbl_master_user", "user_name", " user_id='" + Session["userid"].ToString().Replace("'", "''") + "'");                
                Title = "Download By: " + userdt.Rows[0][0].ToString();
                string DwnDateTime = oDBEngine.GetDate(113).ToString();
                // Removing colons and spaces makes the timestamp usable as part of the export file
                // name.
                string DownDate = DwnDateTime.Replace(":", "");
                DownDate = DownDate.Replace(" ", "");                
                string Filename = "OrbisTradeReco_" + DownDate;
                path = "~/Documents/";
                string[] Header = new string[4];
                Header[0] = "Download On: " + DwnDateTime;
                Header[1] = Title;
                Header[2] = "File Selected : " + filename;
                Header[3] = companydt.Rows[0][0].ToString();

                
                DataSet ds = new DataSet();
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter("Import_Orbis_NSEFO", conn))
                    {
                        sda.SelectCommand.Parameters.AddWithValue("@FilePath", sqlFilePath.Trim());
                        sda.SelectCommand.Parameters.AddWithValue("@ModifyUser", Session["userid"].ToString());
                        sda.SelectCommand.Parameters.AddWithValue("@ExcSegmt", exseg);
                        sda.SelectCommand.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());
                        sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 lets the import run without a time limit.
                        sda.SelectCommand.CommandTimeout = 0;
                        if (conn.State == ConnectionState.Closed) conn.Open();
                        ds.Reset();
                        sda.Fill(ds);
                        // Only the first result table is used. Any further tables are ignored.
                        dt = ds.Tables[0];
                        //export
                        DataTable getdata = dt.Copy();
                        getdata.AcceptChanges();
                        ///delete csv file
                        if (File.Exists(newPath))
                        {
                            File.Delete(newPath);
                        }
                        if (File.Exists(sqlFilePath))
                        {

                            File.Delete(sqlFilePath);
                        }
                        BusinessLogicLayer.GenericExcelExport ObjExcel = new BusinessLogicLayer.GenericExcelExport();



                        if (getdata.Rows.Count > 0)
                        {
                            // Each of the three arrays holds 14 entries, one per result column in
                            // order. A change in the procedure's column count or order needs
                            // matching changes here.
                            string[] DataType = { "V", "V", "V", "V", "I", "D", "I", "D" , "I", "D", "I", "D" , "I", "D"};
                            string[] CellWidth = { "30","150","150","150","30", "30,2","30", "30,2","30", "30,2","30", "30,2","30", "30,2" };
                            string[] ColumnSize = { "16", "40", "40", "40", "20", "20", "20", "20", "20", "20", "20", "20", "20", "20" };
                            // The workbook is written under ~/Documents/ with the timestamped name
                            // built above.
                            ObjExcel.ExportToExcel(DataType, CellWidth, ColumnSize, getdata, Server.MapPath(path), "2007", Filename, Header, null);
                        }
                        else
                        {
                            importstatus.Text = "No records found!!";
                        }
                    }
                }
            }
    }
        catch (Exception ex)
        {
            // The exception text is shown on the page, followed by a retry hint.
            importstatus.Text = ex.Message + "<br>";
            importstatus.Text += "Error Generating. Please try again";
        }
        finally
        {
            if (File.Exists(newPath)) File.Delete(newPath);
            if (File.Exists(sqlFilePath)) File.Delete(sqlFilePath);
        }
    }
}

/*
 * Imports a transaction file for the account the user picks. The upload is saved as a .csv under
 * the SaveCSV folder, copied under its own name into the SaveCSVsql folder, and that copy's path
 * goes to a stored procedure chosen by the file-type dropdown. Control flows from BtnImport_Click
 * to FileUpload to Import. Import fills the shared DataSet and shows the first row's AertStatus
 * through fnAlert. Both file copies are deleted once Import returns.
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
public partial class management_NselSpotDematTransactionImport : System.Web.UI.Page
{
    Converter oconverter = new Converter();
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Holds the import's result; Import resets it before each fill.
    /// </summary>
    DataSet ds = new DataSet();

    /// <summary>
    /// Disk path of the saved upload, with the extension forced to .csv.
    /// </summary>
    string UploadPath;
    /// <summary>
    /// Copy under SaveCSVsql that keeps the original file name and extension; this path is what the
    /// procedure receives.
    /// </summary>
    string path;
    #region PageLoad
    protected void Page_Load(object sender, EventArgs e)
    {

        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }

        if (!IsPostBack)
        {

            Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script language='javascript'>Page_Load('" + Convert.ToString(Session["ExchangeSegmentID"]) + "');</script>");
           
        }
    }
    #endregion

    #region Event
    protected void BtnImport_Click(object sender, EventArgs e)
    {
        // Only the visible account text is checked, but Import sends txtAccName_hidden's value as
        // @Accountid.
        if (txtAccName.Text.Trim() != "")
        {
            FileUpload();
        }
        else {
            ScriptManager.RegisterStartupScript(this, GetType(), "fnAlert", "fnAlert('Please Enter Account !!');", true);
        }
    }
    #endregion
    #region Function
    private void Import(string FilePath, string FileName)
    {

        using (SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // The trimmed dropdown value picks the procedure through two separate checks.
            if (DdlFileType.SelectedItem.Value.Trim() == "NSDL-Trn")
            {
               
                cmd.CommandText = "[Import_NselSpotNsdlTrn]";
            }
            if (DdlFileType.SelectedItem.Value.Trim() == "CDSL-DPC9")
            {
               
                cmd.CommandText = "[Import_NselSpotCDSLDPC9]";
            }
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@FilePath", FilePath.Trim());
            cmd.Parameters.AddWithValue("@FileName", FileName.Trim());
            cmd.Parameters.AddWithValue("@Accountid", txtAccName_hidden.Text.Trim());
            
           
            // Calling ToString on the session value requires a signed-in user.
            cmd.Parameters.AddWithValue("@CreatUser", Session["userid"].ToString().Trim());


            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            // Zero removes the command's time limit, so long imports are not cut off.
            cmd.CommandTimeout = 0;

          
            // Reset drops tables and schema from any earlier fill, so Tables[0] is this call's
            // first result set.
            ds.Reset();

            da.Fill(ds);

            da.Dispose();
            // Requires the first result set to have at least one row with an AertStatus column;
            // that text becomes the alert.
            ScriptManager.RegisterStartupScript(this, GetType(), "fnAlert", "fnAlert('" + ds.Tables[0].Rows[0]["AertStatus"].ToString().Trim() + "');", true); 




        }
    }
    private void FileUpload()
    {
        if (FileUpload1.HasFile)
        {
           
            // Keeps only the name part, so "C:\data\trn.txt" becomes "trn.txt".
            string FileName = Path.GetFileName(FileUpload1.PostedFile.FileName);
            // For "trn.txt" this gives the mapped SaveCSV path ending in "trn.csv".
            UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + Path.ChangeExtension(FileName, ".csv"));
            FileUpload1.PostedFile.SaveAs(UploadPath);
            path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
            // Overwrite is on, so a leftover file of the same name is replaced.
            File.Copy(UploadPath, path, true);
          
            Import(path, FileName);

          
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);

            if (System.IO.File.Exists(UploadPath))
                System.IO.File.Delete(UploadPath);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "fnAlert", "fnAlert('Please Select a File to Import !!!');", true);

        }
    }
    #endregion
} 

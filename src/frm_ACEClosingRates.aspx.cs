/*
 * Code-behind for a page that imports an uploaded closing-rates file through a stored procedure.
 * The upload is saved under a .csv name in the folder mapped from the SaveCSV setting, then copied
 * to the SaveCSVsql folder, whose path is passed to SP_INSUP_ACEClosingRates together with the
 * module name and the current user id. Both copies are deleted afterwards, and on error too.
 * btnYes_Click repeats the import using the file name kept in the hidden field hdfname, and the
 * Yes/No row trYesNo is hidden on each load.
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



public partial class management_frm_ACEClosingRates : System.Web.UI.Page
{
    /// <summary>
    /// Positional parameter lists for SQLProcedures.SelectProcedureArr: index k of InputName,
    /// InputType and InputValue together describe one parameter, so the three arrays must be filled
    /// in step.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];
    System.Data.DataTable dt1 = new System.Data.DataTable();
    String FilePath = "";
    DBEngine oDBEngine = new DBEngine("");
    private System.IO.FileInfo savedCsv;
    private string TableName;
    private string t1 ;
    private System.IO.FileInfo securitytxt;
    private string[] lineSplit;
    private string BenAccountNumber;
    private string dpId;
    private string date;
    private string isin;
    private string settlementId;
    string path;
    string path1;
    string FileName;
    string s;
    string pathHolding;
    string pathRemat;
    string time;
    string cannotParse;
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {

            string strUrl = HttpContext.Current.Request.Url.ToString();
            // Page access is checked once, on the first request, using the full request URL.
            oDBEngine.Call_CheckPageaccessebility(strUrl);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>"); 
        }
        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>"); 
        trYesNo.Visible = false;

        if (!Page.IsPostBack)
        {
            // Session["LastCompany"] is read only when usersegid is set; in that case it must
            // exist, or ToString throws.
            if (HttpContext.Current.Session["usersegid"] == null || HttpContext.Current.Session["LastCompany"].ToString().Trim() == "")
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>parent.URL();</script>"); 
            }
        }

    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // An empty upload, or no file chosen, gets the blank-file alert instead of an import.
            if ((MarketStatsSelectFile.FileContent.Length != 0))
            {
                path = string.Empty;
                path1 = string.Empty;
                FileName = string.Empty;
                s = string.Empty;
                time = string.Empty;
                cannotParse = string.Empty;





                // GetFileName then drops any directory part the client sent, and ChangeExtension
                // forces .csv, e.g. "rates.txt" becomes "rates.csv".
                FilePath = System.IO.Path.GetFullPath(MarketStatsSelectFile.PostedFile.FileName);
                FileName = System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(FilePath), ".csv");
                // Kept in a hidden field so btnYes_Click can rebuild the same file name on a later
                // postback.
                hdfname.Value = FileName;
                
                // The setting is joined to the name by plain string concatenation, so it must end
                // with a path separator; the next path uses Path.Combine instead.
                string SaveCSV = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);

                MarketStatsSelectFile.PostedFile.SaveAs(SaveCSV);
                path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

                savedCsv = new System.IO.FileInfo(SaveCSV);
                // The copy in the SaveCSVsql folder is the one whose path the procedure receives;
                // an existing file with the same name is overwritten.
                System.IO.File.Copy(SaveCSV, path, true);
                ClearArray();

                InputName[0] = "Module"; InputName[2] = "ModifyUser"; InputName[1] = "FilePath";
                InputType[0] = "V"; InputType[2] = "I"; InputType[1] = "V";
                InputValue[0] = "InsertMarketStats"; InputValue[2] = Session["userid"].ToString(); InputValue[1] = path.Trim();

                // Module InsertMarketStats selects the import branch of the procedure; parameters
                // are Module, FilePath and ModifyUser at indices 0 to 2.
                SQLProcedures.SelectProcedureArr("[SP_INSUP_ACEClosingRates]", InputName, InputType, InputValue);

                if (System.IO.File.Exists(SaveCSV))
                {
                    System.IO.File.Delete(SaveCSV);
                }
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
        }
        catch (Exception ex)
        {
            // Removes whichever copies were already written before the failure, then shows the
            // exception message, encoded for a JavaScript string.
            if (savedCsv != null && savedCsv.Exists) savedCsv.Delete();
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
    }

   
    /// <summary>
    /// Array.Clear with length Length - 1 clears indices 0 to 18 of each 20-slot array, which
    /// covers the three slots used here.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    /// <summary>
    /// Runs only if a file with the stored name still exists in the SaveCSV folder. It replaces
    /// that file with the upload from the current request, copies it to the SaveCSVsql folder and
    /// calls the same procedure. It then hides the Yes/No row.
    /// </summary>
    protected void btnYes_Click(object sender, EventArgs e)
    {
        // GetFileName strips any directory part from the value posted back in the hidden field.
        FileName = System.IO.Path.GetFileName(hdfname.Value);
        
        if (System.IO.File.Exists(Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName)))
        {
            System.IO.File.Delete(Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName));
            path = string.Empty;
            path1 = string.Empty;
            FileName = string.Empty;
            s = string.Empty;
            time = string.Empty;
            cannotParse = string.Empty;





            FileName = System.IO.Path.GetFileName(hdfname.Value);

            string SaveCSV = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);

            MarketStatsSelectFile.PostedFile.SaveAs(SaveCSV);
            path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

            savedCsv = new System.IO.FileInfo(SaveCSV);
            System.IO.File.Copy(SaveCSV, path, true);
            ClearArray();

            InputName[0] = "Module"; InputName[2] = "ModifyUser"; InputName[1] = "FilePath";
            InputType[0] = "V"; InputType[2] = "I"; InputType[1] = "V";
            InputValue[0] = "InsertMarketStats"; InputValue[2] = Session["userid"].ToString(); InputValue[1] = path.Trim();

            // Same procedure and parameters as BtnSave_Click; only the square brackets around the
            // name differ, which SQL Server treats as the same name.
            SQLProcedures.SelectProcedureArr("SP_INSUP_ACEClosingRates", InputName, InputType, InputValue);
            trYesNo.Visible = false;
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>"); 
        }
    }

    protected void btnNo_Click(object sender, EventArgs e)
    {
        trYesNo.Visible = false;
    }
}

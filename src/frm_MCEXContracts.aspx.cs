/*
 * Code-behind for a page that imports an uploaded contracts file through
 * SP_INSUP_NSELContractsCSV. The upload is saved under a .csv name in the folder mapped from the
 * SaveCSV setting, then copied to the SaveCSVsql folder, whose path is passed with the module name
 * and user id. Both copies are deleted after the call, or in the catch block if anything throws.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;

public partial class frm_MCEXContracts : System.Web.UI.Page
{
    /// <summary>
    /// Parallel parameter arrays for SQLProcedures.SelectProcedureArr: the same index in InputName,
    /// InputType and InputValue forms one parameter.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];
    DataTable dt1 = new DataTable();
    DBEngine oDBEngine = new DBEngine("");
    private FileInfo savedCsv;
    private string path;
    private string path1;
    private string FileName;
    private string s;
    private string time;
    private string cannotParse;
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
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        try
        {

            if ((MCXSelectFile.FileContent.Length != 0))
            {
                path = string.Empty;
                path1 = string.Empty;
                FileName = string.Empty;
                s = string.Empty;
                time = string.Empty;
                cannotParse = string.Empty;

                string FilePath = System.IO.Path.GetFullPath(MCXSelectFile.PostedFile.FileName);
                // Only the client file name is kept, with its extension forced to .csv, e.g.
                // "contracts.txt" becomes "contracts.csv".
                FileName = System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(MCXSelectFile.PostedFile.FileName), ".csv");


                // The SaveCSV setting is joined by plain concatenation, so it must end with a path
                // separator.
                string SaveCSV = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);

                MCXSelectFile.PostedFile.SaveAs(SaveCSV);

                path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

                savedCsv = new System.IO.FileInfo(SaveCSV);
                System.IO.File.Copy(SaveCSV, path, true);
                ClearArray();

                InputName[0] = "Module"; InputName[1] = "FilePath"; InputName[2] = "ModifyUser";
                InputType[0] = "V"; InputType[1] = "V"; InputType[2] = "I";
                // Module InsertNSELContracts selects the branch of the procedure that reads the
                // file at FilePath.
                InputValue[0] = "InsertNSELContracts"; InputValue[1] = path.Trim(); InputValue[2] = Session["userid"].ToString();
                                
                SQLProcedures.SelectProcedureArr("[SP_INSUP_NSELContractsCSV]", InputName, InputType, InputValue);
                // The success alert is registered before the temporary files are deleted. If a
                // delete then throws, the catch registers its message under the same "PageScript"
                // key, and only the first registration is kept.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>");

                if (System.IO.File.Exists(SaveCSV))
                {
                    System.IO.File.Delete(SaveCSV);
                }
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
               
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
        }
        catch (Exception ex)
        {
            // Cleans up whichever copies exist, then shows the exception message, encoded for a
            // JavaScript string.
            if (savedCsv != null && savedCsv.Exists) savedCsv.Delete();
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
    }

    
    /// <summary>
    /// Clears indices 0 to 18 of each 20-slot array, since the length passed is Length - 1; the
    /// import uses only slots 0 to 2.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1); 
    }
}

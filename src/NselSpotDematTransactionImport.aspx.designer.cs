public partial class management_NselSpotDematTransactionImport
{
    protected System.Web.UI.WebControls.TextBox txtAccName;
    protected System.Web.UI.WebControls.TextBox txtAccName_hidden;
    protected System.Web.UI.WebControls.DropDownList DdlFileType;
    protected System.Web.UI.WebControls.FileUpload FileUpload1;
    protected System.Web.UI.WebControls.Button BtnImport;
}

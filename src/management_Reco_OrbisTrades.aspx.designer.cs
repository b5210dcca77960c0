public partial class management_Reco_OrbisTrades
{
    protected System.Web.UI.WebControls.FileUpload OFDSelectFile;
    protected System.Web.UI.WebControls.Button BtnGenerate;
    protected System.Web.UI.WebControls.HiddenField hdnFileName;
    protected System.Web.UI.WebControls.HiddenField hdnPath;
    protected System.Web.UI.WebControls.Label importstatus;
}

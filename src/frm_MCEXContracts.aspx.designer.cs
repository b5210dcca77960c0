public partial class frm_MCEXContracts
{
    protected System.Web.UI.WebControls.FileUpload MCXSelectFile;
    protected System.Web.UI.WebControls.Button BtnSave;
}

public partial class management_frm_ACEClosingRates
{
    protected System.Web.UI.WebControls.FileUpload MarketStatsSelectFile;
    protected System.Web.UI.WebControls.Button BtnSave;
    protected System.Web.UI.HtmlControls.HtmlTableRow trYesNo;
    protected System.Web.UI.WebControls.Button btnYes;
    protected System.Web.UI.WebControls.Button btnNo;
    protected System.Web.UI.WebControls.HiddenField hdfname;
}

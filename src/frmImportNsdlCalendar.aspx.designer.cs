public partial class management_frmImportNsdlCalendar
{
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit txtstartDate;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit txtendDate;
    protected System.Web.UI.WebControls.FileUpload FileUpload1;
    protected System.Web.UI.WebControls.Button btnImport;
    protected System.Web.UI.WebControls.Label lblImportStatus;
}

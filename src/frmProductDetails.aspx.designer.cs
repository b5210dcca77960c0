public partial class management_frmProductDetails
{
    protected System.Web.UI.WebControls.GridView grdProducts;
    protected System.Web.UI.WebControls.Button btnUpdateProd;
    protected System.Web.UI.WebControls.Button btnDelete;
}

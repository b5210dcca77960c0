/*
 * Shows issued depository slip books in a DevExpress grid for the depository named by the "type"
 * query value, and lets users filter and delete them. Page_Load stores that value in hdnSeg so
 * that later callbacks can reuse it. The unfiltered list comes from the DpStockUsageFetchPOA
 * procedure. Column filters are rebuilt as SQL limited to slip type 99 and bound through
 * BindFilteredGrid or BindSlipNumberFilteredGrid, bypassing the grid's own filtering. A delete
 * runs DpStockUsageDeletePOA and leaves the ID in hdnID, so CustomJSProperties can report through
 * cpEND whether the row still exists.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BusinessLogicLayer;
using DevExpress.Data.Filtering;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;

public class management_frmnsdlslipIssuedPOA : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.WebControls.Label lblMessage;
    protected DevExpress.Web.ASPxGridView.ASPxGridView gridStcokIssue;
    protected System.Web.UI.ScriptManager ScriptManager;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    protected System.Web.UI.WebControls.HiddenField hdnID;
    protected System.Web.UI.WebControls.HiddenField hdnSeg;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    DBEngine oDBEngine = new DBEngine(string.Empty);
    string str = "";

    /// <summary>
    /// Slip type codes 1 to 13 mapped to display text. The CASE is deliberately left open: callers
    /// append the type 99 branch and the closing "end", both in SelectFields and in the Slip Type
    /// filter.
    /// </summary>
    const string SlipTypeCases = "case when DpSlipsIssued_SlipType=1 then 'Combined Instruction Slips' when DpSlipsIssued_SlipType=2 then 'Combined Instruction Slips (CM)' when DpSlipsIssued_SlipType=3 then 'Inter-Settlement' when DpSlipsIssued_SlipType=4 then 'Delivery out [CM-Payin]' when DpSlipsIssued_SlipType=5 then 'Delivery Out [CM Payout]' when DpSlipsIssued_SlipType=6 then 'Pool-To-Pool Transfers' when DpSlipsIssued_SlipType=7 then 'On Market' when DpSlipsIssued_SlipType=8 then 'Off Market' when DpSlipsIssued_SlipType=9 then 'Inter-Depository' when DpSlipsIssued_SlipType=10 then 'Pledge & Hypothecation'  when DpSlipsIssued_SlipType=11 then 'SLB Instructions' when DpSlipsIssued_SlipType=12 then 'Demat Request Forms' when DpSlipsIssued_SlipType=13 then 'Remat Request Forms'";

    /// <summary>
    /// Holder name lookup with a {0} placeholder for the depository. For CDSL it matches the last 8
    /// characters of the BOID to BenID; for NSDL it matches both the account and the DP ID. The
    /// Name filter uses it to recompute benName in a WHERE clause.
    /// </summary>
    const string HolderNameCase = "case when '{0}'= 'CDSL' then (select CdslClients_FirstHolderName from Master_CdslClients where right(CdslClients_BOID,8)=DpSlipsIssued_BenID) when '{0}' = 'NSDL' then (select NsdlClients_BenFirstHolderName from Master_NsdlClients where NsdlClients_BenAccountID = DpSlipsIssued_BenID and NsdlClients_DPID = DpSlipsIssued_DPID) end ";

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string strUrl = HttpContext.Current.Request.Url.ToString();
            // Access is checked against the full request URL, and only on the first request.
            oDBEngine.Call_CheckPageaccessebility(strUrl);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // The depository value is kept in a hidden field, because str is reset on every
            // request while hdnSeg survives postbacks and callbacks.
            str = Request.QueryString["type"].ToString();
            hdnSeg.Value = str;
            BindStockIssueGrid();
        }
        // A missing session user triggers the client-side SignOff script.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
        if (!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(Page), "Today", "<script>PageLoad();</script>");
        }
    }

    void BindStockIssueGrid()
    {
        DataSet dsStock = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[DpStockUsageFetchPOA]";
            cmd.CommandType = CommandType.StoredProcedure;
            // hdnSeg must already hold the depository before this runs; on first load Page_Load
            // sets it just beforehand.
            cmd.Parameters.AddWithValue("@Dp", hdnSeg.Value);
            cmd.CommandTimeout = 0;
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            // Fill opens and closes the connection itself, so no explicit Open is needed here.
            sda.Fill(dsStock);
        }
        gridStcokIssue.DataSource = dsStock;
        gridStcokIssue.DataBind();
    }

    protected void gridStcokIssue_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // Clearing hdnID on every callback makes a later CustomJSProperties pass report cpEND 4
        // unless a delete sets the ID again.
        hdnID.Value = "";
        // "s" only reveals the filter row. "All" drops the filter expression and reloads the full
        // procedure result.
        if (e.Parameters == "s")
        {
            gridStcokIssue.Settings.ShowFilterRow = true;
        }
        if (e.Parameters == "All")
        {
            gridStcokIssue.FilterExpression = string.Empty;
            BindStockIssueGrid();
        }
    }

    protected void gridStcokIssue_CustomJSProperties(object sender, ASPxGridViewClientJSPropertiesEventArgs e)
    {
        DataTable dtIssued = new DataTable();
        // This runs only when the grid's delete confirmation text matches exactly, so changing
        // that text in markup disables the cpEND reporting.
        if (((ASPxGridView)sender).SettingsText.ConfirmDelete == "Do You Want To Delete This Record ???")
        {
            if (hdnID.Value != "")
            {
                int issuedId;
                // A non-numeric ID becomes 0, so "57" queries DpSlipsIssued_ID=57 and "abc"
                // queries DpSlipsIssued_ID=0.
                string idFilter = int.TryParse(hdnID.Value, out issuedId) ? issuedId.ToString() : "0";
                dtIssued = oDBEngine.GetDataTable("Trans_DpSlipsIssued", "DpSlipsIssued_ID", "DpSlipsIssued_ID=" + idFilter);
                if (dtIssued.Rows.Count > 0)
                {
                    // cpEND 2 means the row is still present after the delete, 3 means it is gone,
                    // and 4 means no delete happened in this request.
                    e.Properties["cpEND"] = "2";
                    return;
                }
                e.Properties["cpEND"] = "3";
                return;
            }
            e.Properties["cpEND"] = "4";
            hdnID.Value = "";
        }
    }

    protected void gridStcokIssue_RowDeleted(object sender, ASPxDataDeletedEventArgs e)
    {
        string issuedId = e.Values["DpSlipsIssued_ID"].ToString();
        if (e.AffectedRecords > 0 || e.AffectedRecords == -1 || e.AffectedRecords == 0)
        {
            hdnID.Value = issuedId;
        }
    }

    string SelectFields(string segment)
    {
        // The holder name and slip type label are computed columns, so the filters cannot refer to
        // their aliases in WHERE and must repeat these expressions. Date style 106 renders the
        // issue date as, for example, 05 Mar 2021.
        return "DpSlipsIssued_ID,DpSlipsIssued_DPID,DpSlipsIssued_BenID,case when '" + segment
            + "'= 'CDSL' then (select CdslClients_FirstHolderName from Master_CdslClients where right(CdslClients_BOID,8)=DpSlipsIssued_BenID) when '" + segment
            + "' = 'NSDL' then (select NsdlClients_BenFirstHolderName from Master_NsdlClients where NsdlClients_BenAccountID = DpSlipsIssued_BenID and NsdlClients_DPID = DpSlipsIssued_DPID) end as benName,DpSlipsIssued_SlipType,"
            + SlipTypeCases
            + " when DpSlipsIssued_SlipType=99 then 'Combined Instruction Slips (POA)' end as strDpSlipsIssued_SlipType, DpSlipsIssued_SlipFrom,DpSlipsIssued_SlipTo,case when DpSlipsIssued_ForPOA='Y' then 'Yes' else 'No' end as DpSlipsIssued_ForPOA,Convert(varchar(20),DpSlipsUsage_IssueDate,106) as DpSlipsUsage_IssueDate,DpSlipsIssued_TotalBooks ";
    }

    void BindFilteredGrid(string segment, string condition)
    {
        // Rows are limited to DP IDs that tbl_master_companyDp lists for this depository. The
        // result is sorted newest issue date first, then by creation time.
        DataTable dtIssued = oDBEngine.GetDataTable("Trans_DpSlipsIssued", SelectFields(segment),
            "DpSlipsIssued_DPID in (Select dp_dpid from tbl_master_companyDp where dp_depository='" + segment + "') AND " + condition,
            "DpSlipsUsage_IssueDate DESC,DpSlipsUsage_CreateDateTime DESC");
        gridStcokIssue.DataSource = dtIssued;
        gridStcokIssue.DataBind();
    }

    void BindSlipNumberFilteredGrid(string segment, string slipNo)
    {
        DataTable dtIssued = new DataTable();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            // The slip number is passed as a parameter and tested with BETWEEN, so it finds the
            // book whose range contains it. For example, 1050 matches a book running from 1001 to
            // 1100.
            cmd.CommandText = "select " + SelectFields(segment) + " from Trans_DpSlipsIssued where "
                + "DpSlipsIssued_DPID in (Select dp_dpid from tbl_master_companyDp where dp_depository='" + segment + "') AND "
                + "DpSlipsIssued_SlipType=99 AND @SlipNo Between [DpSlipsIssued_SlipFrom] and [DpSlipsIssued_SlipTo]"
                + " order by DpSlipsUsage_IssueDate DESC,DpSlipsUsage_CreateDateTime DESC";
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@SlipNo", slipNo);
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            sda.Fill(dtIssued);
        }
        gridStcokIssue.DataSource = dtIssued;
        gridStcokIssue.DataBind();
    }

    protected void gridStcokIssue_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
    {
        string filter = "";
        if (hdnSeg.Value != "")
        {
            // Quotes are doubled because the depository is placed inside SQL string literals by
            // SelectFields, BindFilteredGrid and HolderNameCase.
            string segment = hdnSeg.Value.Replace("'", "''");
            string caption = e.Column.EditFormCaption;

            if (caption == "Account")
            {
                if (e.Criteria != null)
                {
                    // The criteria text is used as the SQL condition as it stands. Its bracketed
                    // field name must therefore also be a column of Trans_DpSlipsIssued.
                    filter = e.Criteria.ToString();
                    BindFilteredGrid(segment, filter + " AND DpSlipsIssued_SlipType=99");
                }
                // Nulling the criteria stops the grid from applying its own filter on top of the
                // data just bound.
                e.Criteria = null;
            }
            if (caption == "Slip Type")
            {
                if (e.Criteria != null)
                {
                    // Splitting on ']' keeps only the operator and value after the bracketed
                    // column name. For example, "[strDpSlipsIssued_SlipType] Like '%Off%'" becomes
                    // " Like '%Off%'", which is then appended to the recomputed CASE expression.
                    filter = e.Criteria.ToString().Split(']')[1];
                    BindFilteredGrid(segment, "(" + SlipTypeCases + " when DpSlipsIssued_SlipType=99 then 'Combined Instruction Slips (POA)' end)" + filter + " AND DpSlipsIssued_SlipType=99");
                }
                e.Criteria = null;
            }
            if (caption == "Name")
            {
                if (e.Criteria != null)
                {
                    filter = e.Criteria.ToString().Split(']')[1];
                    BindFilteredGrid(segment, string.Format(HolderNameCase, segment) + filter + " AND DpSlipsIssued_SlipType=99");
                }
                e.Criteria = null;
            }
            if (caption == "Slip From")
            {
                if (e.Criteria != null)
                {
                    // Takes the text between the first pair of '%' signs. For example,
                    // "[DpSlipsIssued_SlipFrom] Like '%1050%'" yields 1050, which is then searched
                    // as a single slip number rather than as a prefix.
                    filter = e.Criteria.ToString().Split('%')[1].Split('%')[0];
                    // Doubled quotes from the criteria literal are undone, because the value is
                    // sent as a parameter, not as literal SQL.
                    BindSlipNumberFilteredGrid(segment, filter.Replace("''", "'"));
                }
                e.Criteria = null;
            }
            if (caption == "Slip To")
            {
                if (e.Criteria != null)
                {
                    filter = e.Criteria.ToString();
                    BindFilteredGrid(segment, filter + " AND DpSlipsIssued_SlipType=99");
                }
                e.Criteria = null;
            }
            if (caption == "Total Books")
            {
                if (e.Criteria != null)
                {
                    filter = e.Criteria.ToString();
                    BindFilteredGrid(segment, filter + "AND DpSlipsIssued_SlipType=99");
                }
                e.Criteria = null;
            }
            if (caption == "Used For POA")
            {
                if (e.Criteria != null)
                {
                    filter = e.Criteria.ToString().Split(']')[1];
                    // The Yes/No label is computed, so the filter is applied to the same CASE
                    // expression that SelectFields uses.
                    BindFilteredGrid(segment, "(case when DpSlipsIssued_ForPOA='Y' then 'Yes' else 'No' end)" + filter + " AND DpSlipsIssued_SlipType=99");
                }
                e.Criteria = null;
            }
            if (caption == "Issue Date")
            {
                if (e.Criteria != null)
                {
                    filter = e.Criteria.ToString().Split('%')[1].Split('%')[0];
                    // The typed date is parsed with the server culture and reformatted as
                    // yyyy-MM-dd for an exact match on the issue date.
                    filter = Convert.ToDateTime(filter).ToString("yyyy-MM-dd");
                    BindFilteredGrid(segment, "DpSlipsIssued_SlipType=99 AND DpSlipsUsage_IssueDate='" + filter + "'");
                }
                e.Criteria = null;
            }
        }
        // Re-runs the client height() script after the grid has been rebound.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>height();</script>");
    }

    protected void gridStcokIssue_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
    {
        string issuedId = e.Values["DpSlipsIssued_ID"].ToString();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[DpStockUsageDeletePOA]";
            cmd.CommandType = CommandType.StoredProcedure;
            // The ID must be numeric here, because Convert.ToInt32 is applied to it.
            cmd.Parameters.AddWithValue("@DpSlipsIssued_ID", Convert.ToInt32(issuedId));
            cmd.CommandTimeout = 0;
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            cmd.ExecuteNonQuery();
            // Storing the ID lets CustomJSProperties check afterwards whether the procedure
            // actually removed the row.
            hdnID.Value = issuedId;
            cmd.Dispose();
            con.Close();
            // Cancelling stops the grid from running its own delete after the procedure has
            // already done the work. The grid is then reloaded from the fetch procedure.
            e.Cancel = true;
            BindStockIssueGrid();
        }
    }
}

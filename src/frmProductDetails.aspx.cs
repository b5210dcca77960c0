/*
 * Code-behind for a page that lists the products offered to one lead or contact and passes that
 * lead's addresses to scripts in the parent window. On first load, ShowInformation finds the lead
 * through either a sales visit or a phone call named in session. It stores the lead id in
 * Session["LeadId"], fills the grid through FillProductDetails, and registers scripts that hand
 * the addresses to parent-side functions. The update button passes a checked row's values to a
 * client function. The delete button removes checked rows and rebuilds the grid from the lead id
 * kept in session.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
public partial class management_frmProductDetails : System.Web.UI.Page
{
    /// <summary>
    /// One DBEngine per page instance, built from the connection string under the
    /// DBConnectionDefault app setting; every query in this class goes through it.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    string strScrolling;
    protected void Page_Load(object sender, EventArgs e)
    {

        if (!IsPostBack)
        {
            // The grid and address scripts are built only on the first request; on postbacks the
            // grid keeps its rows from view state, which the button handlers read.
            ShowInformation();


        }
        // Registered on every request, postbacks included, so the client-side height() function
        // runs after each render.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "test", "<script language='javascript'>height();</script>");
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. O'Neil becomes
    /// O''Neil; null is returned as null.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Reads the lead or contact behind the current visit or call, fills the product grid, and
    /// emits the address scripts. Every failure is swallowed by the outer catch, so a problem
    /// part-way through simply stops the remaining steps without any message.
    /// </summary>
    public void ShowInformation()
    {
        try
        {
            string LeadId = "";
            string Activityid = "";
            DataSet DS = new DataSet();
            // A sales visit id in session takes precedence over a phone call id; if neither is
            // set, DS stays an empty DataSet with no tables.
            if (Session["SalesVisitID"] != null)
            {
                string SalesVisitID = Session["SalesVisitID"].ToString();
                // Both queries alias their columns to the phc_* names, so the code below reads
                // either result the same way.
                DS = oDBEngine.PopulateData("svo.slv_SalesVisitOutcome as call_dispositions, sv.slv_nextvisitdatetime as phc_nextCall, sv.slv_lastdatevisit as phc_callDate,  sv.slv_leadcotactId as phc_leadcotactId, sv.slv_activityId as phc_activityId", "tbl_trans_salesVisit sv ,tbl_master_SalesVisitOutCome svo", " sv.slv_salesvisitoutcome = svo.slv_Id and sv.slv_id =" + SalesVisitID);
            }
            else if (Session["phonecallid"] != null)
            {
                string PhoneCallID = Session["phonecallid"].ToString();
                DS = oDBEngine.PopulateData("tbl_master_calldispositions.call_dispositions, tbl_trans_phonecall.phc_nextCall, tbl_trans_phonecall.phc_callDate,phc_leadcotactId,phc_activityId", "tbl_trans_phonecall INNER JOIN tbl_master_calldispositions ON tbl_trans_phonecall.phc_callDispose = tbl_master_calldispositions.call_id", " tbl_trans_phonecall.phc_id = '" + SqlText(PhoneCallID) + "'");

            }

            // With no tables (neither session key set), Tables[0] throws and the outer catch ends
            // the method.
            if (DS.Tables[0].Rows.Count != 0)
            {
                LeadId = DS.Tables[0].Rows[0]["phc_leadcotactId"].ToString();
                // Stored for btnDelete_Click, which rebuilds the grid from this value on a later
                // postback.
                Session["LeadId"] = LeadId;

                Activityid = DS.Tables[0].Rows[0]["phc_activityId"].ToString();
                FillProductDetails(LeadId, Activityid);

            }

            DataSet DS1;
            // The first two characters choose the source table: ids starting with "LD" are read
            // from tbl_master_lead, all others from tbl_master_contact. If no visit or call row
            // was found, LeadId is still empty, Substring throws, and the outer catch ends the
            // method.
            string strval = LeadId.Substring(0, 2);
            if (strval == "LD")
            {
                DS1 = oDBEngine.PopulateData("*", "tbl_master_lead", " cnt_internalid='" + SqlText(LeadId) + "'");
            }
            else
            {
                DS1 = oDBEngine.PopulateData("*", "tbl_master_contact", " cnt_internalid='" + SqlText(LeadId) + "'");
            }

            if (DS1.Tables[0].Rows.Count != 0)
            {
                string Rating = DS1.Tables[0].Rows[0]["cnt_rating"].ToString();

                #region ModeOfContact
                try
                {
                    if (Rating != "")
                    {
                        // The rating is kept in Session["mode"] only when this lookup's first cell
                        // is not the text "n"; the inner catch keeps a lookup failure from
                        // skipping the rest of this method.
                        string[,] strLeadRating = oDBEngine.GetFieldValue("tbl_master_LeadRating", "rat_LeadRating", " rat_id='" + SqlText(Rating) + "'", 1);
                        if (strLeadRating[0, 0] != "n")
                        {
                            Session["mode"] = Rating;
                        }

                    }
                }
                catch
                {
                }
                #endregion

                string dOB;

                // A birth date whose text matches that 1900 value is treated as no date at all.
                if (DS1.Tables[0].Rows[0]["cnt_dOB"].ToString() != "1/1/1900 12:00:00 AM")
                    dOB = DS1.Tables[0].Rows[0]["cnt_dOB"].ToString();
                else
                    dOB = "";


                string Profession = DS1.Tables[0].Rows[0]["cnt_profession"].ToString();

                if (Profession != "")
                {
                    string[,] strProfession = oDBEngine.GetFieldValue("tbl_master_profession", "pro_professionName", "pro_id=" + Profession, 1);
                }

                if (dOB != "")
                {
                    // Takes the four characters after the last slash as the year, e.g. "3/15/1985
                    // 12:00:00 AM" gives "1985".
                    int lastSlash = dOB.LastIndexOf('/');
                    string year = dOB.Substring(lastSlash + 1, 4);
                    int birthYear = Convert.ToInt32(year);
                    int currentYear = oDBEngine.GetDate().Year;

                }
            }

            DataSet DataAdd = oDBEngine.PopulateData("*", "tbl_master_phonefax", "phf_cntId='" + SqlText(LeadId) + "'");

            DataAdd = oDBEngine.PopulateData("*", "tbl_master_email", "eml_cntId='" + SqlText(LeadId) + "'");


            String str = "";
            // Each address row feeds both the delimited string sent to the parent and the two
            // option-building scripts.
            DataSet DataAdd1 = oDBEngine.PopulateData("*", "tbl_master_address", "add_cntId='" + SqlText(LeadId) + "'");
            if (DataAdd1.Tables[0].Rows.Count != 0)
            {
                string script2 = "";
                string script3 = "";
                script2 += "<script language='javascript'>";
                script2 += "var sel = window.parent.document.getElementById('drpNextVisitPlace');";
                // Sets the existing options of the parent's drop-down to null before new ones are
                // written by index below.
                script2 += "for (i = 0; i < sel.options.length; i++) { sel.options[i] = null;  }";
                script2 += " var txt; var addOption;";
                script3 += "<script language='javascript'>";
                script3 += "var sel = window.parent.document.getElementById('drpVisitPlace');";
                script3 += "for (i = 0; i < sel.options.length; i++) { sel.options[i] = null;  }";
                script3 += " var txt; var addOption;";
                for (int Count = 0; Count < DataAdd1.Tables[0].Rows.Count; Count++)
                {
                    // Entries are "address@@@@id" joined by "||", e.g. rows (A1, 5) and (A2, 9)
                    // give "A1@@@@5||A2@@@@9||".
                    str += DataAdd1.Tables[0].Rows[Count]["add_address1"].ToString() + "@@@@" + DataAdd1.Tables[0].Rows[Count]["add_id"].ToString() + "||";
                    script3 += "addOption = new Option('" + DataAdd1.Tables[0].Rows[Count]["add_address1"].ToString() + "','" + DataAdd1.Tables[0].Rows[Count]["add_id"].ToString() + "');";
                    script3 += "sel.options[" + Count + "] = addOption;";
                    script2 += "addOption = new Option('" + DataAdd1.Tables[0].Rows[Count]["add_address1"].ToString() + "','" + DataAdd1.Tables[0].Rows[Count]["add_id"].ToString() + "');";
                    script2 += "sel.options[" + Count + "] = addOption;";
                }
                script3 += "</script>";
                script2 += "</script>";
                // Encoded so the string can sit inside the single-quoted JavaScript argument
                // below.
                str = HttpUtility.JavaScriptStringEncode(str);
                // For a sales visit, the same string is also sent to saveAddressString123;
                // distinct keys "scr" and "scr1" keep both registrations.
                if (Session["SalesVisitID"] != null)
                {
                    string script4 = "<script language='javascript'>saveAddressString('" + str + "')</script>";
                    ClientScript.RegisterStartupScript(this.GetType(), "scr", script4);
                    string script5 = "<script language='javascript'>saveAddressString123('" + str + "')</script>";
                    ClientScript.RegisterStartupScript(this.GetType(), "scr1", script5);
                }
                else
                {
                    string script1 = "<script language='javascript'>saveAddressString('" + str + "')</script>";
                    ClientScript.RegisterStartupScript(this.GetType(), "scr", script1);
                }
            }
        }
        catch
        {
        }

    }

    /// <summary>
    /// Builds the grid's rows from tbl_trans_offeredProduct for one lead, resolving each product id
    /// to a name (and for some ids a company), then tells the parent window how many rows were
    /// bound. Any exception is swallowed.
    /// </summary>
    public void FillProductDetails(string leadId, string Activityid)
    {
        try
        {
            DataTable DT;
            // In the sales-visit case the offered products are joined with tbl_trans_Activies on
            // the activity number; otherwise they are filtered on the lead alone.
            if (Session["SalesVisitID"] != null)
            {

                DT = oDBEngine.GetDataTable("tbl_trans_offeredProduct tp ,tbl_trans_Activies ta", "ofp_productTypeId as Id, ofp_probableAmount as Amt, isnull(ofp_productId,'') as Prodid,ofp_id"
                                                , " tp.ofp_activityId = ta.act_activityNo and tp.ofp_leadId='" + SqlText(leadId) + "' ");
            }
            else
            {
                DT = oDBEngine.GetDataTable("tbl_trans_offeredProduct", "ofp_productTypeId as Id, ofp_probableAmount as Amt, isnull(ofp_productId,'') as Prodid,ofp_id", "ofp_leadId='" + SqlText(leadId) + "'");
            }

            // The column names here must match what the grid's templates bind to, since each grid
            // row is filled from them.
            DataTable myDataTable = new DataTable();
            DataColumn ProductType = new DataColumn("Product Type");
            DataColumn ProductAmount = new DataColumn("Product Amount");
            DataColumn Product = new DataColumn("Product");
            DataColumn OfferedId = new DataColumn("Offered Id");
            DataColumn CompanyName = new DataColumn("Company Name");
            DataColumn CompanyID = new DataColumn("Company ID");
            DataColumn ProdIndID = new DataColumn("ProdIndID");
            //Adding the Columns
            myDataTable.Columns.Add(ProductType);
            myDataTable.Columns.Add(ProductAmount);
            myDataTable.Columns.Add(Product);
            myDataTable.Columns.Add(OfferedId);
            myDataTable.Columns.Add(CompanyName);
            myDataTable.Columns.Add(CompanyID);
            myDataTable.Columns.Add(ProdIndID);

            if (DT != null)
            {
                for (int i = 0; i <= DT.Rows.Count - 1; i++)
                {
                    DataRow myDataRow = myDataTable.NewRow();
                    myDataRow["Product Type"] = DT.Rows[i]["Id"];

                    myDataRow["Product Amount"] = DT.Rows[i]["Amt"];

                    string strpdtId = DT.Rows[i]["Prodid"].ToString();
                    // isnull in the query turns a missing product id into "", so an empty id falls
                    // through to a blank Product cell.
                    if (strpdtId.Length > 1)
                    {
                        DataTable productName = null;
                        if (DT.Rows[i]["Prodid"] != null)
                        {
                            string subStr = strpdtId.Substring(0, 3);
                            // Ids with one of these three-letter prefixes are looked up by code in
                            // tbl_master_CFProducts. E.g. "HLO123" matches on "HLO", and only its
                            // name is filled in.
                            if (subStr == "HLO" || subStr == "LAP" || subStr == "PLO" || subStr == "TLO" || subStr == "BLO" || subStr == "ELO" || subStr == "ALO" || subStr == "SLO" || subStr == "LAS" || subStr == "CRD")
                            {
                                productName = oDBEngine.GetDataTable("tbl_master_CFProducts", "cf_pname", " cf_pcode='" + SqlText(strpdtId) + "'");
                                if (productName != null & productName.Rows.Count > 0)
                                {
                                    myDataRow["Product"] = productName.Rows[0]["cf_pname"];
                                }
                                else
                                {
                                    myDataRow["Product"] = "";
                                }
                            }
                            else
                            {
                                // Every other id is looked up in the product tables, with the
                                // insurer's company name pulled by a subquery, so Company Name,
                                // Company ID and ProdIndID are filled only on this path.
                                productName = oDBEngine.GetDataTable("(SELECT P.prds_description, PD.prd_internalId,PD.prd_insurerName FROM tbl_master_productsDetails as PD " +
                                    ",tbl_master_products as P where prd_internalId='" + SqlText(DT.Rows[i]["Prodid"].ToString()) + "' and p.prds_internalId=pd.prd_internalId) as T "
                                    , "prds_description,prd_internalId ,(Select insu_nameOfCompany from tbl_master_insurerName where insu_internalId=prd_insurerName)as companyName,prd_insurerName", null);

                                if (productName != null & productName.Rows.Count > 0)
                                {
                                    myDataRow["Product"] = productName.Rows[0]["prds_description"];
                                    myDataRow["Company Name"] = productName.Rows[0]["companyName"];
                                    myDataRow["Company ID"] = productName.Rows[0]["prd_insurerName"];
                                    myDataRow["ProdIndID"] = productName.Rows[0]["prd_internalId"];

                                }
                                else
                                {
                                    myDataRow["Product"] = "";
                                }
                            }
                        }
                        else
                        {
                            myDataRow["Product"] = "";
                        }
                    }
                    else
                    {
                        myDataRow["Product"] = "";
                    }
                    // Offered Id carries ofp_id, the key that btnDelete_Click later uses to delete
                    // the row.
                    myDataRow["Offered Id"] = DT.Rows[i]["ofp_id"];
                    myDataTable.Rows.Add(myDataRow);

                }
            }
            grdProducts.DataSource = myDataTable.DefaultView;
            grdProducts.DataBind();

            #region Script

            string script = "";
            script += "<Script language='javascript'>";
            // Passes the number of bound rows to FillValues in the parent window, e.g.
            // FillValues(3) for three offered products.
            script += "window.parent.FillValues(" + grdProducts.Rows.Count + ")";
            script += "</Script>";
            ClientScript.RegisterStartupScript(this.GetType(), "JScript", script);
            #endregion
        }
        catch
        {
        }
    }

    /// <summary>
    /// For each checked row, registers a call to the client function CallDhtlForms with that row's
    /// values as a query-style string. Every registration uses the key "Jscript", and
    /// ClientScriptManager keeps only the first script registered for a given type and key.
    /// </summary>
    protected void btnUpdateProd_Click(object sender, EventArgs e)
    {
        if (grdProducts.Rows.Count != 0)
        {
            int count = 0;
            foreach (GridViewRow GridRow in grdProducts.Rows)
            {
                CheckBox chkProd = (CheckBox)grdProducts.Rows[GridRow.RowIndex].FindControl("chkProd");
                if (chkProd.Checked)
                {
                    Label lblProdId = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblProdId");
                    Label lblProductType = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblProductType");
                    Label lblProduct = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblProduct");
                    Label lblProductAmount = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblProductAmount");
                    Label lblCompany = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblCompany");
                    Label lblCompanyID = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblCompanyID");
                    Label lblIntPID = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblIntPID");

                    count++;
                    #region Script
                    string script = "";
                    script += "<script language='javascript'>";
                    // The values are joined as id=…&ProductType=…&… and then encoded so the whole
                    // string fits in the single-quoted JavaScript argument.
                    script += "CallDhtlForms('UPDATE','" + HttpUtility.JavaScriptStringEncode("id=" + lblProdId.Text + "&ProductType=" + lblProductType.Text + "&ProductAmount=" + lblProductAmount.Text + "&prod=" + lblProduct.Text + "&Comp=" + lblCompany.Text + "&CompID=" + lblCompanyID.Text + "&PID=" + lblIntPID.Text) + "')";

                    script += "</script>";
                    ClientScript.RegisterStartupScript(this.GetType(), "Jscript", script);
                    #endregion
                }
            }
            // Only shows the alert when at least one grid row exists but none was checked.
            if (count == 0)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "Jscript", "<script>alert('Choose One Product For Update')</script>");
                return;
            }
        }
        else
        {
            ClientScript.RegisterStartupScript(this.GetType(), "Jscript", "<script>alert('No Product Available For Update')</script>");
        }
    }

    /// <summary>
    /// Deletes every checked row from tbl_trans_offeredProduct by its ofp_id, then rebuilds the
    /// grid. It relies on Session["LeadId"] having been set by ShowInformation on the first load.
    /// </summary>
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        int i = 0;
        if (grdProducts.Rows.Count != 0)
        {
            foreach (GridViewRow GridRow in grdProducts.Rows)
            {
                CheckBox chkProd = (CheckBox)grdProducts.Rows[GridRow.RowIndex].FindControl("chkProd");
                if (chkProd.Checked)
                {
                    Label lblProdId = (Label)grdProducts.Rows[GridRow.RowIndex].FindControl("lblProdId");
                    // The label holds the row's Offered Id, i.e. ofp_id from FillProductDetails.
                    oDBEngine.DeleteValue("tbl_trans_offeredProduct", " ofp_id='" + SqlText(lblProdId.Text) + "'");
                    i++;
                }

            }

            if (i == 0)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "Jscript", "<script>alert('Choose At Least One Product For Delete')</script>");
            }

            // The grid is rebuilt even when nothing was checked, so it always reflects the table
            // after this postback.
            if (Session["SalesVisitID"] != null)
            {
                FillProductDetails(Session["LeadId"].ToString(), Session["SalesVisitID"].ToString());
            }
            else
            {
                FillProductDetails(Session["LeadId"].ToString(), "");
            }

        }
        else
        {
            ClientScript.RegisterStartupScript(this.GetType(), "Jscript", "<script>alert('No Product Available For Delete')</script>");
        }
        // height1() is the client function run after a delete, whereas Page_Load registers
        // height() under the same key.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "test", "<script language='javascript'>height1();</script>");
    }
    protected void grdProducts_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            CheckBox chkProd = (CheckBox)e.Row.FindControl("chkProd");
            Label lblProdId = (Label)e.Row.FindControl("lblProdId");
            // Each checkbox tells the client function chkclicked its own offered-product id when
            // clicked.
            chkProd.Attributes.Add("onclick", "javascript:chkclicked(this,'" + lblProdId.Text + "');");
        }
    }
}

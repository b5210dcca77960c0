// DevExpress stand-in: the DevExpress ASP.NET controls are not served by any registry. Only what this
// program's pages call and their markup sets, rendered as plain HTML that posts the whole page back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using DevExpress.Data.Filtering;
using DevExpress.Web.Data;

namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        readonly string text;
        public CriteriaOperator(string text) { this.text = text; }
        public override string ToString() { return text; }
    }
}

namespace DevExpress.Web.Data
{
    public class ASPxDataDeletingEventArgs : EventArgs
    {
        public ASPxDataDeletingEventArgs(OrderedDictionary values) { Values = values; }
        public OrderedDictionary Values { get; private set; }
        public bool Cancel { get; set; }
    }

    public class ASPxDataDeletedEventArgs : EventArgs
    {
        public ASPxDataDeletedEventArgs(OrderedDictionary values, int affected) { Values = values; AffectedRecords = affected; }
        public OrderedDictionary Values { get; private set; }
        public int AffectedRecords { get; private set; }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxDateEdit : Control, IPostBackDataHandler
    {
        string posted = "";
        public string EditFormatString { get { return (string)ViewState["format"] ?? "d"; } set { ViewState["format"] = value; } }
        public object Value { get { return ViewState["value"]; } set { ViewState["value"] = value; } }
        public string Text { get { return Value is DateTime ? ((DateTime)Value).ToString(EditFormatString, CultureInfo.InvariantCulture) : posted; } }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            DateTime date;
            posted = postCollection[postDataKey];
            Value = DateTime.TryParseExact(posted, EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"text\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" />");
        }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public class GridViewColumn
    {
        public string Caption { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
        public string EditFormCaption { get; set; }
    }

    public class GridViewDataTextColumn : GridViewDataColumn { }

    // A Delete link on each row.
    public class GridViewCommandColumn : GridViewColumn { }

    public class ASPxGridViewSettings
    {
        readonly StateBag state;
        public ASPxGridViewSettings(StateBag state) { this.state = state; }
        public bool ShowFilterRow { get { return state["ShowFilterRow"] != null; } set { state["ShowFilterRow"] = value ? (object)true : null; } }
    }

    public class ASPxGridViewText
    {
        public string ConfirmDelete { get; set; }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public class ASPxGridViewAutoFilterEventArgs : EventArgs
    {
        public ASPxGridViewAutoFilterEventArgs(GridViewDataColumn column, CriteriaOperator criteria) { Column = column; Criteria = criteria; }
        public GridViewDataColumn Column { get; private set; }
        public CriteriaOperator Criteria { get; set; }
    }

    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        public ASPxGridViewClientJSPropertiesEventArgs() { Properties = new Dictionary<string, object>(); }
        public Dictionary<string, object> Properties { get; private set; }
    }

    [ParseChildren(true)]
    public class ASPxGridView : Control, IPostBackEventHandler
    {
        readonly List<GridViewColumn> columns = new List<GridViewColumn>();
        readonly ASPxGridViewText settingsText = new ASPxGridViewText();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewColumn> Columns { get { return columns; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewText SettingsText { get { return settingsText; } }
        public ASPxGridViewSettings Settings { get { return new ASPxGridViewSettings(ViewState); } }
        public string KeyFieldName { get; set; }
        public string ClientInstanceName { get; set; }
        public object DataSource { get; set; }
        public string FilterExpression { get { return (string)ViewState["FilterExpression"] ?? ""; } set { ViewState["FilterExpression"] = value; } }

        public event EventHandler<ASPxGridViewCustomCallbackEventArgs> CustomCallback;
        public event EventHandler<ASPxGridViewAutoFilterEventArgs> ProcessColumnAutoFilter;
        public event EventHandler<ASPxGridViewClientJSPropertiesEventArgs> CustomJSProperties;
        public event EventHandler<ASPxDataDeletingEventArgs> RowDeleting;
        public event EventHandler<ASPxDataDeletedEventArgs> RowDeleted;

        // The bound rows live in the view state, as the XML of a DataTable.
        DataTable Data
        {
            get
            {
                DataTable table = new DataTable();
                if (ViewState["Data"] != null) table.ReadXml(new StringReader((string)ViewState["Data"]));
                return table;
            }
            set
            {
                StringWriter xml = new StringWriter();
                value.TableName = "Row";
                value.WriteXml(xml, XmlWriteMode.WriteSchema);
                ViewState["Data"] = xml.ToString();
            }
        }

        public override void DataBind()
        {
            DataSet set = DataSource as DataSet;
            Data = (set != null ? set.Tables[0] : (DataTable)DataSource).Copy();
        }

        public void RaisePostBackEvent(string argument)
        {
            if (argument == "callback")
            {
                if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(Page.Request.Form[UniqueID + "$Parameters"]));
            }
            else if (argument.StartsWith("filter"))
            {
                int index = int.Parse(argument.Substring(6));
                GridViewDataColumn column = (GridViewDataColumn)columns[index];
                string value = Page.Request.Form[UniqueID + "$Filter" + index] ?? "";
                ASPxGridViewAutoFilterEventArgs e = new ASPxGridViewAutoFilterEventArgs(column,
                    value == "" ? null : new CriteriaOperator("[" + column.FieldName + "] Like '%" + value.Replace("'", "''") + "%'"));
                if (ProcessColumnAutoFilter != null) ProcessColumnAutoFilter(this, e);
                if (e.Criteria != null) FilterExpression = e.Criteria.ToString();
            }
            else if (argument.StartsWith("delete"))
            {
                DataTable data = Data;
                DataRow row = data.Rows.Cast<DataRow>().First(r => r[KeyFieldName].ToString() == argument.Substring(6));
                OrderedDictionary values = new OrderedDictionary();
                values[KeyFieldName] = row[KeyFieldName];
                foreach (GridViewDataColumn column in columns.OfType<GridViewDataColumn>()) values[column.FieldName] = row[column.FieldName];
                ASPxDataDeletingEventArgs e = new ASPxDataDeletingEventArgs(values);
                if (RowDeleting != null) RowDeleting(this, e);
                if (e.Cancel) return;
                data.Rows.Remove(row);
                Data = data;
                // AffectedRecords is always 1 here, whereas ASPxGridView reports what its data
                // source returned; no data source is updated, and only the view-state copy loses
                // the row.
                if (RowDeleted != null) RowDeleted(this, new ASPxDataDeletedEventArgs(values, 1));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
        }

        string PostBack(string argument)
        {
            Page.ClientScript.RegisterForEventValidation(UniqueID, argument);
            return HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackEventReference(this, argument));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ASPxGridViewClientJSPropertiesEventArgs js = new ASPxGridViewClientJSPropertiesEventArgs();
            if (CustomJSProperties != null) CustomJSProperties(this, js);
            StringBuilder html = new StringBuilder("<table id=\"" + ClientID + "\" border=\"1\"><tr>");
            foreach (GridViewColumn column in columns) html.Append("<th>" + HttpUtility.HtmlEncode(column.Caption) + "</th>");
            html.Append("</tr>");
            if (Settings.ShowFilterRow)
            {
                html.Append("<tr>");
                for (int i = 0; i < columns.Count; i++)
                    html.Append(!(columns[i] is GridViewDataColumn) ? "<td></td>" : "<td><input type=\"text\" name=\"" + UniqueID + "$Filter" + i + "\" value=\""
                        + HttpUtility.HtmlAttributeEncode(Page.Request.Form[UniqueID + "$Filter" + i]) + "\" onchange=\"" + PostBack("filter" + i) + "\" /></td>");
                html.Append("</tr>");
            }
            // Every row that passes the filter goes into one table with no paging, unlike
            // ASPxGridView, which shows ten rows a page by default.
            foreach (DataRow row in Data.Select(FilterExpression))
            {
                html.Append("<tr>");
                foreach (GridViewColumn column in columns)
                {
                    GridViewDataColumn data = column as GridViewDataColumn;
                    html.Append(data != null ? "<td>" + HttpUtility.HtmlEncode(row[data.FieldName].ToString()) + "</td>"
                        : "<td><a href=\"#\" onclick=\"if (confirm('" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(SettingsText.ConfirmDelete)) + "')) "
                            + PostBack("delete" + row[KeyFieldName]) + "; return false;\">Delete</a></td>");
                }
                html.Append("</tr>");
            }
            PostBack("callback");
            html.Append("</table><input type=\"hidden\" name=\"" + UniqueID + "$Parameters\" id=\"" + ClientID + "_Parameters\" /><script type=\"text/javascript\">var "
                + ClientInstanceName + " = { PerformCallback: function (p) { document.getElementById('" + ClientID + "_Parameters').value = p; "
                + Page.ClientScript.GetPostBackEventReference(this, "callback") + "; }");
            foreach (KeyValuePair<string, object> property in js.Properties)
                html.Append(", " + property.Key + ": '" + HttpUtility.JavaScriptStringEncode(Convert.ToString(property.Value)) + "'");
            writer.Write(html.Append(" };</script>").ToString());
        }
    }
}

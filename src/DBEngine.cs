/*
 * Runs SQL assembled from table, field, filter and order text on one connection string: the
 * constructor argument, or the DBConnectionDefault app setting when that is null or empty. Reads
 * go through the four-argument GetDataTable, whose SqlDataAdapter opens and closes the connection
 * itself. PopulateData, GetFieldValue and GetDate build on it, while DeleteValue opens its own
 * connection and returns the number of rows affected.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;

public class DBEngine
{
    string strConnection;

    public DBEngine(string connection)
    {
        strConnection = string.IsNullOrEmpty(connection) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connection;
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable(table, fields, where, null);
    }

    public DataTable GetDataTable(string table, string fields, string where, string orderBy)
    {
        // A null where or orderBy leaves its clause out; e.g. table "t", fields "a, b" and where
        // "x = 1" give "select a, b from t where x = 1".
        string sql = "select " + fields + " from " + table;
        if (where != null) sql += " where " + where;
        if (orderBy != null) sql += " order by " + orderBy;
        DataTable dt = new DataTable();
        using (SqlDataAdapter da = new SqlDataAdapter(sql, strConnection))
        {
            da.Fill(dt);
        }
        return dt;
    }

    public DataSet PopulateData(string fields, string table, string where)
    {
        DataSet ds = new DataSet();
        ds.Tables.Add(GetDataTable(table, fields, where));
        return ds;
    }

    // The values of the first count fields of each matching row; "n" at [0,0] when no row matches.
    public string[,] GetFieldValue(string table, string fields, string where, int count)
    {
        DataTable dt = GetDataTable(table, fields, where);
        // Callers must test [0,0] for "n" before reading rows, because a single matching row read
        // with count 1 also comes back as a one-by-one array.
        if (dt.Rows.Count == 0) return new string[,] { { "n" } };
        string[,] values = new string[dt.Rows.Count, count];
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < count; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    public int DeleteValue(string table, string where)
    {
        using (SqlConnection con = new SqlConnection(strConnection))
        {
            SqlCommand cmd = new SqlCommand("delete from " + table + " where " + where, con);
            con.Open();
            return cmd.ExecuteNonQuery();
        }
    }

    public DateTime GetDate()
    {
        // getdate() is wrapped in a derived table so that the "select fields from table" form can
        // run it: "select d from (select getdate() as d) as t".
        return Convert.ToDateTime(GetDataTable("(select getdate() as d) as t", "d", null).Rows[0][0]);
    }

    // The server's time in SQL Server's style 113: dd mon yyyy hh:mi:ss:mmm.
    public string GetDate(int style)
    {
        // E.g. a time of 14:07:09.123 ends as "14:07:09:123", with the milliseconds after a colon;
        // InvariantCulture keeps the month abbreviation in English.
        return GetDate().ToString("dd MMM yyyy HH:mm:ss:fff", CultureInfo.InvariantCulture);
    }

    // Sends a visitor who is not signed in to the sign-in screen, and back to url after it.
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        if (context.Session["userid"] == null)
            context.Response.Redirect("~/signin.axd?ReturnUrl=" + HttpUtility.UrlEncode(url));
    }
}

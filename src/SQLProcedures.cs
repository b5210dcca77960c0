/*
 * Runs one stored procedure on the DBConnectionDefault connection, with parameters taken from
 * three parallel arrays, and returns ExecuteNonQuery's count.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public class SQLProcedures
{
    // Runs the procedure with the parameters up to the first empty name: type "I" as int, else varchar.
    public static int SelectProcedureArr(string procedure, string[] InputName, string[] InputType, string[] InputValue)
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(procedure, con);
            cmd.CommandType = CommandType.StoredProcedure;
            // 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;
            // E.g. names {"a", "", "b"} send only @a; InputType and InputValue must be at least as
            // long as the named part.
            for (int i = 0; i < InputName.Length && !string.IsNullOrEmpty(InputName[i]); i++)
            {
                if (InputType[i] == "I")
                    cmd.Parameters.Add("@" + InputName[i], SqlDbType.Int).Value = Convert.ToInt32(InputValue[i]);
                else
                    cmd.Parameters.Add("@" + InputName[i], SqlDbType.VarChar).Value = InputValue[i];
            }
            con.Open();
            return cmd.ExecuteNonQuery();
        }
    }
}

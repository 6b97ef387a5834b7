/*
 * Runs SQL Server queries and commands for the application through one connection per instance,
 * built from the "fkr_cs" connection string. Most execution methods go through GetConnectionUdl
 * and close the connection when they finish. GetConnectionUdl reopens the same connection object
 * on the next call. The class also holds a Windows Forms error box and a helper that reformats
 * year-month-day date strings.
 */
namespace cydevel
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Windows.Forms;
    using System.Configuration;
    using System.Data.SqlClient;
    internal class work_with_oledb
    {
        /// <summary>
        /// Created lazily by create_static_conn or ExecSQL_nonquery_static and kept for the life of
        /// this instance; every method here that calls GetConnectionUdl uses this object.
        /// </summary>
        public SqlConnection conn_static = null;

        /// <summary>
        /// The first call creates and opens the connection. Later calls reopen it if a previous
        /// method closed it.
        /// </summary>
        public SqlConnection GetConnectionUdl()
        {
            // Its only result is true, or it throws, so the return value is not checked.
            create_static_conn();
            if (conn_static != null)
            {
                if (conn_static.State == System.Data.ConnectionState.Closed)
                {
                    conn_static.Open();
                }
            }  
                
            return conn_static;
        }

        /// <summary>
        /// The caught exception is replaced by a plain Exception carrying only its message, so the
        /// original type and inner details do not reach the caller.
        /// </summary>
        private void CloseConnection(SqlConnection conn)
        {
            try
            {
                conn.Close();
            }
            catch (Exception exception1)
            {
                throw new Exception(exception1.Message);
            }
        }

        /// <summary>
        /// Uses the caller's connection and does not close it; the adapter opens a closed
        /// connection for the fill and closes it again, but leaves an already open one open.
        /// </summary>
        public DataTable ExecSQL_query2(SqlConnection conn, string sql_text)
        {
            DataTable table = new DataTable("tmp");
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql_text, conn))
            {
                // 3600 seconds, so a query may run for up to one hour before timing out.
                adapter.SelectCommand.CommandTimeout = 3600;
                adapter.Fill(table);
            }
            return table;
        }

        public DataTable ExecSQL_query(string sql_text)
        {
            SqlConnection conn = GetConnectionUdl();
            SqlDataAdapter adapter = new SqlDataAdapter(sql_text, conn);
            DataTable table = new DataTable("tmp");
            try
            {
                adapter.Fill(table);
            }
            finally
            {
                conn.Close();
            }
            return table;
        }

        public string ExecSQL_nonquery_parameter(string sql_text)
        {
            SqlConnection conn = GetConnectionUdl();
 
            SqlCommand cm = new SqlCommand(sql_text, conn);
            object cm_res;
            try
            {
                cm_res = cm.ExecuteScalar();
            }
            finally
            {
                conn.Close();
            }
            // A query that returns no rows gives null, and so an empty string.
            return Convert.ToString(cm_res);
        }

        public void ExecSQL_identity_insert(string sql_text, string sql_text_1, string sql_text_2)
        {
            // A fresh instance gets its own connection, separate from this instance's conn_static.
            SqlConnection conn = new work_with_oledb().GetConnectionUdl();

            // All three commands share one connection and run in order: setup, main insert,
            // teardown. If the insert throws, the teardown command is skipped; the connection is
            // closed all the same.
            try
            {
                SqlCommand cm_1 = new SqlCommand(sql_text_1, conn);
                cm_1.ExecuteNonQuery();

                SqlCommand cm = new SqlCommand(sql_text, conn);
                cm.ExecuteNonQuery();

                SqlCommand cm_2 = new SqlCommand(sql_text_2, conn);
                cm_2.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        public void ExecSQL_nonquery(string sql_text)
        {
            SqlConnection conn = GetConnectionUdl();
           
            SqlCommand cm = new SqlCommand(sql_text, conn);
            try
            {
                cm.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        public void ExecSQL_nonquery_static(string sql_text)
        {
            if (conn_static == null)
            {
                // Builds the connection from the "fkr_cs" config entry and leaves it open after the
                // command.
                conn_static = new SqlConnection(ConfigurationManager.ConnectionStrings["fkr_cs"].ConnectionString);
                conn_static.Open();
            }

            SqlCommand cm = new SqlCommand(sql_text, conn_static);
            cm.ExecuteNonQuery();
        }

        /// <summary>
        /// On failure the field is reset to null before rethrowing, so the next call tries to
        /// connect again instead of keeping a half-built connection.
        /// </summary>
        public bool create_static_conn()
        {
            if (conn_static == null)
            {
                try
                {
                    conn_static = new SqlConnection(ConfigurationManager.ConnectionStrings["fkr_cs"].ConnectionString);

                    conn_static.Open();
                }
                catch (Exception ex)
                {
                    conn_static = null;
                    throw ex;
                }
            }

            return true;
        }

        public static string appPath = Path.GetDirectoryName(Application.ExecutablePath);
        public static string fileNameUDL = "";
        public void show_err_exception(Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns an empty string for blank input and for anything that is not a string in exact
        /// year-month-day form. Otherwise it returns the same date as day.month.year text.
        /// </summary>
        public object ConvertMyDate(object e_date)
        {
            // DBNull.Value also prints as an empty string, so database nulls are caught here.
            if (e_date.ToString() == "")
                return "";

            if (System.DBNull.Value.Equals(e_date))
                return "";

            // Код для случая, когда 2013-08-21
            try 
            {
                // A non-string value fails the cast, and a string in any other format fails
                // ParseExact. Both land in the catch.
                DateTime dt = DateTime.ParseExact((string)e_date, "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                e_date = dt.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            catch(Exception)
            {
                return "";
            }
            return e_date;
        }
    } 
}

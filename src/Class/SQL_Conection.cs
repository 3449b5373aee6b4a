/*
 * Runs stored procedures against the database named by the DB_connect app setting and returns
 * either a result table or an output message. Each instance owns one SqlConnection, built when the
 * instance is created. Each method attaches that connection to a fresh command and lets
 * SqlDataAdapter.Fill open and close it, so no explicit Open is needed. The string method turns
 * failures into a "FAILED: " message, while both table methods record the error text and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace NFLcito_WEBAPI.Class
{
    public class SQL_Conection
    {
        /// <summary>
        /// If DB_connect is missing, the failure shows only when a command first runs, not here.
        /// </summary>
        private SqlConnection connection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DB_connect"]);
        private string err = string.Empty;

        public string Execute_Store_Procedure_With_Parameters_String(string store_procedure_name, List<SqlParameter> parameter_list)
        {
            DataTable result = new DataTable();
            string OutMessage = "";
            bool factura_previsional = false;
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    cmd.Connection = connection;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = store_procedure_name;
                    // Zero means no time limit: the call waits as long as the procedure runs.
                    cmd.CommandTimeout = 0;

                    foreach (SqlParameter parameter in parameter_list)
                    {
                        cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                    }

                    if (factura_previsional)
                    {
                        cmd.Parameters.Add("@Out_Code", SqlDbType.Int);
                        cmd.Parameters["@Out_Code"].Direction = ParameterDirection.Output;
                    }
                    // Every procedure called through this method receives an @Out_Message output
                    // parameter in addition to the caller's list.
                    cmd.Parameters.Add("@Out_Message", SqlDbType.NVarChar, int.MaxValue);
                    cmd.Parameters["@Out_Message"].Direction = ParameterDirection.Output;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(result);
                        // Output values are set only after the results have been read, so this
                        // read must follow Fill. A NULL message arrives as DBNull, the cast
                        // throws, and the catch returns a FAILED string instead.
                        OutMessage = (string)cmd.Parameters["@Out_Message"].Value;
                    }

                }
            }
            catch (Exception ex)
            {
                // Uses only ex.Message, so the text carries no stack trace.
                OutMessage = "FAILED: An error has occured in method Execute_Store_Procedure_With_Parameters_String | Error: " + ex.Message;
            }
            return OutMessage;
        }
        public DataTable Execute_Store_Procedure_Without_Parameters_DataTable(string store_procedure_name)
        {
            DataTable result = new DataTable();
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    cmd.Connection = connection;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = store_procedure_name;
                    cmd.CommandTimeout = 0;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(result);
                    }

                }
            }
            catch (Exception ex)
            {
                // Keeps the full exception text in err, then rethrows with the original stack
                // trace.
                err = ex.ToString();
                throw;
            }
            return result;
        }

        public DataTable Execute_Store_Procedure_With_Parameters_DataTable(string store_procedure_name, List<SqlParameter> parameter_list)
        {
            DataTable result = new DataTable();
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = store_procedure_name;
                    cmd.CommandTimeout = 0;

                    foreach (SqlParameter parameter in parameter_list)
                    {
                        cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                    }

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(result);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.ToString();
                throw;
            }

            return result;
        }
    }
}

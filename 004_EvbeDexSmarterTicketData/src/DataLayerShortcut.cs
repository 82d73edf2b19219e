/*
 * Runs SQL text or stored procedures against MySQL or SQL Server, choosing per call from
 * DataLayerGenerator_Settings.IsMySQLDirect. Every call runs inside a DataLayerImpersonate scope
 * built from DataLayerGenerator_Settings.DBSTRING, so any Windows impersonation covers the
 * connection and is undone afterwards. The MySQL path rewrites query and parameters with
 * ConvertParametersToMySQLDirect and opens its own connection per call. The SQL Server path passes
 * the original arguments to SqlHelper with Constants.SqlConString.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;
using EvbeDex.SmarterTicket.Data;
using System.Data;
using System.Data.SqlClient;

namespace EvbeDex.SmarterTicket.Data {
    public class DataLayerShortcut {

        public static int ExecuteNonQuery(string query, params SqlParameter[] parameters) {
            using (new DataLayerImpersonate()) {
                if (DataLayerGenerator_Settings.IsMySQLDirect) {
                    // Callers pass SqlParameter for both backends; on MySQL only the converted
                    // query and parameter list reach the command.
                    var converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

                    int result = 0;
                    MySqlConnection con = null;
                    MySqlCommand cmd = null;

                    try {
                        con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        con.Open();

                        cmd = new MySqlCommand(converted.query, con);
                        cmd.CommandType = CommandType.Text;
                        foreach (MySqlParameter param in converted.parameters)
                            cmd.Parameters.Add(param);

                        result = cmd.ExecuteNonQuery();
                    } finally {
                        if (cmd != null)
                            cmd.Dispose();
                        if (con != null) {
                            con.Close();
                            con.Dispose();
                        }
                    }

                    return result;
                } else {
                    return SqlHelper.ExecuteNonQuery(Constants.SqlConString, CommandType.Text, query, parameters);
                }
            }
        }


        public static int ExecuteNonQuerySproc(string sprocName, params SqlParameter[] parameters) {
            using (new DataLayerImpersonate()) {
                // Stored procedures work only on the SQL Server path, so MySQL mode fails at once
                // with a plain Exception.
                if (DataLayerGenerator_Settings.IsMySQLDirect)
                    throw new Exception("Cannot call sproc with MySQL");

                return SqlHelper.ExecuteNonQuery(Constants.SqlConString, CommandType.StoredProcedure, sprocName, parameters);
            }

        }

        public static int ExecuteScalar(string query, params SqlParameter[] parameters) {
            using (new DataLayerImpersonate()) {
                if (DataLayerGenerator_Settings.IsMySQLDirect) {
                    var converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

                    int result = 0;
                    MySqlConnection con = null;
                    MySqlCommand cmd = null;

                    try {
                        con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        con.Open();

                        cmd = new MySqlCommand(converted.query, con);
                        cmd.CommandType = CommandType.Text;
                        foreach (MySqlParameter param in converted.parameters)
                            cmd.Parameters.Add(param);

                        // Convert.ToInt32 turns a null scalar (no rows) into 0, but throws on
                        // DBNull or a non-numeric value.
                        result = Convert.ToInt32(cmd.ExecuteScalar());
                    } finally {
                        if (cmd != null)
                            cmd.Dispose();
                        if (con != null) {
                            con.Close();
                            con.Dispose();
                        }
                    }

                    return result;
                } else {
                    return Convert.ToInt32(SqlHelper.ExecuteScalar(Constants.SqlConString, CommandType.Text, query, parameters));
                }
            }
        }

    }
}

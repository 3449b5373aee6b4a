/*
 * Turns each database operation the API needs into a call to a named stored procedure through
 * SQL_Conection. The write operations (schedules, selections, login, date strings) fill a
 * List<SqlParameter> from their arguments and return the procedure's @Out_Message text, or a
 * string starting with "FAILED: " when something throws. The read operations return the
 * procedure's rows as a DataTable and let exceptions reach the caller. Every method creates its
 * own SQL_Conection, so no connection or state is shared between calls and the methods can be
 * called in any order. Stored-procedure parameters are bound by name, so the order of each list
 * does not matter.
 */
using NFLcito_WEBAPI.Class;
using NFLcito_WEBAPI.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;


namespace NFLcito_WEBAPI.Class
{
    public class SQLRequests
    {

        public string PostSchedule(GameViewModel parameters)
        {

            string result = null;
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            try
            {
                // The SqlDbType and Size set on these parameters do not reach the database,
                // because SQL_Conection re-adds each one by name and value only. SqlClient
                // therefore infers the SQL type from the .NET value.
                SqlParameter parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@shortname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 50;
                // A null property gives a parameter with a null Value, which SqlClient treats as
                // not supplied. Unless the procedure declares a default, the call fails and comes
                // back as a FAILED string.
                parameter_shortname.Value = parameters.shortName;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@date";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.DateTime;
                parameter_shortname.Value = parameters.date;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@venue";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 250;
                parameter_shortname.Value = parameters.venue;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@name";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 250;
                parameter_shortname.Value = parameters.name;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@awayteamname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 5;
                parameter_shortname.Value = parameters.away_team;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@awayteamscore";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.Int;
                parameter_shortname.Value = parameters.away_score;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@hometeamname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.VarChar;
                parameter_shortname.Size = 15;
                parameter_shortname.Value = parameters.home_team;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@hometeamscore";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.VarChar;
                parameter_shortname.Size = 15;
                parameter_shortname.Value = parameters.home_score;
                parameter_list.Add(parameter_shortname);

                // SQL_Conection catches its own database errors and returns them as "FAILED: An
                // error has occured..." text, so database failures do not reach the catch below.
                result = connection.Execute_Store_Procedure_With_Parameters_String("spPost_Schedules_current_Week", parameter_list);

            }
            catch (Exception posterr)
            {
                // Reached by errors raised before the call, such as a null parameters object.
                // ToString puts the exception type and stack trace into the returned text.
                result = "FAILED: " + posterr.ToString();

            }

            return result;
        }

        /// <summary>
        /// Reads the current week's scheduled games from spGET_Schedule_Games; the DataTable holds
        /// whatever columns the procedure returns.
        /// </summary>
        public DataTable Get_sched_gms()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                // Runs the procedure with no parameters, and the adapter fill inside SQL_Conection
                // opens and closes the connection.
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_Schedule_Games");
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace, so the caller sees the
                // SqlException or configuration error directly.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Reads the teams on bye this week from spGET_ByeWk_Teams, with the same rethrow-on-error
        /// behaviour as Get_sched_gms.
        /// </summary>
        public DataTable Get_Bye_week()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_ByeWk_Teams");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Records one user's pick for a game through spPost_Teams_selected: the game id, the
        /// chosen team id, the user name and the game type id, all but the user passed as integers.
        /// </summary>
        public string PostSelections(selection parameters)
        {

            string result = null;
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            try
            {
                SqlParameter parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@id_game_fk";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.Int;
                parameter_shortname.Value = parameters.id_game_fk;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@id_team_fk";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.Int;
                parameter_shortname.Value = parameters.id_team_fk;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@user";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 100;
                parameter_shortname.Value = parameters.user;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@id_gametype_fk";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.Int;
                parameter_shortname.Value = parameters.id_gametype_fk;
                parameter_list.Add(parameter_shortname);



                // The procedure's @Out_Message is returned as is; any result set it also produces
                // is read into a table and dropped.
                result = connection.Execute_Store_Procedure_With_Parameters_String("spPost_Teams_selected", parameter_list);

            }
            catch (Exception posterr)
            {
                // Gives the same "FAILED: " prefix as the other write methods, whichever layer the
                // error came from.
                result = "FAILED: " + posterr.ToString();

            }

            return result;
        }

        /// <summary>
        /// Returns all rows from spGet_User_Picks; no user or week is passed, so any filtering
        /// happens inside the procedure.
        /// </summary>
        public DataTable Get_UserPicks()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGet_User_Picks");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the ranking rows produced by spGET_rankings, rethrowing any failure.
        /// </summary>
        public DataTable GetRankings()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_rankings");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        public string logins(string user, string pass)
        {
            string result = null;
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            try
            {
                SqlParameter parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@user";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 100;
                parameter_shortname.Value = user;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@pass";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 100;
                parameter_shortname.Value = pass;
                parameter_list.Add(parameter_shortname);

                result = connection.Execute_Store_Procedure_With_Parameters_String("spLogin", parameter_list);

            }
            catch (Exception posterr)
            {
                result = "FAILED: " + posterr.ToString();

            }

            return result;
        }

        public DataTable goodbadpicks(int week, int year)
        {
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            DataTable result = new DataTable();

            try
            {

                SqlParameter parameter_week = new SqlParameter();
                parameter_week.ParameterName = "@week";
                parameter_week.SqlDbType = System.Data.SqlDbType.Int;
                parameter_week.Value = week;
                parameter_list.Add(parameter_week);

                parameter_week = new SqlParameter();
                parameter_week.ParameterName = "@year";
                parameter_week.SqlDbType = System.Data.SqlDbType.Int;
                parameter_week.Value = year;
                parameter_list.Add(parameter_week);

                // This overload adds no @Out_Message output, so the result is only the returned
                // rows.
                result = connection.Execute_Store_Procedure_With_Parameters_DataTable("spGet_GoodBad_Picks_By_Week", parameter_list);

               
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the rows of spGET_years as a DataTable; errors propagate to the caller.
        /// </summary>
        public DataTable years()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_years");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the rows of spGET_weeks as a DataTable; errors propagate to the caller.
        /// </summary>
        public DataTable weeks()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_weeks");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        public string getDatesString(string type)
        {
            string result = null;
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            try
            {
                SqlParameter parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@week";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.VarChar;
                parameter_shortname.Size = 100;
                parameter_shortname.Value = type;
                parameter_list.Add(parameter_shortname);

                result = connection.Execute_Store_Procedure_With_Parameters_String("spGET_Dates_Strings", parameter_list);


            }
            catch (Exception posterr)
            {
                result = "FAILED: " + posterr.ToString();

            }

            return result;

        }


        /// <summary>
        /// Works like PostSchedule but for the next week's games: it calls
        /// spPost_Schedules_next_Week and sends only six values, leaving out both scores.
        /// </summary>
        public string PostNextSchedule(GameViewModel parameters)
        {

            string result = null;
            SQL_Conection connection = new SQL_Conection();
            List<SqlParameter> parameter_list = new List<SqlParameter>();
            try
            {
                SqlParameter parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@shortname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 50;
                parameter_shortname.Value = parameters.shortName;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@date";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.DateTime;
                parameter_shortname.Value = parameters.date;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@venue";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 250;
                parameter_shortname.Value = parameters.venue;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@name";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 250;
                parameter_shortname.Value = parameters.name;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@awayteamname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.NVarChar;
                parameter_shortname.Size = 5;
                parameter_shortname.Value = parameters.away_team;
                parameter_list.Add(parameter_shortname);

                parameter_shortname = new SqlParameter();
                parameter_shortname.ParameterName = "@hometeamname";
                parameter_shortname.SqlDbType = System.Data.SqlDbType.VarChar;
                parameter_shortname.Size = 15;
                parameter_shortname.Value = parameters.home_team;
                parameter_list.Add(parameter_shortname);

                // The return path matches PostSchedule: @Out_Message on success, a "FAILED: "
                // string otherwise.
                result = connection.Execute_Store_Procedure_With_Parameters_String("spPost_Schedules_next_Week", parameter_list);

            }
            catch (Exception posterr)
            {
                result = "FAILED: " + posterr.ToString();

            }

            return result;
        }

        /// <summary>
        /// Reads next week's scheduled games from spGET_Schedule_Next_Games.
        /// </summary>
        public DataTable Get_next_sched_gms()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_Schedule_Next_Games");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Reads next week's bye teams from spGET_Next_ByeWk_Teams.
        /// </summary>
        public DataTable Get_next_Bye_week()
        {

            SQL_Conection connection = new SQL_Conection();
            DataTable result = new DataTable();

            try
            {
                result = connection.Execute_Store_Procedure_Without_Parameters_DataTable("spGET_Next_ByeWk_Teams");
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

    }
}

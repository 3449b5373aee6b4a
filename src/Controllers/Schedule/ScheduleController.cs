/*
 * Exposes the pick-game HTTP API. Each action creates its own SQLRequests, calls one of its
 * methods, and returns the result through Ok. Read actions take the DataTable that SQLRequests
 * returns and project each row into a model with DataRow.Field<T>, so the column names and types
 * in the queries must match the names and CLR types used here exactly. Write actions and Login
 * pass the request data to SQLRequests and hand back its string result. No state is shared between
 * actions or requests, and any exception, from data access or from mapping, is caught and turned
 * into a 500 response that keeps only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using NFLcito_WEBAPI.Models;
using NFLcito_WEBAPI.Class;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using NFLcito_WEBAPI.Models.Schedule;

namespace NFLcito_WEBAPI.Controllers.Schedule
{
    public class ScheduleController : ApiController
    {
        /// <summary>
        /// Takes one game from the request body, since complex types bind from the body, and
        /// returns the string PostSchedule produces; that string goes through the formatter as a
        /// string value, so a JSON client gets it quoted rather than as a nested object.
        /// </summary>
        [HttpPost]
        [Route("api/Schedule/Post_Schedule")]
        public IHttpActionResult Post_Schedule(GameViewModel games)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                string json = "";
                json = myClass.PostSchedule(games);
                return this.Ok(json);
            }
            catch (Exception e)
            {
                // Only e.Message survives here; the stack trace and inner exceptions of e are
                // dropped, and whether even the message reaches the client depends on the
                // configured error-detail policy.
                return InternalServerError(new Exception(string.Format("Post_Schedule() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Returns the rows of Get_sched_gms as Schedule objects; columns are looked up by name, so
        /// a renamed or missing column throws ArgumentException and ends in the 500 below.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_Schedule_Games")]
        public IHttpActionResult GET_Schedule_Games()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable schedulegames = new DataTable();

                schedulegames = myClass.Get_sched_gms();

                List<Models.Schedule.Schedule> DatosSchedule = new List<Models.Schedule.Schedule>();
                // Field<int> and Field<DateTime> throw InvalidCastException when a value is
                // DBNull, so a single row with no score or date makes the whole request fail with
                // 500 instead of returning partial data.
                DatosSchedule = schedulegames.AsEnumerable().Select(x => new Models.Schedule.Schedule()
                {
                    id_game_match_pk = x.Field<int>("id_game_match_pk"),
                    id_away_team = x.Field<int>("id_away_team"),
                    score_away = x.Field<int>("score_away"),
                    away_name = x.Field<string>("away_name"),
                    away_logo = x.Field<string>("away_logo"),
                    game_name = x.Field<string>("game_name"),
                    game_date = x.Field<DateTime>("game_date"),
                    home_logo = x.Field<string>("home_logo"),
                    home_name = x.Field<string>("home_name"),
                    score_home = x.Field<int>("score_home"),
                    id_home_team = x.Field<int>("id_home_team")
                }).ToList();
                return this.Ok(DatosSchedule);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_Schedule_Games() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Maps each row of Get_Bye_week into a ByeWeekTeams, keeping the week and year that each
        /// row carries.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/byeweek")]
        public IHttpActionResult GET_byeweek()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable schedulegames = new DataTable();

                schedulegames = myClass.Get_Bye_week();

                List<ByeWeekTeams> DatosSchedule = new List<ByeWeekTeams>();
                // ToList forces the projection here, inside the try, so a casting error is caught
                // by this action's catch; a lazy sequence would only fail later, during
                // serialization, outside it.
                DatosSchedule = schedulegames.AsEnumerable().Select(x => new ByeWeekTeams()
                {
                    id_team_pk = x.Field<int>("id_team_pk"),
                    team_logo = x.Field<string>("team_logo"), 
                    team_name = x.Field<string>("team_name"),
                    week = x.Field<int>("week"),
                    year = x.Field<int>("year")
                }).ToList();
                return this.Ok(DatosSchedule);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_Schedule_Games() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Records one pick: the body carries the game id, the chosen team id, the user name and
        /// the game type id, which go unchanged to PostSelections, and its string result is
        /// returned as a string value.
        /// </summary>
        [HttpPost]
        [Route("api/Schedule/Post_Selection_User")]
        public IHttpActionResult Post_Selection_User(selection games)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                string json = "";
                json = myClass.PostSelections(games);
                return this.Ok(json);
            }
            catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("Post_Schedule() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Takes no parameters and returns every row Get_UserPicks yields, one display_picks per
        /// row.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_User_picks")]
        public IHttpActionResult GET_User_picks()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable schedulegames = new DataTable();

                schedulegames = myClass.Get_UserPicks();

                List<display_picks> DatosSchedule = new List<display_picks>();
                // The query's image column becomes user_photo here, so the JSON property name
                // differs from the SQL column name.
                DatosSchedule = schedulegames.AsEnumerable().Select(x => new display_picks()
                {
                    username = x.Field<string>("username"),
                    user_photo = x.Field<string>("image"),
                    points = x.Field<int>("points"),
                    logo = x.Field<string>("logo"),
                    pick_result = x.Field<int>("pick_result"),
                    gameqty = x.Field<int>("gameqty")
                }).ToList();
                return this.Ok(DatosSchedule);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_User_picks() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Returns the ranking table in the row order GetRankings gives it; no sorting happens
        /// here.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_Rankings")]
        public IHttpActionResult GET_Rankings()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable rankings = new DataTable();

                rankings = myClass.GetRankings();

                List<rankings> DatosRankings = new List<rankings>();
                // place must arrive as a 64-bit integer, because Field<Int64> fails on a 32-bit
                // column; Convert.ToInt32 then narrows it, for example 3L becomes 3, and throws
                // OverflowException only above Int32.MaxValue.
                DatosRankings = rankings.AsEnumerable().Select(x => new rankings()
                {
                    place = Convert.ToInt32(x.Field<Int64>("place")),
                    username = x.Field<string>("username"),
                    image = x.Field<string>("image"),
                    points = x.Field<int>("points")
                }).ToList();
                return this.Ok(DatosRankings);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_Rankings() - Unexpected error: {0}", e.Message)));
            }
        }


        /// <summary>
        /// Only user and pass from the body go to logins, and token is not read. An empty body
        /// leaves credentials null, so reading credentials.user throws and the catch answers 500;
        /// otherwise the string from logins is returned unchanged.
        /// </summary>
        [HttpPost]
        [Route("api/Schedule/Login")]
        public IHttpActionResult Login(login credentials)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                string logado = "";
                logado = myClass.logins(credentials.user, credentials.pass);

                return this.Ok(logado);
            }
            catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("Login() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// week and year are simple types, so Web API binds them from the query string, as in
        /// ?week=5&amp;year=..., and a request missing either one is not matched to this action.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_goodbad_ByWeek")]
        public IHttpActionResult GET_goodbad_ByWeek(int week, int year)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable rankings = new DataTable();

                rankings = myClass.goodbadpicks(week, year);
                List<goodbadpicks> DatosGoodBad = new List<goodbadpicks>();
                // The query must name its counts goods and bads; they are exposed as good and bad.
                DatosGoodBad = rankings.AsEnumerable().Select(x => new goodbadpicks()
                {
                    username = x.Field<string>("username"),
                    image = x.Field<string>("image"),
                    good = x.Field<int>("goods"),
                    bad = x.Field<int>("bads")
                }).ToList();
                return this.Ok(DatosGoodBad);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_goodbad_ByWeek() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Returns the DataTable itself with no model class, so the shape of the response follows
        /// the query's columns and the configured formatter.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_years")]
        public IHttpActionResult GET_years()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable Years = new DataTable();

                Years = myClass.years();               
                return this.Ok(Years);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_years() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Same pass-through as GET_years: the table from weeks goes straight to Ok.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_weeks")]
        public IHttpActionResult GET_weeks()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable Weeks = new DataTable();

                Weeks = myClass.weeks();               
                return this.Ok(Weeks);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_weeks() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// type comes from the query string and is passed to getDatesString without any check here;
        /// the string it returns is sent back as a string value.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_datesString")]
        public IHttpActionResult GET_datesString(string type)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                string dates = "";

                dates = myClass.getDatesString(type);              
                return this.Ok(dates);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_datesString() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Same flow as Post_Schedule, but the game goes to PostNextSchedule.
        /// </summary>
        [HttpPost]
        [Route("api/Schedule/Post_NextSchedule")]
        public IHttpActionResult Post_NextSchedule(GameViewModel games)
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                string json = "";
                json = myClass.PostNextSchedule(games);
                return this.Ok(json);
            }
            catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("Post_NextSchedule() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Uses the same Schedule model as GET_Schedule_Games but reads no score columns, so
        /// score_away and score_home go out as 0 for every game.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/GET_Next_Schedule_Games")]
        public IHttpActionResult GET_Next_Schedule_Games()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable schedulegames = new DataTable();

                schedulegames = myClass.Get_next_sched_gms();

                List<Models.Schedule.Schedule> DatosSchedule = new List<Models.Schedule.Schedule>();
                DatosSchedule = schedulegames.AsEnumerable().Select(x => new Models.Schedule.Schedule()
                {
                    id_game_match_pk = x.Field<int>("id_game_match_pk"),
                    id_away_team = x.Field<int>("id_away_team"),
                    away_name = x.Field<string>("away_name"),
                    away_logo = x.Field<string>("away_logo"),
                    game_name = x.Field<string>("game_name"),
                    game_date = x.Field<DateTime>("game_date"),
                    home_logo = x.Field<string>("home_logo"),
                    home_name = x.Field<string>("home_name"),
                    id_home_team = x.Field<int>("id_home_team")
                }).ToList();
                return this.Ok(DatosSchedule);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_Next_Schedule_Games() - Unexpected error: {0}", e.Message)));
            }
        }

        /// <summary>
        /// Same mapping as GET_byeweek, with rows taken from Get_next_Bye_week instead.
        /// </summary>
        [HttpGet]
        [Route("api/Schedule/byeNextweek")]
        public IHttpActionResult GET_nextbyeweek()
        {
            try
            {
                SQLRequests myClass = new SQLRequests();
                DataTable schedulegames = new DataTable();

                schedulegames = myClass.Get_next_Bye_week();

                List<ByeWeekTeams> DatosSchedule = new List<ByeWeekTeams>();
                DatosSchedule = schedulegames.AsEnumerable().Select(x => new ByeWeekTeams()
                {
                    id_team_pk = x.Field<int>("id_team_pk"),
                    team_logo = x.Field<string>("team_logo"), 
                    team_name = x.Field<string>("team_name"),
                    week = x.Field<int>("week"),
                    year = x.Field<int>("year")
                }).ToList();
                return this.Ok(DatosSchedule);
            }
             catch (Exception e)
            {
                return InternalServerError(new Exception(string.Format("GET_nextbyeweek() - Unexpected error: {0}", e.Message)));
            }
        }
    }
}

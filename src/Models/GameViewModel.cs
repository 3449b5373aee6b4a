/*
 * Plain data classes that Web API fills from JSON request bodies, or that ScheduleController fills
 * from query rows and serializes back. GameViewModel is the body of both schedule POST actions,
 * selection is the body of the pick POST, and login is the body of Login. ByeWeekTeams,
 * display_picks, rankings and goodbadpicks are built row by row from DataTables, and their
 * property names sometimes differ from the columns they come from.
 */
using System.Collections.Generic;
using System;

namespace NFLcito_WEBAPI.Models
{
    public class GameViewModel
    {

        public string shortName { get; set; }
        public DateTime date { get; set; }
        public string venue { get; set; }
        public string name { get; set; }
        public string away_team { get; set; }
        /// <summary>
        /// A score missing from the posted JSON binds as 0, so an unplayed game and a score of 0
        /// look the same here.
        /// </summary>
        public int away_score { get; set; }
        public string home_team { get; set; }
        public int home_score { get; set; }
    }

    public class ByeWeekTeams
    {
        public int id_team_pk { get; set; }
        public string team_logo { get; set; }
        public string team_name { get; set; }
        public int week { get; set; }
        public int year { get; set; }
    }

    public class sched
    {
        public List<GameViewModel> schedule { get; set; }
    }
    public class awayTeam
    {
        public string name { get; set; }
        public int score { get; set; }
    }


    public class homeTeam
    {
        public string name { get; set; }
        public int score { get; set; }
    }

    public class selection
    {
        public int id_game_fk { get; set; }
        public int id_team_fk { get; set; }
        public string user { get; set; }
        public int id_gametype_fk { get; set; }
    }

    public class display_picks
    {
        public string username { get; set; }
        public string user_photo { get; set; }
        public int points { get; set; }
        public string logo { get; set; }
        public int pick_result { get; set; }
        public int gameqty { get; set; }


    }
    public class display_picks_with_User
    {
        public string user_photo { get; set; }
        public List<display_picks> selections { get; set; }
    }

    public class rankings
    {
        /// <summary>
        /// Filled from a 64-bit place column that is narrowed with Convert.ToInt32.
        /// </summary>
        public int place { get; set; }
        public string username { get; set; }
        public string image { get; set; }
        public int points { get; set; }
    }

    public class login
    {
        public string user { get; set; }
        public string pass { get; set; }
        public string token { get; set; }
    }

    public class goodbadpicks
    {
        public string username { get; set; }
        public string image { get; set; }
        public int good { get; set; }
        public int bad { get; set; }
    }
}

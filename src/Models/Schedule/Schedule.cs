/*
 * One game row as returned by the schedule GET actions; GET_Schedule_Games fills every property,
 * while GET_Next_Schedule_Games leaves score_away and score_home at their default of 0.
 */
using System;

namespace NFLcito_WEBAPI.Models.Schedule
{
    public class Schedule
    {
        public int id_game_match_pk { get; set; }
        public int id_away_team { get; set; }
        public int score_away { get; set; }
        public string away_name { get; set; }
        public string away_logo { get; set; }  
        public string game_name { get; set; }
        public DateTime game_date { get; set; }
        public string home_logo { get; set; }
        public string home_name { get; set; }
        public int score_home { get; set; }
        public int id_home_team { get; set; }
    }
}

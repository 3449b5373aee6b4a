/*
 * Integration tests of the api/Schedule routes against the running site and its MariaDB database.
 * ScheduleData, an xUnit class fixture, adds two users straight into the database and, once before
 * the tests, posts a game of today, a game of next week and one pick for each user. Every name
 * carries a random run id, so the tests can pick their own rows out of route answers that also
 * hold earlier runs. Some tests add their own games, users or picks, and one renames the
 * selections table for a while, relying on this class's tests running one at a time.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using MySqlConnector;

namespace NFLcito.Tests;

// Games of this week and next week, two users and their picks, posted once through the routes.
public class ScheduleData : IAsyncLifetime
{
    /// <summary>
    /// Read once, so the fixture's game dates and the Current and Next weeks all rest on the same
    /// day, even if the run crosses midnight.
    /// </summary>
    public static readonly DateTime Today = DateTime.Today;
    /// <summary>
    /// The first 8 of the GUID's 32 hex digits, e.g. "3f2a9c1b", giving usernames such as
    /// "win_3f2a9c1b" and unique game names for this run.
    /// </summary>
    public readonly string Run = Guid.NewGuid().ToString("N")[..8];
    public string Winner => "win_" + Run;
    public string Loser => "lose_" + Run;
    /// <summary>
    /// The routes' answers from InitializeAsync, kept so that the tests, not the fixture, assert
    /// them.
    /// </summary>
    public string PostedGame, PostedNext, WinnerPick, LoserPick;
    public JsonNode Game;

    /// <summary>
    /// Users come first because a pick for an unknown user is refused, and the game must be read
    /// back for its ids before either pick.
    /// </summary>
    public async Task InitializeAsync()
    {
        await AddUser(Winner);
        await AddUser(Loser);
        PostedGame = await PostGame("Post_Schedule", "KC at BUF " + Run, Today.AddHours(12), "KC", 17, "BUF", 24);
        PostedNext = await PostGame("Post_NextSchedule", "DAL at NYG " + Run, Today.AddDays(7).AddHours(12), "DAL", 0, "NYG", 0);
        Game = await FindGame("GET_Schedule_Games", "KC at BUF " + Run);
        // The winner picks the home team, BUF, which won 24 to 17, and the loser picks KC, so the
        // tests expect 1 point and a good pick against 0 and a bad one.
        WinnerPick = await Pick((int)Game["id_game_match_pk"], (int)Game["id_home_team"], Winner);
        LoserPick = await Pick((int)Game["id_game_match_pk"], (int)Game["id_away_team"], Loser);
    }

    /// <summary>
    /// Nothing is removed afterwards; the run id in every name keeps later runs apart from these
    /// rows.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;

    // The README's INSERT: no route adds users.
    public static async Task AddUser(string username)
    {
        using var connection = await Open();
        // Stores the SHA2 of "secret", the password the login test sends, and the username plus
        // ".png" as image, which the picks and rankings tests expect back.
        using var command = new MySqlCommand("INSERT INTO users (username, password, image) VALUES (@user, SHA2(@pass, 256), @image)", connection);
        command.Parameters.AddWithValue("@user", username);
        command.Parameters.AddWithValue("@pass", "secret");
        command.Parameters.AddWithValue("@image", username + ".png");
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// The caller owns the opened connection and disposes it.
    /// </summary>
    public static async Task<MySqlConnection> Open()
    {
        var connection = new MySqlConnection(Environment.GetEnvironmentVariable("NFLCITO_MARIADB")
            ?? "Server=127.0.0.1;Port=3306;User ID=nflcito;Password=nflcito;Database=nflcito");
        await connection.OpenAsync();
        return connection;
    }

    public static async Task Sql(string sql)
    {
        using var connection = await Open();
        await new MySqlCommand(sql, connection).ExecuteNonQueryAsync();
    }

    /// <summary>
    /// The name fills both shortName and name, and the date goes out in the "s" format,
    /// yyyy-MM-ddTHH:mm:ss with no zone. The result is the route's answer, such as "Game saved",
    /// "Game updated" or a FAILED text.
    /// </summary>
    public static Task<string> PostGame(string route, string name, DateTime date, string away, int awayScore, string home, int homeScore) =>
        Site.Post("api/Schedule/" + route, new
        {
            shortName = name, date = date.ToString("s"), venue = "Stadium", name,
            away_team = away, away_score = awayScore, home_team = home, home_score = homeScore
        });

    /// <summary>
    /// DeepClone is needed because a JsonNode can have only one parent: adding the matched nodes,
    /// still inside the parsed array, to a new JsonArray would throw.
    /// </summary>
    public static async Task<JsonArray> Games(string route, string name) =>
        new((await Site.Get("api/Schedule/" + route)).AsArray().Where(g => (string)g["game_name"] == name).Select(g => g.DeepClone()).ToArray());

    /// <summary>
    /// Fails the test unless exactly one game of that route has the name, so both a missing and a
    /// doubled insert show up.
    /// </summary>
    public static async Task<JsonNode> FindGame(string route, string name) => Assert.Single(await Games(route, name));

    public static Task<string> Pick(int game, int team, string user, int gameType = 1) =>
        Site.Post("api/Schedule/Post_Selection_User", new { id_game_fk = game, id_team_fk = team, user, id_gametype_fk = gameType });

    /// <summary>
    /// Keeps one user's rows from any route that answers a JSON array of objects with a username
    /// field.
    /// </summary>
    public static async Task<JsonNode[]> Rows(string path, string user) =>
        (await Site.Get(path)).AsArray().Where(r => (string)r["username"] == user).ToArray();

    // Week of a date: whole weeks since its season's kickoff (the Thursday after the first Monday of September), plus 1.
    public static (int Week, int Year) WeekOf(DateTime day)
    {
        // January and February count toward the season that began the year before.
        int season = day.Month <= 2 ? day.Year - 1 : day.Year;
        var september = new DateTime(season, 9, 1);
        // (8 − day of week) % 7 counts the days from September 1 to the first Monday on or after
        // it, and 3 more reach Thursday. If September 1 is a Sunday, (8 − 0) % 7 = 1, so kickoff
        // is 4 days later.
        var kickoff = september.AddDays((8 - (int)september.DayOfWeek) % 7 + 3);
        // A day 6 days after kickoff gives floor(6/7) + 1 = week 1, a day 7 days after gives week
        // 2, and a day before kickoff gives week 0 or less.
        return ((int)Math.Floor((day - kickoff).TotalDays / 7) + 1, season);
    }
}

public class ScheduleTests(ScheduleData data) : IClassFixture<ScheduleData>
{
    static readonly (int Week, int Year) Current = ScheduleData.WeekOf(ScheduleData.Today);
    static readonly (int Week, int Year) Next = ScheduleData.WeekOf(ScheduleData.Today.AddDays(7));

    [Fact]
    public void PostScheduleStoresTheGameWithItsTeamsAndScores()
    {
        Assert.Equal("Game saved", data.PostedGame);
        Assert.Equal("KC", (string)data.Game["away_name"]);
        Assert.Equal("KC.png", (string)data.Game["away_logo"]);
        Assert.Equal("BUF", (string)data.Game["home_name"]);
        Assert.Equal("BUF.png", (string)data.Game["home_logo"]);
        Assert.Equal(17, (int)data.Game["score_away"]);
        Assert.Equal(24, (int)data.Game["score_home"]);
        // Comparing with noon today also checks that the stored game keeps its time of day.
        Assert.Equal(ScheduleData.Today.AddHours(12), (DateTime)data.Game["game_date"]);
    }

    [Fact]
    public async Task PostNextScheduleStoresAGameOfNextWeekOnly()
    {
        Assert.Equal("Game saved", data.PostedNext);
        var game = await ScheduleData.FindGame("GET_Next_Schedule_Games", "DAL at NYG " + data.Run);
        Assert.Equal("DAL", (string)game["away_name"]);
        Assert.Equal("NYG.png", (string)game["home_logo"]);
        // The next-week game must not show up in the current week's list.
        Assert.Empty(await ScheduleData.Games("GET_Schedule_Games", "DAL at NYG " + data.Run));
    }

    [Theory]
    [InlineData("byeweek", 0, "KC", "BUF")]
    [InlineData("byeNextweek", 7, "DAL", "NYG")]
    public async Task ByeWeekListsTheTeamsWithoutAGameThatWeek(string route, int days, string away, string home)
    {
        // days is 0 for this week and 7 for the next, and away and home are the fixture's game of
        // that week, whose teams must be missing from the bye list.
        var week = ScheduleData.WeekOf(ScheduleData.Today.AddDays(days));
        var teams = (await Site.Get("api/Schedule/" + route)).AsArray();
        // ARI plays in none of the games these tests post, so it must be listed as a team without
        // a game.
        Assert.Contains(teams, t => (string)t["team_name"] == "ARI" && (string)t["team_logo"] == "ARI.png");
        Assert.DoesNotContain(teams, t => (string)t["team_name"] == away || (string)t["team_name"] == home);
        // Every row must carry the week and season from WeekOf, so the route's week count has to
        // agree with it.
        Assert.All(teams, t => Assert.Equal((week.Week, week.Year), ((int)t["week"], (int)t["year"])));
    }

    [Fact]
    public async Task UserPicksShowEachPickOfTheWeekWithItsResult()
    {
        Assert.Equal("Pick saved", data.WinnerPick);
        Assert.Equal("Pick saved", data.LoserPick);
        // Single holds because the refused picks of another test add no rows. The tuple reads
        // logo, pick_result, points, gameqty and user_photo.
        var winner = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_User_picks", data.Winner));
        Assert.Equal(("BUF.png", 1, 1, 1, data.Winner + ".png"),
            ((string)winner["logo"], (int)winner["pick_result"], (int)winner["points"], (int)winner["gameqty"], (string)winner["user_photo"]));
        var loser = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_User_picks", data.Loser));
        Assert.Equal(("KC.png", 0, 0, 1), ((string)loser["logo"], (int)loser["pick_result"], (int)loser["points"], (int)loser["gameqty"]));
    }

    [Fact]
    public async Task RankingsPlaceUsersByPoints()
    {
        var winner = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_Rankings", data.Winner));
        var loser = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_Rankings", data.Loser));
        Assert.Equal((1, 0), ((int)winner["points"], (int)loser["points"]));
        // A lower place number ranks higher, so the winner's 1 point must put it ahead of the
        // loser's 0.
        Assert.True((int)winner["place"] < (int)loser["place"]);
        Assert.Equal(data.Winner + ".png", (string)winner["image"]);
    }

    [Fact]
    public async Task LoginAcceptsTheRightPasswordOnly()
    {
        // Both answers are JSON strings; a wrong password still gives status 200, with text
        // beginning "FAILED:".
        Assert.Equal("Login successful", await Site.Post("api/Schedule/Login", new { user = data.Winner, pass = "secret" }));
        Assert.StartsWith("FAILED:", await Site.Post("api/Schedule/Login", new { user = data.Winner, pass = "wrong" }));
        // The password travels in the body only, never in the URL.
        Assert.Equal(405, (int)(await Site.Client.GetAsync($"api/Schedule/Login?user={data.Winner}&pass=secret")).StatusCode);
    }

    [Fact]
    public async Task AFailedProcedureCallIsAnErrorNotAnEmptyList()
    {
        // Without its table the procedures fail; the routes, with and without parameters, must not answer an empty list.
        // PageTests never reach the database, and this class's tests run one at a time.
        await ScheduleData.Sql("RENAME TABLE selections TO selections_away");
        try
        {
            // One route without parameters and one with them, so both ways of calling a procedure
            // must give 500.
            Assert.Equal(500, (int)(await Site.Client.GetAsync("api/Schedule/GET_Rankings")).StatusCode);
            Assert.Equal(500, (int)(await Site.Client.GetAsync($"api/Schedule/GET_goodbad_ByWeek?week={Current.Week}&year={Current.Year}")).StatusCode);
        }
        finally
        {
            // This runs in finally, so the table comes back even when an assertion fails;
            // otherwise later tests that read picks would fail too.
            await ScheduleData.Sql("RENAME TABLE selections_away TO selections");
        }
    }

    [Fact]
    public async Task GoodBadByWeekCountsEachUsersPicks()
    {
        var path = $"api/Schedule/GET_goodbad_ByWeek?week={Current.Week}&year={Current.Year}";
        var winner = Assert.Single(await ScheduleData.Rows(path, data.Winner));
        var loser = Assert.Single(await ScheduleData.Rows(path, data.Loser));
        // The tuple is good and bad for the winner, then for the loser: the BUF pick counts as
        // good and the KC pick as bad.
        Assert.Equal((1, 0, 0, 1), ((int)winner["good"], (int)winner["bad"], (int)loser["good"], (int)loser["bad"]));
        // Next week has a game but no picks by these users, so the winner has no row there.
        Assert.Empty(await ScheduleData.Rows($"api/Schedule/GET_goodbad_ByWeek?week={Next.Week}&year={Next.Year}", data.Winner));
    }

    [Fact]
    public async Task YearsAndWeeksListThoseOfTheStoredGames()
    {
        Assert.Contains(Current.Year, (await Site.Get("api/Schedule/GET_years")).AsArray().Select(r => (int)r["year"]));
        var weeks = (await Site.Get("api/Schedule/GET_weeks")).AsArray().Select(r => (int)r["week"]).ToList();
        Assert.Contains(Current.Week, weeks);
        Assert.Contains(Next.Week, weeks);
    }

    [Fact]
    public async Task DatesStringGivesTheWeeksThursdayToWednesday()
    {
        // The answer is two yyyyMMdd dates joined by '-': the week's Thursday and the Wednesday
        // six days later.
        var dates = ((string)await Site.Get("api/Schedule/GET_datesString?type=current")).Split('-')
            .Select(d => DateTime.ParseExact(d, "yyyyMMdd", CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(DayOfWeek.Thursday, dates[0].DayOfWeek);
        Assert.Equal(dates[0].AddDays(6), dates[1]);
        Assert.InRange(ScheduleData.Today, dates[0], dates[1]);
        var next = $"{dates[0].AddDays(7):yyyyMMdd}-{dates[1].AddDays(7):yyyyMMdd}";
        // type=next must give the same pair moved by 7 days, and an unknown type such as "last"
        // must give a FAILED text.
        Assert.Equal(next, (string)await Site.Get("api/Schedule/GET_datesString?type=next"));
        Assert.StartsWith("FAILED:", (string)await Site.Get("api/Schedule/GET_datesString?type=last"));
    }

    [Fact]
    public async Task PostingAGameAgainUpdatesItsScores()
    {
        var name = "MIA at NE " + data.Run;
        Assert.Equal("Game saved", await ScheduleData.PostGame("Post_Schedule", name, ScheduleData.Today.AddHours(9), "MIA", 3, "NE", 0));
        // The same name, date and teams posted again answer "Game updated" and replace the scores,
        // leaving one game for FindGame to find.
        Assert.Equal("Game updated", await ScheduleData.PostGame("Post_Schedule", name, ScheduleData.Today.AddHours(9), "MIA", 7, "NE", 14));
        var game = await ScheduleData.FindGame("GET_Schedule_Games", name);
        Assert.Equal((7, 14), ((int)game["score_away"], (int)game["score_home"]));
    }

    [Fact]
    public async Task AGameWithAnUnknownTeamIsRefused()
    {
        var name = "XYZ at NE " + data.Run;
        // XYZ is no stored team, so the post is refused and no game of that name may appear.
        Assert.StartsWith("FAILED:", await ScheduleData.PostGame("Post_Schedule", name, ScheduleData.Today.AddHours(9), "XYZ", 3, "NE", 0));
        Assert.Empty(await ScheduleData.Games("GET_Schedule_Games", name));
    }

    [Fact]
    public async Task APickIsRefusedForAnotherTeamAnUnknownGameUserOrGameType()
    {
        int game = (int)data.Game["id_game_match_pk"], home = (int)data.Game["id_home_team"];
        // For these messages, team id 1 must not be either of this game's teams, and game id 0
        // must not exist.
        Assert.Equal("FAILED: the team does not play in this game", await ScheduleData.Pick(game, 1, data.Winner));
        Assert.Equal("FAILED: unknown game", await ScheduleData.Pick(0, home, data.Winner));
        Assert.Equal("FAILED: unknown user", await ScheduleData.Pick(game, home, "nobody_" + data.Run));
        // The database's own error (no such game type) comes back through the stand-in as the code's FAILED text.
        Assert.StartsWith("FAILED: An error has occured", await ScheduleData.Pick(game, home, data.Winner, 999));
        // The refused picks leave the winner's single BUF pick as it was.
        var winner = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_User_picks", data.Winner));
        Assert.Equal("BUF.png", (string)winner["logo"]);
    }

    [Fact]
    public async Task ASecondPickReplacesTheFirstAndATieIsNeitherGoodNorBad()
    {
        var user = "tie_" + data.Run;
        // A fresh user, so the Single checks below see only this test's picks.
        await ScheduleData.AddUser(user);
        Assert.Equal("Game saved", await ScheduleData.PostGame("Post_Schedule", "SEA at SF " + data.Run, ScheduleData.Today.AddHours(20), "SEA", 10, "SF", 10));
        var game = await ScheduleData.FindGame("GET_Schedule_Games", "SEA at SF " + data.Run);
        Assert.Equal("Pick saved", await ScheduleData.Pick((int)game["id_game_match_pk"], (int)game["id_away_team"], user));
        // The second pick, the home team SF, replaces the first rather than adding a row.
        Assert.Equal("Pick saved", await ScheduleData.Pick((int)game["id_game_match_pk"], (int)game["id_home_team"], user));
        var pick = Assert.Single(await ScheduleData.Rows("api/Schedule/GET_User_picks", user));
        // With a 10 to 10 score, pick_result is 0 and gameqty is 1, and below, both good and bad
        // stay 0.
        Assert.Equal(("SF.png", 0, 1), ((string)pick["logo"], (int)pick["pick_result"], (int)pick["gameqty"]));
        var counts = Assert.Single(await ScheduleData.Rows($"api/Schedule/GET_goodbad_ByWeek?week={Current.Week}&year={Current.Year}", user));
        Assert.Equal((0, 0), ((int)counts["good"], (int)counts["bad"]));
    }
}

/*
 * Checks pages of the running site over HTTP through Site.Client. The tests cover the home page
 * title, the help index listing schedule routes with their links, and one API's help page with its
 * parameter, model type and BSON sample text. They also check the 404 that the help controller
 * gives when no API description has the requested id.
 */
namespace NFLcito.Tests;

public class PageTests
{
    [Fact]
    public async Task HomePageShowsItsTitle()
    {
        var response = await Site.Client.GetAsync("/");
        Assert.Equal(200, (int)response.StatusCode);
        Assert.Contains("<title>Home Page</title>", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task HelpListsTheScheduleRoutesWithTheirLinks()
    {
        var page = await Site.Client.GetStringAsync("/Help");
        Assert.Contains("<a href=\"/Help/Api/GET-api-Schedule-GET_Rankings\">GET api/Schedule/GET_Rankings</a>", page);
        Assert.Contains("POST api/Schedule/Post_Selection_User", page);
    }

    [Fact]
    public async Task HelpApiShowsParametersAndTheBsonSample()
    {
        var page = await Site.Client.GetStringAsync("/Help/Api/POST-api-Schedule-Post_Schedule");
        Assert.Contains("<td>games</td>", page);
        Assert.Contains("GameViewModel", page);
        Assert.Contains("application/bson", page);
        Assert.Contains("Binary JSON content. See http://bsonspec.org for details.", page);
    }

    [Fact]
    public async Task HelpApiOfAnUnknownIdIsNotFound()
    {
        var response = await Site.Client.GetAsync("/Help/Api/GET-api-Schedule-Nothing");
        Assert.Equal(404, (int)response.StatusCode);
    }
}

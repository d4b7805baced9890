using static Site;

public class SiteTests(Site site) : IClassFixture<Site>
{
    static Task<(string Url, string Body)> Register(HttpClient b, string user, string password) =>
        PostBack(b, "RegisterPage.aspx", ("userIDTextBox", user), ("passwordTextBox", password), ("registerButton", "Register"));

    static Task<(string Url, string Body)> LogIn(HttpClient b, string user, string password, string url = "LoginPage.aspx") =>
        PostBack(b, url, ("userIDTextBox", user), ("passwordTextBox", password), ("loginButton", "Log in"));

    [Fact]
    public async Task Registered_user_logs_in_to_the_welcome_page_and_main_page_shows_the_name()
    {
        using var b = site.Browser();
        Assert.Contains("alert('등록 완료')", (await Register(b, "mina", "pw1")).Body);
        var (url, body) = await LogIn(b, "mina", "pw1");
        Assert.Equal("/WelcomePage.aspx", url);
        Assert.Contains("<span id=\"nameLabel\">mina</span>", body);
        var main = (await Get(b, "MainPage.aspx")).Body;
        Assert.Contains("<span>mina</span>", main);
        Assert.Contains("href=\"LogoutPage.aspx\"", main);
    }

    [Fact]
    public async Task Wrong_password_is_refused_with_an_alert_and_no_login()
    {
        using var b = site.Browser();
        await Register(b, "jun", "right");
        var (url, body) = await LogIn(b, "jun", "wrong");
        Assert.StartsWith("/LoginPage.aspx", url);
        Assert.Contains("alert('잘못된 사용자입니다.')", body);
        Assert.StartsWith("/LoginPage.aspx", (await Get(b, "WelcomePage.aspx")).Url);
    }

    [Fact]
    public async Task Account_page_shows_the_users_row_and_updates_it_and_no_password_is_kept_or_shown_in_plain()
    {
        using var b = site.Browser();
        await Register(b, "sora", "old-secret");
        await LogIn(b, "sora", "old-secret");
        var page = (await Get(b, "UserPage.aspx")).Body;
        Assert.Matches("<span id=\"idLabel\">[1-9][0-9]*</span>", page);
        Assert.Contains("value=\"sora\" name=\"userIDTextBox\"", page);
        Assert.DoesNotContain("old-secret", page);
        Assert.DoesNotContain("old-secret", File.ReadAllText(site.Database));
        // An empty password box keeps the password; a new one replaces it.
        await PostBack(b, "UserPage.aspx", ("userIDTextBox", "sora"), ("passwordTextBox", ""), ("updateButton", "Update"));
        using var other = site.Browser();
        Assert.Equal("/WelcomePage.aspx", (await LogIn(other, "sora", "old-secret")).Url);
        var updated = await PostBack(b, "UserPage.aspx", ("userIDTextBox", "sora"), ("passwordTextBox", "new"), ("updateButton", "Update"));
        Assert.Contains("alert('수정 완료')", updated.Body);
        using var third = site.Browser();
        Assert.Equal("/WelcomePage.aspx", (await LogIn(third, "sora", "new")).Url);
        Assert.StartsWith("/LoginPage.aspx", (await LogIn(third, "sora", "old-secret")).Url);
    }

    [Fact]
    public async Task Logout_goes_to_the_anonymous_main_page()
    {
        using var b = site.Browser();
        await Register(b, "hana", "pw");
        await LogIn(b, "hana", "pw");
        var (url, body) = await Get(b, "LogoutPage.aspx");
        Assert.Equal("/MainPage.aspx", url);
        Assert.Contains("href=\"LoginPage.aspx\"", body);
        Assert.Contains("href=\"RegisterPage.aspx\"", body);
        Assert.StartsWith("/LoginPage.aspx", (await Get(b, "WelcomePage.aspx")).Url);
    }

    [Fact]
    public async Task Management_sends_an_anonymous_user_to_log_in_and_back()
    {
        using var b = site.Browser();
        await Register(b, "boss", "pw");
        var login = await Get(b, "Management/MainPage.aspx");
        Assert.Equal("/LoginPage.aspx?ReturnUrl=%2fManagement%2fMainPage.aspx", login.Url);
        var (url, body) = await LogIn(b, "boss", "pw", login.Url.TrimStart('/'));
        Assert.Equal("/Management/MainPage.aspx", url);
        Assert.Contains("<span id=\"LoginName1\">boss</span>", body);
    }
}

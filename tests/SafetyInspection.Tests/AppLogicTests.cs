using ObdaRix.Models;
using ObdaRix.Utilities;
using SafetyInspection.Models;
using Xunit;

namespace SafetyInspection.Tests;

/// <summary>The app's own logic that needs no app start.</summary>
public class AppLogicTests
{
    [Fact]
    public async Task Database_saves_and_updates_the_home_popup_by_account_id()
    {
        string path = Path.Combine(Path.GetTempPath(), $"jsdb-test-{Guid.NewGuid():N}.db");
        var db = new Database(path);

        await db.SavePopupItemAsync(new PopupItem { Id = 7, PopupDate = new DateTime(2024, 1, 1), isAcknowledged = false });
        await db.UpdatePopupItemAsync(new PopupItem { Id = 7, PopupDate = new DateTime(2024, 2, 1), isAcknowledged = true });

        var items = await db.GetPopupItemAsync(7);
        Assert.Single(items);
        Assert.True(items[0].isAcknowledged);
        Assert.Equal(new DateTime(2024, 2, 1), items[0].PopupDate);
    }

    [Fact]
    public void Language_list_and_codes_match_the_app_languages()
    {
        var languages = EnumExtensions.GetLanguageList();
        Assert.Equal("en", languages["English"]);
        Assert.Equal("es", languages["Spanish"]);
        Assert.Equal(1, "es".GetLangInt());
        Assert.Equal(0, "fr".GetLangInt());
        Assert.Equal(2, Apps.Unified.GetInt());
    }

    [Theory]
    [InlineData("user@example.com", true)]
    [InlineData("user@example", false)]
    [InlineData("not an email", false)]
    public void Email_validation(string email, bool valid)
        => Assert.Equal(valid, ValidateMethods.IsValidEmail(email));
}

using Quararel.Maui.Controls;
using Quararel.Maui.Models;
using SafetyInspection.Platform;

namespace Quararel.Maui.Tests;

public class DropDownListTests
{
    [Fact]
    public async Task SelectingAnItemRaisesItemSelectedAndProvidesItsValue()
    {
        PlatformStandIn.Install(new PlatformSettings { DataFolder = Path.Combine(Path.GetTempPath(), "quararel-tests") });
        var items = new List<DropDownListItem> { new() { Value = "1", Text = "Roofing" }, new() { Value = "2", Text = "Demolition" } };

        var (selected, value) = await PlatformStandIn.Dispatcher.DispatchAsync(() =>
        {
            var list = new DropDownList { ItemsSource = items };
            object selected = null;
            list.ItemSelected += (sender, e) => selected = e.Item;
            list.SelectedItem = items[1];
            return (selected, list.SelectedValue);
        });

        Assert.Same(items[1], selected);
        Assert.Equal("2", value);
    }
}

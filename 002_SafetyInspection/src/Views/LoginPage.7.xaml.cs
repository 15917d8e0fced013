using Newtonsoft.Json;
using SQLite;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using ObdaRix.Resources;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Handlers;
using CommunityToolkit.Maui.Behaviors;
using System.Net.Http;
using System.IO;
using System.Net.Http.Json;

namespace SafetyInspection.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Registers the bindable backing for CheckboxColor. Using nameof keeps the registered name
    /// matched to the property if CheckboxColor is renamed.
    /// </summary>
    public static readonly BindableProperty CheckboxColorProperty = BindableProperty.Create(nameof(CheckboxColor), typeof(Quararel.Maui.Models.Enums.CheckboxColor), typeof(LoginPage), null);
}

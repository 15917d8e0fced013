/*
 * Compiled XAML resource dictionary whose entries InitializeComponent loads on construction, plus
 * one shared static instance.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace SafetyInspection;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeaderOfflineStyleSmall : ResourceDictionary
{
  public HeaderOfflineStyleSmall()
  {
    InitializeComponent();
  }

  public static HeaderOfflineStyleSmall SharedInstance { get; } = new HeaderOfflineStyleSmall();
}

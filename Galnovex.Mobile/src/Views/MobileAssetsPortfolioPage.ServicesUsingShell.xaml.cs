using Galnovex.Mobile.Services;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ModuleKeyText), "key")]
public partial class MobileAssetsPortfolioPage : ContentPage
{
}

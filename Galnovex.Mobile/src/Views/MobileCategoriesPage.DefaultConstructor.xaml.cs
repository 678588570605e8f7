/*
 * Parameterless constructor builds the page and loads its XAML-defined layout.
 */
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ModuleKeyText), "key")]
public partial class MobileCategoriesPage : ContentPage
{
    public MobileCategoriesPage()
    {
        // Creates the XAML-declared controls; they are null until this runs.
        InitializeComponent();
    }
}

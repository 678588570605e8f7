/*
 * Code-behind for a MAUI page that fills an asset form's captions from localized strings and
 * leaves data work to an injected view model, which it sets as the binding context. Each time the
 * page appears, it parses the asset id passed by Shell navigation, stores a positive id as the
 * view model's EditingId, then runs the load command.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(AssetIdText), "assetId")]
public partial class MobileAssetFormPage : ContentPage
{
  private readonly MobileAssetFormViewModel _viewModel;

  public MobileAssetFormPage(MobileAssetFormViewModel viewModel)
  {
    InitializeComponent();
    // Runs after InitializeComponent so that the named labels and entries set by
    // ApplyLocalizedStrings already exist.
    MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    _viewModel = viewModel;
    BindingContext = _viewModel;
  }

  private void ApplyLocalizedStrings()
  {
    MauiUiLocalizer.SetText(SectionEyebrowLabel, FormUiStrings.MobileNetWorth);
    MauiUiLocalizer.SetText(LeadLabel, FormUiStrings.MobileAssetLead);

    NameField.Text = CommonUiStrings.Name;
    MauiUiLocalizer.SetPlaceholder(NameEntry, FormUiStrings.AssetNamePlaceholder);
    AssetTypeField.Text = FormUiStrings.AssetType;
    AssetTypePicker.Title = FormUiStrings.SelectAssetType;

    CurrentValueField.Text = FormUiStrings.CurrentValue;
    MauiUiLocalizer.SetPlaceholder(CurrentValueEntry, FormUiStrings.AssetValuePlaceholder);
    PurchaseValueField.Text = FormUiStrings.PurchaseValue;
    PurchaseDateField.Text = FormUiStrings.PurchaseDate;
    CurrencyField.Text = FormUiStrings.Currency;

    MauiUiLocalizer.SetText(ProducesIncomeLabel, FormUiStrings.ProducesIncome);
    MonthlyIncomeField.Text = FormUiStrings.MonthlyIncome;
    CapitalFundField.Text = FormUiStrings.CapitalFund;
    NotesField.Text = CommonUiStrings.Notes;
    MauiUiLocalizer.SetText(DeleteButton, CommonUiStrings.Delete);
  }

  /// <summary>
  /// Set by Shell from the "assetId" query parameter. With no parameter it stays empty, the parse
  /// fails and EditingId is left untouched.
  /// </summary>
  public string AssetIdText { get; set; } = "";

  protected override async void OnAppearing()
  {
    base.OnAppearing();
    // For example, "42" sets EditingId to 42, while "0", "-3" or "abc" are ignored.
    if (long.TryParse(AssetIdText, out var id) && id > 0)
    {
      _viewModel.EditingId = id;
    }
    await _viewModel.LoadCommand.ExecuteAsync(null);
  }
}

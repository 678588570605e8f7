/*
 * Runs the journal entry form. Shell query parameters arrive as three string properties, and
 * OnAppearing copies them into the view model before running its load command. Localized captions
 * are applied through a callback registered in the constructor. Save and delete run the view
 * model's commands and navigate back one level only when the view model reports a non-blank
 * success message; delete asks for confirmation first. Picked files are handed to the view model
 * by full path, and picker errors appear in an alert.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(EntryIdText), "entryId")]
[QueryProperty(nameof(EntryDateIsoText), "entryDate")]
[QueryProperty(nameof(SectionText), "section")]
public partial class MobileJournalFormPage : ContentPage
{
    private readonly MobileJournalFormViewModel _viewModel;

    /// <summary>
    /// Raw query text defaults to empty, so a missing parameter leaves the view model's EntryId and
    /// ShowDelete untouched.
    /// </summary>
    public string EntryIdText { get; set; } = "";
    public string EntryDateIsoText { get; set; } = "";
    public string SectionText { get; set; } = "";

    public MobileJournalFormPage(MobileJournalFormViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(SectionEyebrowLabel, FormUiStrings.MobileFinancialJournal);
        DateField.Text = CommonUiStrings.Date;
        TitleField.Text = FormUiStrings.Title;
        MauiUiLocalizer.SetPlaceholder(TitleEntry, FormUiStrings.OptionalPlaceholder);
        ContentField.Text = FormUiStrings.Content;
        MoodField.Text = FormUiStrings.Mood;
        TagsField.Text = FormUiStrings.Tags;
        MauiUiLocalizer.SetPlaceholder(NewTagEntry, FormUiStrings.NewTagPlaceholder);
        MauiUiLocalizer.SetText(CreateTagButton, FormUiStrings.CreateTag);
        AttachmentsField.Text = FormUiStrings.Attachments;
        MauiUiLocalizer.SetText(ChooseFileButton, FormUiStrings.ChooseFile);
        MauiUiLocalizer.SetText(RemoveAttachmentButton, CommonUiStrings.Remove);
        MauiUiLocalizer.SetText(SaveEntryButton, FormUiStrings.SaveEntry);
        MauiUiLocalizer.SetText(DeleteButton, CommonUiStrings.Delete);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Only an id that parses and is above zero is copied and enables delete; "0", "abc" or ""
        // skip this block.
        if (long.TryParse(EntryIdText, out var id) && id > 0)
        {
            _viewModel.EntryId = id;
            _viewModel.ShowDelete = true;
        }

        if (!string.IsNullOrWhiteSpace(EntryDateIsoText))
        {
            _viewModel.EntryDateIso = EntryDateIsoText;
        }

        if (!string.IsNullOrWhiteSpace(SectionText))
        {
            _viewModel.SectionKey = SectionText.Trim();
        }

        // Runs after the parameters are copied so the load sees the id, date and section set
        // above.
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await _viewModel.SaveCommand.ExecuteAsync(null).ConfigureAwait(true);
        // A blank SuccessMessage keeps the page open; navigation back happens only after the
        // command has set a message.
        if (string.IsNullOrWhiteSpace(_viewModel.SuccessMessage))
        {
            return;
        }

        await Shell.Current.GoToAsync("..").ConfigureAwait(true);
    }

    private async void OnDeleteClicked(object sender, EventArgs e)
    {
        var confirm = await DisplayAlert(
            "Eliminar entrada",
            "¿Eliminar esta entrada del diario? Esta acción no se puede deshacer.",
            CommonUiStrings.Delete,
            CommonUiStrings.Cancel).ConfigureAwait(true);

        if (!confirm)
        {
            return;
        }

        await _viewModel.DeleteCommand.ExecuteAsync(null).ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(_viewModel.SuccessMessage))
        {
            return;
        }

        await Shell.Current.GoToAsync("..").ConfigureAwait(true);
    }

    private async void OnPickAttachmentClicked(object sender, EventArgs e)
    {
        try
        {
            var file = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Adjuntar al diario"
            }).ConfigureAwait(true);

            // PickAsync returns null when the user cancels the picker, so nothing is added.
            if (file is null)
            {
                return;
            }

            _viewModel.AddAttachmentPath(file.FullPath);
        }
        catch (Exception ex)
        {
            // Any exception from picking or adding the path is shown here instead of escaping the
            // async void handler.
            await DisplayAlert("Adjunto", ex.Message, CommonUiStrings.Ok).ConfigureAwait(true);
        }
    }
}

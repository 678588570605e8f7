/*
 * Code-behind for the asset-types page that reloads its view model every time the page appears,
 * forwards create clicks to it, and opens the details of whichever item a tapped frame is bound
 * to. The nested item view model computes all display text and colour once, in its constructor,
 * from one type record.
 */
using System;
using Galnovex.Domain;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace Galnovex.Mobile.Views
{
    public partial class MobileAssetTypesPage : ContentPage
    {
        /// <summary>
        /// Hard cast, so a BindingContext of another type throws here; a null one returns null and
        /// fails at the first member call.
        /// </summary>
        public MobileTypesViewModel ViewModel =>
            (MobileTypesViewModel)BindingContext;

        public MobileAssetTypesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning from a detail page
            // reloads the list.
            await ViewModel.LoadAsync();
        }

        private async void OnCreateClicked(object? sender, System.EventArgs e)
        {
            await ViewModel.CreateAsync();
        }

        private void OnTypePressed(object? sender, TappedEventArgs e)
        {
            if (sender is Microsoft.Maui.Controls.Frame
                {
                    BindingContext: MobileAssetTypeItemViewModel item
                })
            {
                // The task is discarded and the handler returns at once; a tap on any non-Frame
                // sender is ignored.
                _ = ViewModel.OpenDetailsAsync(item);
            }
        }

        public sealed class MobileAssetTypeItemViewModel
        {
            public MobileAssetTypeItemViewModel(
                MobileAssetTypeRecord model,
                IList<MobileAssetTypeFieldRecord> fields,
                bool canArchive)
            {
                Model = model;
                // An empty name shows "·"; "boiler" shows "B".
                Initial = model.Name.Length == 0 ? "·" : model.Name[0].ToString().ToUpperInvariant();
                AccentColor = Color.FromArgb(string.IsNullOrWhiteSpace(model.Color) ? "#0D6B78" : model.Color!);
                FamilyLabel = Enum.GetName(typeof(MobileAssetTypeFamily), FamilyHelper.Parse(model.Family))!;
                UsageLabel = $"{model.UsageCount} uso{(model.UsageCount == 1 ? string.Empty : "s")}";
                // A null fields list counts as 0, giving "0 campos"; exactly 1 drops the plural
                // "s".
                FieldsLabel = $"{fields?.Count ?? 0} campo{((fields?.Count ?? 0) == 1 ? string.Empty : "s")}";
                ArchiveDescription = canArchive
                    ? "Archívalo desde el detalle para retirarlo del catálogo de alta."
                    : "Este tipo seguirá disponible en el catálogo.";
            }

            public MobileAssetTypeRecord Model { get; }
            public string Initial { get; }
            public Color AccentColor { get; }
            public string FamilyLabel { get; }
            public string UsageLabel { get; }
            public string FieldsLabel { get; }
            public string ArchiveDescription { get; }
        }
    }
}

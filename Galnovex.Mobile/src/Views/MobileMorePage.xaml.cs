/*
 * Code-behind for the "more" tab page. The constructor builds the view, registers a callback that
 * fills three labels with localized text, and sets the view model as binding context. A tap on a
 * menu entry finds its MobileMoreMenuItem, first from the gesture parameter and then from the
 * sender or its ancestors, and navigates to that item's route.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileMorePage : IMobileTab
{
	public MobileMorePage(MobileMoreViewModel viewModel)
	{
		InitializeComponent();
		Galnovex.Mobile.Shared.Localization.MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
		
		BindingContext = viewModel;
	}

	private void ApplyLocalizedStrings()
	{
		Galnovex.Mobile.Shared.Localization.MauiUiLocalizer.SetText(MoreBrandLabel, global::Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.MoreBrand);
		Galnovex.Mobile.Shared.Localization.MauiUiLocalizer.SetText(MoreTitleLabel, global::Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.MoreTitle);
		Galnovex.Mobile.Shared.Localization.MauiUiLocalizer.SetText(MoreSubtitleLabel, global::Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.MoreSubtitle);
	}

	/// <summary>
	/// Selecting this tab needs no work, so it returns an already completed task.
	/// </summary>
	public Task OnSelectedAsync() => Task.CompletedTask;

	/// <summary>
	/// This is async void because it is an event handler, so the caller cannot await the navigation
	/// or catch its exceptions.
	/// </summary>
	private async void OnMenuTapped(object sender, TappedEventArgs e)
	{
		// The tap's parameter takes priority; the sender's binding context is used only when no
		// menu item was passed.
		var item = e.Parameter as MobileMoreMenuItem ?? ResolveItem(sender);

		if (item is null)
		{
			return;
		}

		await MobileNavigator.GoToDesktopRouteAsync(item.Route);
	}

	private static MobileMoreMenuItem? ResolveItem(object sender)
	{
		if (sender is BindableObject bindable && bindable.BindingContext is MobileMoreMenuItem item)
		{
			return item;
		}

		if (sender is not Element element)
		{
			return null;
		}

		// The walk starts at the sender itself, then climbs through parents. For example, a label
		// inside an item template reaches the template root that carries the item.
		for (Element? current = element; current is not null; current = current.Parent)
		{
			if (current is BindableObject currentBindable && currentBindable.BindingContext is MobileMoreMenuItem currentItem)
			{
				return currentItem;
			}
		}

		// No ancestor carries a menu item, so the handler ignores the tap.
		return null;
	}
}

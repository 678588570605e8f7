using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Galnovex.Mobile.Views;

partial class MobileBackupsPage
{
	/// <summary>
	/// Builds the whole visual tree in code and registers each named element so FindByName and
	/// StyleId work. Resource looks in page resources first and falls back to Microsoft.Maui.Controls.Application.Current,
	/// so a missing key throws. The four item templates (KPI, provider, cloud version, archive) get the chain of parent
	/// elements so their bindings can resolve page-level resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RefreshHost))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(SystemEyebrowLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(CloudSectionLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RecoveryCardTitleLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RecoveryCardLeadLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ShowRecoveryKeyButton))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RegenerateRecoveryKeyButton))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RestoreLocalFileButton))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(SyncNowLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(CreateBackupLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(CloudVersionsSectionLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(EmptyStateView))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(LocalArchivesSectionLabel))]
	private void InitializeComponent()
	{
		INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);

		object Resource(string key) =>
			Resources.TryGetValue(key, out var value) ? value : Microsoft.Maui.Controls.Application.Current!.Resources[key];

		void Register(string name, Element element)
		{
			nameScope.RegisterName(name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		RefreshHost = new RefreshView();
		SystemEyebrowLabel = new Label();
		CloudSectionLabel = new Label();
		RecoveryCardTitleLabel = new Label();
		RecoveryCardLeadLabel = new Label();
		ShowRecoveryKeyButton = new Button();
		RegenerateRecoveryKeyButton = new Button();
		RestoreLocalFileButton = new Button();
		SyncNowLabel = new Label();
		CreateBackupLabel = new Label();
		CloudVersionsSectionLabel = new Label();
		EmptyStateView = new MobileEmptyStateView();
		LocalArchivesSectionLabel = new Label();

		Register("RefreshHost", RefreshHost);
		Register("SystemEyebrowLabel", SystemEyebrowLabel);
		Register("CloudSectionLabel", CloudSectionLabel);
		Register("RecoveryCardTitleLabel", RecoveryCardTitleLabel);
		Register("RecoveryCardLeadLabel", RecoveryCardLeadLabel);
		Register("ShowRecoveryKeyButton", ShowRecoveryKeyButton);
		Register("RegenerateRecoveryKeyButton", RegenerateRecoveryKeyButton);
		Register("RestoreLocalFileButton", RestoreLocalFileButton);
		Register("SyncNowLabel", SyncNowLabel);
		Register("CreateBackupLabel", CreateBackupLabel);
		Register("CloudVersionsSectionLabel", CloudVersionsSectionLabel);
		Register("EmptyStateView", EmptyStateView);
		Register("LocalArchivesSectionLabel", LocalArchivesSectionLabel);

		Title = "Backups";
		SetValue(VisualElement.BackgroundColorProperty, Resource("Gray100"));
		RefreshHost.SetValue(RefreshView.RefreshColorProperty, Resource("GalnovexTeal"));

		var scrollView = new ScrollView();
		var pageStack = new VerticalStackLayout { Padding = new Thickness(20, 12, 20, 36), Spacing = 12 };

		var headerStack = new VerticalStackLayout { Spacing = 6 };

		SystemEyebrowLabel.Text = "SISTEMA";
		SystemEyebrowLabel.FontSize = 11;
		SystemEyebrowLabel.FontAttributes = FontAttributes.Bold;
		SystemEyebrowLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
		SystemEyebrowLabel.CharacterSpacing = 1.2;
		headerStack.Children.Add(SystemEyebrowLabel);

		var titleLabel = new Label();
		titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
		titleLabel.SetValue(VisualElement.StyleProperty, Resource("MobileScreenTitle"));
		titleLabel.FontSize = 26;
		headerStack.Children.Add(titleLabel);

		var subtitleBorder = new Border();
		subtitleBorder.SetValue(VisualElement.BackgroundColorProperty, Resource("GreenSoft"));
		subtitleBorder.StrokeThickness = 0;
		subtitleBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) };
		subtitleBorder.Padding = new Thickness(12);
		subtitleBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Subtitle", converter: (IValueConverter)Resource("StringHasValue")));

		var subtitleGrid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
			ColumnSpacing = 10
		};

		var shieldBadge = new Border
		{
			WidthRequest = 30,
			HeightRequest = 30,
			BackgroundColor = new Color(1f, 1f, 1f, 0.2f),
			StrokeThickness = 0,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) },
			VerticalOptions = LayoutOptions.Start
		};
		var shieldIcon = new MobileLucideIcon();
		shieldIcon.SetValue(MobileLucideIcon.IconProperty, "shield");
		shieldIcon.SetValue(MobileLucideIcon.SizeProperty, 14d);
		shieldIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
		shieldIcon.HorizontalOptions = LayoutOptions.Center;
		shieldIcon.VerticalOptions = LayoutOptions.Center;
		shieldBadge.Content = shieldIcon;
		subtitleGrid.Children.Add(shieldBadge);

		var subtitleLabel = new Label();
		Grid.SetColumn(subtitleLabel, 1);
		subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
		subtitleLabel.FontSize = 12;
		subtitleLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
		subtitleLabel.LineBreakMode = LineBreakMode.WordWrap;
		subtitleLabel.VerticalOptions = LayoutOptions.Center;
		subtitleGrid.Children.Add(subtitleLabel);

		subtitleBorder.Content = subtitleGrid;
		headerStack.Children.Add(subtitleBorder);
		pageStack.Children.Add(headerStack);

		var loadingIndicator = new ActivityIndicator();
		loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
		loadingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexTeal"));
		pageStack.Children.Add(loadingIndicator);

		var errorLabel = new Label();
		errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
		errorLabel.SetValue(Label.TextColorProperty, Resource("Danger"));
		errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorMessage", converter: (IValueConverter)Resource("StringHasValue")));
		pageStack.Children.Add(errorLabel);

		var flashLabel = new Label();
		flashLabel.SetBinding(Label.TextProperty, new Binding("FlashMessage"));
		flashLabel.SetValue(Label.TextColorProperty, Resource("Success"));
		flashLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FlashMessage", converter: (IValueConverter)Resource("StringHasValue")));
		pageStack.Children.Add(flashLabel);

		var contentStack = new VerticalStackLayout { Spacing = 12 };
		contentStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: (IValueConverter)Resource("InvertedBool")));

		var kpiLayout = new FlexLayout
		{
			Wrap = FlexWrap.Wrap,
			Direction = FlexDirection.Column,
			JustifyContent = FlexJustify.SpaceBetween,
			AlignItems = FlexAlignItems.Start
		};
		kpiLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Kpis"));
		var kpiTemplate = new DataTemplate();
		kpiTemplate.LoadTemplate = new KpiTemplateRef
		{
			root = this,
			parentValues = new object[] { kpiTemplate, kpiLayout, contentStack, pageStack, scrollView, RefreshHost, this }
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(kpiLayout, kpiTemplate);
		contentStack.Children.Add(kpiLayout);

		var cloudStack = new VerticalStackLayout { Spacing = 8 };
		CloudSectionLabel.Text = "NUBE";
		CloudSectionLabel.FontSize = 12;
		CloudSectionLabel.FontAttributes = FontAttributes.Bold;
		CloudSectionLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
		CloudSectionLabel.CharacterSpacing = 1;
		cloudStack.Children.Add(CloudSectionLabel);

		var providerList = new VerticalStackLayout { Spacing = 8 };
		providerList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Providers"));
		var providerTemplate = new DataTemplate();
		providerTemplate.LoadTemplate = new ProviderTemplateRef
		{
			root = this,
			parentValues = new object[] { providerTemplate, providerList, cloudStack, contentStack, pageStack, scrollView, RefreshHost, this }
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(providerList, providerTemplate);
		cloudStack.Children.Add(providerList);
		contentStack.Children.Add(cloudStack);

		var recoveryCard = new Border();
		recoveryCard.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));
		recoveryCard.Padding = new Thickness(14);

		var recoveryStack = new VerticalStackLayout { Spacing = 10 };

		RecoveryCardTitleLabel.FontSize = 15;
		RecoveryCardTitleLabel.FontAttributes = FontAttributes.Bold;
		RecoveryCardTitleLabel.SetValue(Label.TextColorProperty, Resource("Ink"));
		recoveryStack.Children.Add(RecoveryCardTitleLabel);

		RecoveryCardLeadLabel.FontSize = 12;
		RecoveryCardLeadLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
		RecoveryCardLeadLabel.LineBreakMode = LineBreakMode.WordWrap;
		recoveryStack.Children.Add(RecoveryCardLeadLabel);

		var recoveryButtonsGrid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
			ColumnSpacing = 8
		};

		ShowRecoveryKeyButton.SetValue(VisualElement.StyleProperty, Resource("MobileSecondaryButton"));
		ShowRecoveryKeyButton.Clicked += OnShowRecoveryKeyClicked;
		recoveryButtonsGrid.Children.Add(ShowRecoveryKeyButton);

		Grid.SetColumn(RegenerateRecoveryKeyButton, 1);
		RegenerateRecoveryKeyButton.SetValue(VisualElement.StyleProperty, Resource("MobileSecondaryButton"));
		RegenerateRecoveryKeyButton.Clicked += OnRegenerateRecoveryKeyClicked;
		recoveryButtonsGrid.Children.Add(RegenerateRecoveryKeyButton);
		recoveryStack.Children.Add(recoveryButtonsGrid);

		RestoreLocalFileButton.SetValue(VisualElement.StyleProperty, Resource("MobilePrimaryButton"));
		RestoreLocalFileButton.Clicked += OnRestoreLocalFileClicked;
		recoveryStack.Children.Add(RestoreLocalFileButton);

		recoveryCard.Content = recoveryStack;
		contentStack.Children.Add(recoveryCard);

		var actionsStack = new VerticalStackLayout { Spacing = 10 };

		var syncNowBorder = new Border();
		syncNowBorder.SetValue(Border.StrokeProperty, Resource("GalnovexTeal"));
		syncNowBorder.StrokeThickness = 1.5;
		syncNowBorder.SetValue(VisualElement.BackgroundColorProperty, Resource("White"));
		syncNowBorder.Padding = new Thickness(16, 14);
		syncNowBorder.MinimumHeightRequest = 50;
		syncNowBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) };
		syncNowBorder.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: (IValueConverter)Resource("InvertedBool")));
		var syncNowTap = new TapGestureRecognizer();
		syncNowTap.Tapped += OnSyncNowTapped;
		syncNowBorder.GestureRecognizers.Add(syncNowTap);

		var syncNowRow = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
		var syncNowIcon = new MobileLucideIcon();
		syncNowIcon.SetValue(MobileLucideIcon.IconProperty, "refresh-cw");
		syncNowIcon.SetValue(MobileLucideIcon.SizeProperty, 18d);
		syncNowIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
		syncNowIcon.VerticalOptions = LayoutOptions.Center;
		syncNowRow.Children.Add(syncNowIcon);

		SyncNowLabel.Text = "Sincronizar ahora";
		SyncNowLabel.FontSize = 16;
		SyncNowLabel.FontAttributes = FontAttributes.Bold;
		SyncNowLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
		SyncNowLabel.VerticalOptions = LayoutOptions.Center;
		syncNowRow.Children.Add(SyncNowLabel);

		syncNowBorder.Content = syncNowRow;
		actionsStack.Children.Add(syncNowBorder);

		var createBackupBorder = new Border();
		createBackupBorder.SetValue(VisualElement.BackgroundColorProperty, Resource("GalnovexTeal"));
		createBackupBorder.StrokeThickness = 0;
		createBackupBorder.Padding = new Thickness(16, 14);
		createBackupBorder.MinimumHeightRequest = 50;
		createBackupBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) };
		createBackupBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanCreate"));
		createBackupBorder.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: (IValueConverter)Resource("InvertedBool")));
		var createBackupTap = new TapGestureRecognizer();
		createBackupTap.Tapped += OnCreateBackupTapped;
		createBackupBorder.GestureRecognizers.Add(createBackupTap);

		var createBackupRow = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
		var createBackupIcon = new MobileLucideIcon();
		createBackupIcon.SetValue(MobileLucideIcon.IconProperty, "upload");
		createBackupIcon.SetValue(MobileLucideIcon.SizeProperty, 18d);
		createBackupIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("White"));
		createBackupIcon.VerticalOptions = LayoutOptions.Center;
		createBackupRow.Children.Add(createBackupIcon);

		CreateBackupLabel.Text = "Crear backup local";
		CreateBackupLabel.FontSize = 16;
		CreateBackupLabel.FontAttributes = FontAttributes.Bold;
		CreateBackupLabel.SetValue(Label.TextColorProperty, Resource("White"));
		CreateBackupLabel.VerticalOptions = LayoutOptions.Center;
		createBackupRow.Children.Add(CreateBackupLabel);

		createBackupBorder.Content = createBackupRow;
		actionsStack.Children.Add(createBackupBorder);
		contentStack.Children.Add(actionsStack);

		var cloudVersionsStack = new VerticalStackLayout { Spacing = 8 };
		cloudVersionsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasCloudVersions"));

		var cloudVersionsHeader = new HorizontalStackLayout { Spacing = 8 };
		var cloudIcon = new MobileLucideIcon();
		cloudIcon.SetValue(MobileLucideIcon.IconProperty, "cloud");
		cloudIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
		cloudIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
		cloudIcon.VerticalOptions = LayoutOptions.Center;
		cloudVersionsHeader.Children.Add(cloudIcon);

		CloudVersionsSectionLabel.Text = "VERSIONES EN LA NUBE";
		CloudVersionsSectionLabel.FontSize = 12;
		CloudVersionsSectionLabel.FontAttributes = FontAttributes.Bold;
		CloudVersionsSectionLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
		CloudVersionsSectionLabel.CharacterSpacing = 0.8;
		CloudVersionsSectionLabel.VerticalOptions = LayoutOptions.Center;
		cloudVersionsHeader.Children.Add(CloudVersionsSectionLabel);
		cloudVersionsStack.Children.Add(cloudVersionsHeader);

		var cloudVersionsList = new VerticalStackLayout { Spacing = 8 };
		cloudVersionsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CloudVersions"));
		var cloudVersionTemplate = new DataTemplate();
		cloudVersionTemplate.LoadTemplate = new CloudVersionTemplateRef
		{
			root = this,
			parentValues = new object[] { cloudVersionTemplate, cloudVersionsList, cloudVersionsStack, contentStack, pageStack, scrollView, RefreshHost, this }
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(cloudVersionsList, cloudVersionTemplate);
		cloudVersionsStack.Children.Add(cloudVersionsList);
		contentStack.Children.Add(cloudVersionsStack);

		EmptyStateView.SetValue(MobileEmptyStateView.GlyphProperty, "◎");
		EmptyStateView.SetValue(MobileEmptyStateView.TitleProperty, "Sin backups");
		EmptyStateView.SetValue(MobileEmptyStateView.MessageProperty, "Crea un backup local o conecta Google / OneDrive.");
		EmptyStateView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
		contentStack.Children.Add(EmptyStateView);

		var localArchivesStack = new VerticalStackLayout { Spacing = 8 };
		localArchivesStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasArchives"));

		var localArchivesHeader = new HorizontalStackLayout { Spacing = 8 };
		var folderIcon = new MobileLucideIcon();
		folderIcon.SetValue(MobileLucideIcon.IconProperty, "folder");
		folderIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
		folderIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
		folderIcon.VerticalOptions = LayoutOptions.Center;
		localArchivesHeader.Children.Add(folderIcon);

		LocalArchivesSectionLabel.Text = "ARCHIVOS LOCALES";
		LocalArchivesSectionLabel.FontSize = 12;
		LocalArchivesSectionLabel.FontAttributes = FontAttributes.Bold;
		LocalArchivesSectionLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
		LocalArchivesSectionLabel.CharacterSpacing = 0.8;
		LocalArchivesSectionLabel.VerticalOptions = LayoutOptions.Center;
		localArchivesHeader.Children.Add(LocalArchivesSectionLabel);
		localArchivesStack.Children.Add(localArchivesHeader);

		var archivesList = new VerticalStackLayout { Spacing = 8 };
		archivesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Archives"));
		var archiveTemplate = new DataTemplate();
		archiveTemplate.LoadTemplate = new ArchiveTemplateRef
		{
			root = this,
			parentValues = new object[] { archiveTemplate, archivesList, localArchivesStack, contentStack, pageStack, scrollView, RefreshHost, this }
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(archivesList, archiveTemplate);
		localArchivesStack.Children.Add(archivesList);
		contentStack.Children.Add(localArchivesStack);

		pageStack.Children.Add(contentStack);

		scrollView.Content = pageStack;
		RefreshHost.Content = scrollView;
		Content = RefreshHost;
	}
}

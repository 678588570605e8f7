/*
 * Runs the code-behind of the capital-increase assignment page. On appearing, it checks the
 * session, fills a draft payload from a capital-increase record, and loads the summary, form
 * fields, capital-source rows and investor rows; it then reloads the investor list and lock state
 * from the latest record. The page's fields carry state between handlers: the loaded record id,
 * the contribution mode, the investor row numbers and the balance-updated flag. That flag,
 * together with the view model's busy flag, decides whether editing controls are shown. Form
 * edits, mode changes and investor edits each end by saving the draft or reloading the investor
 * table.
 */
using System.Text;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Dispatching;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(UtilityIdText), "utilityId")]
public partial class MobileAssignCapitalPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// One selectable capital source row. Code holds the source account's code and Name holds the
    /// display label given by the caller.
    /// </summary>
    private sealed record AssignableCapitalOption(string Code, string Name)
    {
        public bool IsSelected { get; set; }

        public BalanceSheetAccountInfo? PrimarySourceAccount { get; set; }

        public decimal AvailableAmount { get; set; }

        public decimal? OriginalCapitalAmount { get; set; }

        public decimal? CurrentIncomeAmount { get; set; }

        public decimal? RetainedEarningsAmount { get; set; }

        public int CandidateCount { get; set; }

        /// <summary>
        /// Formats AvailableAmount as currency with two decimals, using the current culture.
        /// </summary>
        public string AmountLabel => $"可转增 {AvailableAmount:C2}";

        /// <summary>
        /// Set by LoadAssignableCapitalListAsync as the percentage number followed by "%"; rows not
        /// passed through that method keep "0%".
        /// </summary>
        public string PercentageText { get; set; } = "0%";
    }

    /// <summary>
    /// All four services are resolved from the app container in the constructor and kept for the
    /// page's lifetime.
    /// </summary>
    private readonly MobileCapitalIncreaseDraftService _draftService;
    private readonly MobileFinancingService _financingService;
    private readonly MobileReportService _reportService;
    private readonly MobileBalanceSheetService _balanceSheetService;
    /// <summary>
    /// Rebuilt from scratch on every LoadAssignableCapitalListAsync call. Order matters: index 0 is
    /// share capital, 1 is current income, 2 (when present) is retained earnings.
    /// </summary>
    private readonly List<AssignableCapitalOption> _assignableCapitalOptions = new();
    /// <summary>
    /// Row numbers of the displayed investors in ascending RowNumber order, so the Nth table row
    /// maps to element N-1; OnInvestorSelected depends on this order.
    /// </summary>
    private List<int> _investorRowNumbers = new();
    /// <summary>
    /// Copied from the draft payload during initialization; while it is null,
    /// RefreshRelatedCapitalStateAsync does nothing.
    /// </summary>
    private Guid? _loadedCapitalIncreaseId;
    /// <summary>
    /// True only while InitializeViewStateAsync is running; its finally block resets it.
    /// </summary>
    private bool _isInitializing;
    private bool _isRefreshingAssignableCapital;
    /// <summary>
    /// Once the record's balance sheet has been updated, this stays true and RefreshEditingState
    /// hides or locks every editing control.
    /// </summary>
    private bool _isBalanceUpdated;
    /// <summary>
    /// The mode starts as InKind until the loaded draft or record sets it or one is chosen on this
    /// page.
    /// </summary>
    private CapitalIncreaseContributionMode _contributionMode = CapitalIncreaseContributionMode.InKind;

    /// <summary>
    /// Parsed from the "utilityId" query value. An unparsable or missing value stores null.
    /// </summary>
    private Guid? _preferredUtilityId;
    /// <summary>
    /// Utility currently in use; ResolveUtilityIdAsync and TryOpenUtilityRecord update it.
    /// </summary>
    private Guid? _activeUtilityId;
    /// <summary>
    /// Used only when no preferred utility is set, and only if it parses as a Guid.
    /// </summary>
    private string? _preferredCapitalIncreaseId;

    /// <summary>
    /// Resolves the services from MauiProgram.Services; GetRequiredService throws if any of them is
    /// not registered. It then gives both tables their header models with fixed ids, starting on
    /// page 1 with 10 rows per page.
    /// </summary>
    public MobileAssignCapitalPage()
    {
        InitializeComponent();
        BindingContext = new MobileAssignCapitalPageViewModel();
        _draftService = MauiProgram.Services.GetRequiredService<MobileCapitalIncreaseDraftService>();
        _financingService = MauiProgram.Services.GetRequiredService<MobileFinancingService>();
        _reportService = MauiProgram.Services.GetRequiredService<MobileReportService>();
        _balanceSheetService = MauiProgram.Services.GetRequiredService<MobileBalanceSheetService>();

        // Table of capital sources: four columns at a 980-unit width.
        AssignableCapitalDraggable.BindingContext = new TableItemModel
        {
            Id = Guid.Parse("eca4b7ea-3842-4c79-80bc-d192d5db06a2"),
            Name = "资本转增种类",
            Headers = new List<string>
            {
                "是否选择",
                "资本名称",
                "转增比例",
                "类型"
            },
            PageIndex = 1,
            PageSize = 10,
            WidthRequest = 980d
        };

        // Table of investors: six columns at a 1200-unit width.
        InvestorDraggable.BindingContext = new TableItemModel
        {
            Id = Guid.Parse("6a052e4a-1f9d-47e0-9d3b-7ee2d4f1c0a2"),
            Name = "转增股东构成",
            Headers = new List<string>
            {
                "股东名字",
                "股东属性",
                "金额",
                "资本份额",
                "转增后资本份额",
                "资本转增款壹汇报状态【已生成信】"
            },
            PageIndex = 1,
            PageSize = 10,
            WidthRequest = 1200d
        };
    }

    /// <summary>
    /// Bound to the "utilityId" query parameter by the QueryProperty attribute. Reading it returns
    /// the parsed Guid as text, or null when nothing valid was supplied.
    /// </summary>
    private string? UtilityIdText
    {
        get => _preferredUtilityId?.ToString();
        set
        {
            _preferredUtilityId = Guid.TryParse(value, out var utilityId)
                ? utilityId
                : null;
        }
    }

    /// <summary>
    /// Covers the same key when navigation passes a dictionary; the value is turned to text and
    /// parsed by the UtilityIdText setter.
    /// </summary>
    void IQueryAttributable.ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("utilityId", out var value))
            UtilityIdText = value?.ToString();
    }

    /// <summary>
    /// Stops when the session check returns no view model. Otherwise it initializes first, because
    /// the refresh step needs the record id that initialization stores.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var viewModel = MobileSessionNavigator.EnsureAuthenticated(BindingContext as MobileAssignCapitalPageViewModel);
        if (viewModel is null) return;

        await InitializeViewStateAsync();
        await RefreshRelatedCapitalStateAsync();
    }

    /// <summary>
    /// Re-reads the loaded record, sets the balance-updated flag from BalanceSheetUpdatedAt, puts
    /// the transferred-result objects into the investor table, and shows the submission notice when
    /// the balance was updated. The empty catch swallows any failure, so the page keeps the state
    /// that initialization left.
    /// </summary>
    private async Task RefreshRelatedCapitalStateAsync()
    {
        if (_loadedCapitalIncreaseId is null) return;

        try
        {
            var latestIncrease = await _financingService.GetCapitalIncreaseAsync(_loadedCapitalIncreaseId.Value);
            if (latestIncrease is null) return;

            _isBalanceUpdated = latestIncrease.BalanceSheetUpdatedAt.HasValue;
            var resultObjects = BuildTransferredResultObjects(latestIncrease);
            InvestorDraggable.SetObjectAsync(new ListFormQueryResultObject { Id = latestIncrease.Id, ResultObjects = resultObjects });

            ContributionSubmissionNotification.IsVisible = _isBalanceUpdated;

            // Must run after _isBalanceUpdated changes so the controls match the new lock state.
            RefreshEditingState();
        }
        catch { }
    }

    /// <summary>
    /// Each of these field completion or selection events saves the draft through
    /// SaveDraftAndReturnAsync.
    /// </summary>
    private async void OnFileNumberCompleted(object? sender, EventArgs e) => await SaveDraftAndReturnAsync();

    private async void OnRecordNumberCompleted(object? sender, EventArgs e) => await SaveDraftAndReturnAsync();

    private async void OnRecordYearCompleted(object? sender, EventArgs e) => await SaveDraftAndReturnAsync();

    private async void OnRecordMonthCompleted(object? sender, EventArgs e) => await SaveDraftAndReturnAsync();

    private async void OnAccountingOfficerSelected(object? sender, EventArgs e) => await SaveDraftAndReturnAsync();

    /// <summary>
    /// A positive NestedIndex is a 1-based position into the investor rows and opens that investor
    /// for editing. Any other value, including one past the end of the list, creates a new investor
    /// of the selected type. Example: NestedIndex 2 looks up _investorRowNumbers[1], the second row
    /// by RowNumber.
    /// </summary>
    private async void OnInvestorSelected(object? sender, ObjectCompletedEventArgs e)
    {
        if (e.Result is not SelectItemModel selectItemModel) return;

        if (selectItemModel.NestedIndex is > 0 and var nestedPos && nestedPos - 1 < _investorRowNumbers.Count)
        {
            var existingInvestors = await _financingService.GetCapitalIncreaseInvestorsAsync();
            // Looks the investor up again in a fresh list from the service, by row number, because
            // the table rows hold no investor object. If the lists have drifted apart, the match
            // can fail and the alert below is shown.
            var investor = existingInvestors.FirstOrDefault(item => item.RowNumber == _investorRowNumbers[nestedPos - 1]);
            if (investor is null)
                await DisplayAlertAsync("让渡录入", $"未找到{GetInvestorLabel(selectItemModel.Type)}，请刷新页面后重试。", "确定");
            else
            {
                var edited = await ShowInvestorEditorAsync("修改让渡方", investor, selectItemModel.Type);
                if (edited is not null)
                {
                    // ShowInvestorEditorAsync returns the same instance it edited, so the
                    // reference filter drops the old entry and appending the edited one keeps a
                    // single copy. The save receives the whole investor list, not only this
                    // record's investors.
                    await _financingService.SaveCapitalIncreaseInvestorsAsync([.. existingInvestors.Where(item => !ReferenceEquals(item, investor)), edited]);
                    await LoadInvestorListAsync((await LoadCurrentCapitalIncreaseAsync()).Id);
                }
            }
            return;
        }

        await CreateInvestorAsync(selectItemModel.Type);
    }

    /// <summary>
    /// Sets the busy and initializing flags, then builds the draft payload. A record matching the
    /// preferred utility takes precedence; otherwise the record named by
    /// _preferredCapitalIncreaseId is used. The method then loads the summary, writes every form
    /// field, applies the mode constraints and loads both tables. The finally block clears the
    /// flags even when a step throws, and the exception still reaches the caller.
    /// </summary>
    private async Task InitializeViewStateAsync()
    {
        try
        {
            var viewModel = (MobileAssignCapitalPageViewModel)BindingContext;
            _isInitializing = true;
            viewModel.IsBusy = true;
            viewModel.StatusMessage = "正在初始化增资信息...";

            await _draftService.InitializeDraftIfNeededAsync();
            var payload = await _draftService.GetPayloadAsync();

            if (_preferredUtilityId is not null)
            {
                // Takes the first capital increase whose UtilityId equals the preferred utility.
                // When there is no match, the payload stays as the draft service returned it.
                var preferredCapitalIncrease = (await _reportService.GetCapitalIncreasesAsync())
                    .FirstOrDefault(item => item.UtilityId == _preferredUtilityId);

                if (preferredCapitalIncrease is not null)
                {
                    payload.CapitalIncreaseId = preferredCapitalIncrease.Id;
                    payload.StartedAt = preferredCapitalIncrease.StartedAt;
                    payload.HasTransferredCapital = preferredCapitalIncrease.HasTransferredCapital;
                    payload.BusinessScope = preferredCapitalIncrease.NewBusinessScope;
                    payload.ApprovalNumber = preferredCapitalIncrease.ApprovalNumber;
                    payload.Branch = preferredCapitalIncrease.Branch.EnumToCaption();
                    payload.BusinessSubType = preferredCapitalIncrease.BusinessSubType.EnumToCaption();
                    payload.FileNumber = preferredCapitalIncrease.FileNumber;
                    payload.RecordNumber = preferredCapitalIncrease.RecordNumber;
                    payload.RecordYear = preferredCapitalIncrease.RecordYear;
                    payload.RecordMonth = preferredCapitalIncrease.RecordMonth;
                    payload.ContributionMode = preferredCapitalIncrease.ContributionMode;
                    payload.AccountingOfficerIds = preferredCapitalIncrease.AccountingOfficerIds.ToList();
                }
            }
            else if (!string.IsNullOrWhiteSpace(_preferredCapitalIncreaseId) && Guid.TryParse(_preferredCapitalIncreaseId, out var id))
            {
                var preferredCapitalIncrease = await _financingService.GetCapitalIncreaseAsync(id);
                if (preferredCapitalIncrease is not null)
                {
                    payload.CapitalIncreaseId = preferredCapitalIncrease.Id;
                    payload.StartedAt = preferredCapitalIncrease.StartedAt;
                    // Unlike the utility path above, this path always sets HasTransferredCapital
                    // to false instead of copying it from the record.
                    payload.HasTransferredCapital = false;
                    payload.BusinessScope = preferredCapitalIncrease.NewBusinessScope;
                    payload.ApprovalNumber = preferredCapitalIncrease.ApprovalNumber;
                    payload.Branch = preferredCapitalIncrease.Branch.EnumToCaption();
                    payload.BusinessSubType = preferredCapitalIncrease.BusinessSubType.EnumToCaption();
                    payload.FileNumber = preferredCapitalIncrease.FileNumber;
                    payload.RecordNumber = preferredCapitalIncrease.RecordNumber;
                    payload.RecordYear = preferredCapitalIncrease.RecordYear;
                    payload.RecordMonth = preferredCapitalIncrease.RecordMonth;
                    payload.ContributionMode = preferredCapitalIncrease.ContributionMode;
                    payload.AccountingOfficerIds = preferredCapitalIncrease.AccountingOfficerIds.ToList();
                }
            }

            var resolvedUtilityId = await ResolveUtilityIdAsync();
            var summary = await _reportService.GetDealSummaryAsync(resolvedUtilityId);
            // The id must be stored before BuildSummaryText and the table loads run; both the
            // summary text and RefreshEditingState read _isBalanceUpdated, which is set on the
            // next line.
            _loadedCapitalIncreaseId = payload.CapitalIncreaseId;
            _isBalanceUpdated = summary.CapitalIncreaseBalanceUpdatedAt.HasValue;

            ResultObject = new ListFormQueryResultObject { Id = payload.CapitalIncreaseId };
            // Yields once after ResultObject is assigned, so queued work can run before the form
            // fields are written.
            await Task.Delay(1);

            viewModel.SummaryText = BuildSummaryText(summary);
            var form = viewModel.FormDefinition;
            SetFieldValue(form, "StartedAt", payload.StartedAt);
            SetFieldValue(form, "HasTransferredCapital", payload.HasTransferredCapital);
            SetFieldValue(form, "BusinessScope", payload.BusinessScope);
            SetFieldValue(form, "ApprovalNumber", payload.ApprovalNumber);
            SetFieldValue(form, "Branch", payload.Branch);
            SetFieldValue(form, "BusinessSubType", payload.BusinessSubType);
            SetFieldValue(form, "FileNumber", payload.FileNumber);
            SetFieldValue(form, "RecordNumber", payload.RecordNumber);
            SetFieldValue(form, "RecordYear", payload.RecordYear);
            SetFieldValue(form, "RecordMonth", payload.RecordMonth);
            SetFieldValue(form, "ContributionMode", payload.ContributionMode);
            // The field copy must be kept in step with the form value: the constraints and label
            // methods read _contributionMode, not the form.
            _contributionMode = payload.ContributionMode;
            ApplyContributionModeConstraints();
            RefreshContributionModeSelectionUi();
            SetFieldValue(form, "AccountingOfficerIds", payload.AccountingOfficerIds);

            await ApplyMergedFieldLayoutAsync();
            // Guid.Empty is passed when the payload has no id. If no record is found,
            // LoadAssignableCapitalListAsync catches its own exception and shows an alert.
            // LoadInvestorListAsync then shows an empty table, since no investor matches that id.
            await LoadAssignableCapitalListAsync(payload.CapitalIncreaseId ?? Guid.Empty);
            await LoadInvestorListAsync(payload.CapitalIncreaseId ?? Guid.Empty);

            ContributionSubmissionNotification.IsVisible = _isBalanceUpdated;

            // IsBusy is still true at this point, so this call leaves everything non-editable; the
            // call in finally, after IsBusy is cleared, sets the real state.
            RefreshEditingState();

            viewModel.StatusMessage = "增资信息已初始化，请校核后继续办理往来公司和资本转增。";
        }
        finally
        {
            _isInitializing = false;
            ((MobileAssignCapitalPageViewModel)BindingContext).IsBusy = false;
            RefreshEditingState();
        }
    }

    /// <summary>
    /// Chooses the utility in this order: the preferred id if it exists among the deals, then the
    /// active id if it still exists, then the first deal. It returns null only when the last
    /// fallback finds no deals. Each step fetches the deal list again.
    /// </summary>
    private async Task<Guid?> ResolveUtilityIdAsync()
    {
        if (_preferredUtilityId is not null)
        {
            var preferredDeals = await _reportService.GetDealsAsync();
            var hasPreferredUtility = preferredDeals.Any(item => item.Id == _preferredUtilityId);
            if (hasPreferredUtility)
            {
                // A valid preferred id also becomes the active one, so later calls keep using it.
                _activeUtilityId = _preferredUtilityId;
                return _preferredUtilityId;
            }
        }

        if (_activeUtilityId is not null)
        {
            var deals = await _reportService.GetDealsAsync();
            var hasActiveUtility = deals.Any(item => item.Id == _activeUtilityId);
            if (hasActiveUtility)
                return _activeUtilityId;
        }

        var fallbackDeals = await _reportService.GetDealsAsync();
        _activeUtilityId = fallbackDeals.FirstOrDefault()?.Id;
        return _activeUtilityId;
    }

    /// <summary>
    /// Rebuilds the capital-source rows from the record's balance-sheet accounts. Share capital and
    /// current income are required and throw if missing; retained earnings is optional and adds a
    /// third row only when found. For records with transferred capital, it also works out
    /// percentages, carried amounts and the three bar heights. Any exception, including a missing
    /// record, is caught and shown as an alert.
    /// </summary>
    private async Task LoadAssignableCapitalListAsync(Guid capitalIncreaseId)
    {
        try
        {
            _assignableCapitalOptions.Clear();
            var capitalIncrease = await _financingService.GetCapitalIncreaseAsync(capitalIncreaseId)
                            ?? throw new InvalidOperationException("未找到当前增资记录。");
            var shareCapital = await _balanceSheetService.GetAccountBySubjectCodeAsync(
                                  capitalIncrease.ShareCapitalShares,
                                  capitalIncrease.ShareCapitalCode,
                                  capitalIncrease.ShareCapitalSubName)
                              ?? throw new InvalidOperationException($"未找到当前公司的实收股本科目 {capitalIncrease.ShareCapitalCode}。");
            var currentIncome = await _balanceSheetService.GetAccountBySubjectCodeAsync(
                                     capitalIncrease.CurrentIncomeShares,
                                     capitalIncrease.CurrentIncomeCode,
                                     capitalIncrease.CurrentIncomeSubName)
                                 ?? throw new InvalidOperationException($"未找到当前公司的本年利润科目 {capitalIncrease.CurrentIncomeCode}。");
            var retainedEarnings = await _balanceSheetService.GetAccountBySubjectCodeAsync(
                                      capitalIncrease.RetainedEarningsShares,
                                      capitalIncrease.RetainedEarningsCode,
                                      capitalIncrease.RetainedEarningsSubName);

            // Only investors of this record that are not in Drafted status count; their amounts
            // are added back into each source below.
            var existingInvestors = await _financingService.GetCapitalIncreaseInvestorsAsync();
            var existingSources = existingInvestors
                .Where(item => item.CapitalIncreaseId == capitalIncreaseId && item.Status != InvestorStatus.Drafted)
                .ToArray();

            if (capitalIncrease.HasTransferredCapital)
            {
                AddAssignableCapitalOption("实收资本", shareCapital);
                AddAssignableCapitalOption("本年利润", currentIncome);

                if (retainedEarnings is not null)
                    AddAssignableCapitalOption("未分配利润", retainedEarnings);

                // Shares 100% across the rows in proportion to their rounded amounts, and the last
                // row takes whatever is left so the total is exactly 100. Example: amounts 300,
                // 100 and 100 (total 500) give 60%, then 20% (leaving 20), and the last row gets
                // 20%. Three equal amounts give 33.33, 33.33 and a final 33.34.
                const decimal totalPercentage = 100m;
                var incommingRetainedEarnings = decimal.Round(existingSources.Sum(investor => investor.RetainedEarningsAmount), 2);
                var incommingCurrentIncome = decimal.Round(existingSources.Sum(investor => investor.CurrentIncomeAmount), 2);
                var incommingOriginalIncome = decimal.Round(existingSources.Sum(investor => investor.OriginalStockholdingAmount), 2);

                var percentage = 0m;
                var restPercentage = totalPercentage;
                var amount = 0m;
                var totalAmount = _assignableCapitalOptions.Sum(item => decimal.Round(item.AvailableAmount, 2));
                for (var i = 0; i < _assignableCapitalOptions.Count; i++)
                {
                    var availableAmount = decimal.Round(_assignableCapitalOptions[i].AvailableAmount, 2);

                    // A zero or negative total makes every raw percentage 0, so the first rows get
                    // 0 and the last row receives the full 100.
                    var rawPercentage = totalAmount <= 0m
                        ? 0m
                        : decimal.Round(100m * (availableAmount / totalAmount), 2);

                    if (i == _assignableCapitalOptions.Count - 1)
                    {
                        percentage = restPercentage;
                        restPercentage = 0m;
                    }
                    else if (rawPercentage > restPercentage)
                    {
                        percentage = restPercentage;
                        restPercentage = 0m;
                    }
                    else
                    {
                        percentage = rawPercentage;
                        restPercentage = decimal.Round(restPercentage - rawPercentage, 2);
                    }

                    // Amount adds up across iterations. With the example above: 0.01×300×60 = 180
                    // after the first row, +0.01×100×20 = 200 after the second, and 220 after the
                    // third. Each row's new AvailableAmount is this running total plus that row's
                    // incoming investor sum.
                    amount += 0.01m * availableAmount * percentage;

                    // Sets the source account by position. A third row exists only when retained
                    // earnings was found, so the null arm is reached only for extra rows.
                    _assignableCapitalOptions[i].PrimarySourceAccount = i switch
                    {
                        0 => shareCapital,
                        1 => currentIncome,
                        2 when retainedEarnings is not null => retainedEarnings,
                        _ => null
                    };

                    _assignableCapitalOptions[i].AvailableAmount = availableAmount;

                    _assignableCapitalOptions[i].PercentageText = $"{percentage}%";
                    _assignableCapitalOptions[i].IsSelected = true;

                    // Keeps the row's own rounded balance in a separate field before
                    // AvailableAmount is replaced with the running total plus the incoming sum.
                    if (i == 0)
                    {
                        _assignableCapitalOptions[0].OriginalCapitalAmount = availableAmount;
                        _assignableCapitalOptions[0].AvailableAmount = decimal.Round(amount + incommingOriginalIncome, 2);
                    }
                    else if (i == 1)
                    {
                        _assignableCapitalOptions[1].CurrentIncomeAmount = availableAmount;
                        _assignableCapitalOptions[1].AvailableAmount = decimal.Round(amount + incommingCurrentIncome, 2);
                    }
                    else if (i == 2)
                    {
                        _assignableCapitalOptions[2].RetainedEarningsAmount = availableAmount;
                        _assignableCapitalOptions[2].AvailableAmount = decimal.Round(amount + incommingRetainedEarnings, 2);
                    }
                }

                var graphicLineOneAmount = _assignableCapitalOptions[0].AvailableAmount;
                var graphicLineTwoAmount = _assignableCapitalOptions[1].AvailableAmount;
                // The third bar uses 0 when there is no retained-earnings row.
                var graphicLinethreeAmount = _assignableCapitalOptions.ElementAtOrDefault(2)?.AvailableAmount ?? 0m;
                var totalGraphicAmount = graphicLineOneAmount + graphicLineTwoAmount + graphicLinethreeAmount;

                // Each bar's height is its share of 6 units, rounded with decimal Math.Round's
                // default to-even rule. Example: 180, 200 and 220 out of 600 give 1.8, 2.0 and
                // 2.2, which round to 2, 2 and 2. All bars are 0 when the total is not positive.
                const decimal graphicLineMaxHeight = 6m;
                ColoredboardForFirstLineConstraint.HeightRequest = (double)(totalGraphicAmount > 0
                    ? Math.Round(graphicLineMaxHeight * (graphicLineOneAmount / totalGraphicAmount))
                    : 0);

                ColoredboardForSecondLineConstraint.HeightRequest = (double)(totalGraphicAmount > 0
                    ? Math.Round(graphicLineMaxHeight * (graphicLineTwoAmount / totalGraphicAmount))
                    : 0);

                ColoredboardForThirdLineConstraint.HeightRequest = (double)(totalGraphicAmount > 0
                    ? Math.Round(graphicLineMaxHeight * (graphicLinethreeAmount / totalGraphicAmount))
                    : 0);
            }
            else
            {
                // Without transferred capital, rows keep their account balances, are left
                // unselected and keep the "0%" text, and all bars are hidden.
                AddAssignableCapitalOption("实收资本", shareCapital);
                AddAssignableCapitalOption("本年利润", currentIncome);

                if (retainedEarnings is not null)
                    AddAssignableCapitalOption("未分配利润", retainedEarnings);

                ColoredboardForFirstLineConstraint.HeightRequest = 0;

                ColoredboardForSecondLineConstraint.HeightRequest = 0;

                ColoredboardForThirdLineConstraint.HeightRequest = 0;
            }

            // The rows must be fully computed first, because the status text counts the selected
            // rows.
            RefreshAssignableCapitalItems();
            UpdateStatusText(capitalIncrease);
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("持续更新代办工作", ex.Message, "确定");
        }
    }

    /// <summary>
    /// Rows start with the account's current amount rounded to two decimals and a candidate count
    /// of zero.
    /// </summary>
    private void AddAssignableCapitalOption(string name, BalanceSheetAccountInfo sourceAccount)
    {
        _assignableCapitalOptions.Add(new AssignableCapitalOption(sourceAccount.AccountCode, name)
        {
            PrimarySourceAccount = sourceAccount,
            AvailableAmount = Round2(sourceAccount.CurrentAmount),
            CandidateCount = 0
        });
    }

    /// <summary>
    /// Shows this record's investors ordered by RowNumber and stores their row numbers in the same
    /// order. Each row's text includes the post-increase share, computed as StockholdingAmount /
    /// OriginalSubscriptionAmount × 100 and rounded to two decimals. Example: 150,000 on a 100,000
    /// subscription gives 150. A subscription of zero or less shows 0.
    /// </summary>
    private async Task LoadInvestorListAsync(Guid capitalIncreaseId)
    {
        var investors = (await _financingService.GetCapitalIncreaseInvestorsAsync())
            .Where(item => item.CapitalIncreaseId == capitalIncreaseId)
            .OrderBy(item => item.RowNumber)
            .ToArray();

        _investorRowNumbers = investors.Select(item => item.RowNumber).ToList();
        var resultObjects = investors
            .Select(investor =>
            {
                var percentage = investor.OriginalSubscriptionAmount > 0m
                    ? Math.Round((investor.StockholdingAmount / investor.OriginalSubscriptionAmount) * 100m, 2)
                    : 0m;

                return new ListFormResultObject
                {
                    Id = investor.Id,
                    Type = CapitalIncreaseTransferFormDefinition.InvestorFormType,
                    ReferencedBy = $"{(investor.ShareholderType != ShareholderType.Independent ? "新股东" : "新独立股东")}{investor.ShareholderName}持有{investor.OriginalSubscriptionRatio}%股权，投资{investor.OriginalSubscriptionAmount:C2}，增资后持有{percentage}%股权,认缴{investor.StockholdingAmount:C2}",
                };
            })
            .ToArray();

        InvestorDraggable.SetObject(new ListFormQueryResultObject { Id = capitalIncreaseId, ResultObjects = resultObjects });
    }

    /// <summary>
    /// Editing is allowed only when the page is not busy and the balance has not been updated. Both
    /// tables, the mode button and the officer picker follow that value, and the officer summary
    /// label is shown exactly when editing is not allowed.
    /// </summary>
    private void RefreshEditingState()
    {
        var viewModel = (MobileAssignCapitalPageViewModel)BindingContext;
        var isEditable = !viewModel.IsBusy && !_isBalanceUpdated;

        ContributionModeButton.IsVisible = isEditable;

        AccountingOfficerPickerButton.IsVisible = isEditable;
        AccountingOfficerSummaryLabel.IsVisible = !isEditable;
        AssignableCapitalList.IsEditable = isEditable;
        InvestorList.IsEditable = isEditable;
    }

    /// <summary>
    /// Lets the user pick the contribution mode from an action sheet. The cancel text returns
    /// without any change. The cash text selects Cash; any other result, including a null from a
    /// dismissed sheet, selects InKind. The form, constraints and label are then updated, at least
    /// one source row is kept selected, the grid is re-applied and the draft is saved. Errors are
    /// shown as an alert.
    /// </summary>
    private async void OnContributionModeClicked(object? sender, EventArgs e)
    {
        try
        {
            var selection = await DisplayActionSheetAsync(
                "选择转增方式",
                "取消",
                null!,
                "货币转增(增加银行存款或者增加资产)",
                "实物转增(增加各种资产)");

            if (Equals(selection, "取消")) return;

            _contributionMode = Equals(selection, "货币转增(增加银行存款或者增加资产)")
                ? CapitalIncreaseContributionMode.Cash
                : CapitalIncreaseContributionMode.InKind;

            SetFieldValue(((MobileAssignCapitalPageViewModel)BindingContext).FormDefinition, "ContributionMode", _contributionMode);
            ApplyContributionModeConstraints();
            RefreshContributionModeSelectionUi();
            SyncSelectedAssignableCapitalSelection(true);
            AssignableCapitalList.EnforceGridTableItemModel();
            await SaveDraftAndReturnAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("有关资本转增和往来公司股东增资操作", ex.Message, "确定");
        }
    }

    private void RefreshContributionModeSelectionUi()
    {
        var isCash = _contributionMode == CapitalIncreaseContributionMode.Cash;

        ContributionModeLabel.Text = isCash ? "货币转增" : "实物转增";
    }

    /// <summary>
    /// Cash mode forces the last capital row to be selected and limits the investor table to 2
    /// entries; in-kind mode allows 50.
    /// </summary>
    private void ApplyContributionModeConstraints()
    {
        AssignableCapitalList.IsLastOneSelected = _contributionMode == CapitalIncreaseContributionMode.Cash;
        InvestorDraggable.MaxQuantity = _contributionMode == CapitalIncreaseContributionMode.Cash ? 2 : 50;
    }

    private bool IsCashMode => _contributionMode == CapitalIncreaseContributionMode.Cash;

    /// <summary>
    /// Only adds a selection: when asked, with no rows selected and at least one row present, it
    /// selects the first row. Existing selections are never cleared.
    /// </summary>
    private void SyncSelectedAssignableCapitalSelection(bool collapseToFirst)
    {
        var selectedOptions = _assignableCapitalOptions.Where(item => item.IsSelected).ToList();
        if (collapseToFirst && selectedOptions.Count == 0 && _assignableCapitalOptions.Count > 0)
            _assignableCapitalOptions[0].IsSelected = true;
    }

    /// <summary>
    /// Decides whether to continue even though balances would be inadequate. It returns false when
    /// the cloned balances show no deficit, or when the reserve after applying the mode direction
    /// is zero or less. Otherwise it lists the distinct accounts still short, shows the total
    /// deficit and the reserve left after the transfer, and returns the user's choice.
    /// </summary>
    private async Task<bool> ShouldCarryBalanceWithTemporaryAdequacyAsync(
        BalanceSheetAccountInfo capitalReserveAccount,
        CapitalIncreaseContributionMode mode,
        IReadOnlyCollection<BalanceSheetAccountInfo> balances,
        decimal contributionAmount)
    {
        // The adequacy checks run on new account instances built by CloneBalanceAccount.
        var balancesAfterTransfer = balances
            .Select(item => CloneBalanceAccount(item))
            .ToArray();

        var deficitAmount = decimal.Round(_balanceSheetService.GetPreviousDebitAdequacyAmount(balancesAfterTransfer), 2);
        if (deficitAmount <= 0m)
            return false;

        // In-kind subtracts the contribution from the reserve's current amount and cash adds it;
        // see ApplyFinancingDirection.
        var capitalReserveAfterTransfer = decimal.Round(
            ApplyFinancingDirection(capitalReserveAccount, mode, contributionAmount),
            2);
        if (capitalReserveAfterTransfer <= 0m)
            return false;

        var insufficientAccounts = balancesAfterTransfer
            .Where(item => decimal.Round(_balanceSheetService.GetPreviousDebitAdequacyAmount(item), 2) > 0m)
            .Select(item => $"{item.AccountCode}.{item.SubAccountName}")
            .Distinct()
            .ToArray();

        var confirmed = await DisplayAlertAsync(
            "科目余额充足性确认",
            string.Join(
                Environment.NewLine,
                "资本公积转增实收资本后，新的资金方向仍会导致余额不充足。",
                $"当前仍有 {insufficientAccounts.Length} 个科目不充足，累计不足金额 {deficitAmount:N2} 元。",
                $"转增后可用于结转的资本公积余额为 {capitalReserveAfterTransfer:N2} 元。",
                "是否仍要继续转增，并按当前金额临时结转本次余额？"),
            "继续转增",
            "取消");

        return confirmed;
    }

    /// <summary>
    /// Checks the transfer in order: seed data is ensured, the reserve account must exist, the
    /// amount must be positive, the amount must not exceed the reserve's previous debit balance,
    /// and balances must be adequate unless the caller has already accepted a temporary carry. Each
    /// failed check throws with a message. Only when every check passes is one voucher revision
    /// written for the reserve account.
    /// </summary>
    private async Task ApplyCapitalReserveTransferLocallyAsync(
        CapitalIncreaseRecord capitalIncrease,
        CapitalIncreaseContributionMode mode,
        CapitalIncreaseTransferMode transferMode,
        decimal contributionAmount,
        bool balanceCarriedTemporarilyAdequate)
    {
        await _balanceSheetService.EnsureSeedDataAsync();

        var shares = capitalIncrease.CapitalReserveShares;
        var capitalReserveAccount = await _balanceSheetService.GetAccountBySubjectCodeAsync(
            shares,
            capitalIncrease.CapitalReserveCode,
            capitalIncrease.CapitalReserveSubName);

        if (capitalReserveAccount is null)
            throw new InvalidOperationException($"未找到资本公积科目 {capitalIncrease.CapitalReserveCode}。");
        if (contributionAmount <= 0m)
            throw new InvalidOperationException("本次资本转增金额必须大于 0。");

        var balances = await _balanceSheetService.GetAccountsAsync(shares);
        var accounts = await _balanceSheetService.GetSubjectConfigurationsAsync(shares);

        // The balance is rounded to two decimals before the comparison, so a contribution equal to
        // the rounded balance is accepted.
        var currentCapitalReserveBalance = decimal.Round(_balanceSheetService.GetPreviousDebitBalance(capitalReserveAccount), 2);
        if (currentCapitalReserveBalance < contributionAmount)
            throw new InvalidOperationException("本次资本转增金额不能超过当前资本公积可用余额。");

        if (!balanceCarriedTemporarilyAdequate && !_balanceSheetService.HasPreviousDebitAdequacy(balances))
            throw new InvalidOperationException("转增后已出现余额不充足科目，不能结转余额。");

        var balanceSheetAccounts = _balanceSheetService.CompileBalanceSheet(balances, accounts);
        var balanceSheetSummaries = _balanceSheetService.CompileBalanceSheetSummaries(balanceSheetAccounts);
        var ledgerSummaries = _balanceSheetService.CompileLedgerSummaries(balances, accounts);
        var generatedOn = DateTimeOffset.Now;

        // The voucher summary joins the approval number, the mode caption and the record's three
        // percentage fields.
        var summary = $"报批号:{capitalIncrease.ApprovalNumber}，资本转增，是否有转让出资方:否，出资方式:{mode.EnumToCaption()}，存量股东持股转增股权比例{capitalIncrease.StockholdersPercentage}%,装备股东持股股权比例:{capitalIncrease.InjectionManPercentage}%，新股东持股股权{capitalIncrease.NewManPercentage}%";
        _ = await _balanceSheetService.CreateVoucherRevisionAsync(
            shares,
            generatedOn,
            _reportService.BookId,
            capitalReserveAccount.AccountCode,
            "业务号/合同号",
            "摘要",
            _financingService.LoginName ?? "系统",
            summary,
            [
                "1",
                capitalIncrease.ShareCapitalCode,
                mode == CapitalIncreaseContributionMode.Cash ? "1001" : "资产类科目",
                "1002"
            ],
            transferMode == CapitalIncreaseTransferMode.SingleLine
                ? contributionAmount
                : contributionAmount,
            0m,
            "",
            "",
            true);
    }
    

    /// <summary>
    /// Builds a new Drafted investor for the current record, copying the company, licence, scope,
    /// control-right and equity fields from it. An unparsable shareholder type falls back to
    /// Independent. After the editor returns, the investor is saved, the table is reloaded and the
    /// next step follows the mode. Cancelling the editor saves nothing.
    /// </summary>
    private async Task CreateInvestorAsync(string shareholderType)
    {
        var capitalIncrease = await LoadCurrentCapitalIncreaseAsync();
        var investor = new CapitalIncreaseInvestorInfo
        {
            CapitalIncreaseId = capitalIncrease.Id,
            Source = capitalIncrease.Source,
            Status = InvestorStatus.Drafted,
            ShareholderType = Enum.TryParse<ShareholderType>(shareholderType, out var parsedShareholderType)
                ? parsedShareholderType
                : ShareholderType.Independent,
            CompanyCode = capitalIncrease.CompanyCode,
            CompanyName = capitalIncrease.CompanyName,
            NameAdjustmentStatus = capitalIncrease.NameAdjustmentStatus,
            OriginalName = capitalIncrease.OriginalName,
            IsNameModified = capitalIncrease.IsNameModified,
            OldCompanyName = capitalIncrease.OldCompanyName,
            PreferredCompanyName = capitalIncrease.PreferredCompanyName,
            LicenseDocumentName = capitalIncrease.LicenseDocumentName,
            BusinessLicenseOssName = capitalIncrease.BusinessLicenseOssName,
            RegisteredCapital = capitalIncrease.RegisteredCapital,
            IsRegisteredCapitalIncreased = capitalIncrease.IsRegisteredCapitalIncreased,
            IncreasedRegisteredCapitalAmount = capitalIncrease.IncreasedRegisteredCapitalAmount,
            EnterpriseType = capitalIncrease.EnterpriseType,
            EnterpriseTypeAdjustmentStatus = capitalIncrease.EnterpriseTypeAdjustmentStatus,
            OldEnterpriseType = capitalIncrease.OldEnterpriseType,
            PreferredEnterpriseType = capitalIncrease.PreferredEnterpriseType,
            BusinessScope = capitalIncrease.BusinessScope,
            BusinessScopeAdjustmentStatus = capitalIncrease.BusinessScopeAdjustmentStatus,
            OldBusinessScope = capitalIncrease.OldBusinessScope,
            PreferredBusinessScope = capitalIncrease.PreferredBusinessScope,
            IsBusinessScopeOptimization = capitalIncrease.IsBusinessScopeOptimization,
            BusinessScopeOptimizationMethod = capitalIncrease.BusinessScopeOptimizationMethod,
            ChangeItemApprovalNumberData = capitalIncrease.ChangeItemApprovalNumberData,
            IdentityPropertyType = capitalIncrease.IdentityPropertyType,
            CompanyControlRightProject = capitalIncrease.CompanyControlRightProject,
            CurrentControlRightProject = capitalIncrease.CurrentControlRightProject,
            IsControlRightProductChanged = capitalIncrease.IsControlRightProductChanged,
            OldEquityRatioText = "",
            NewEquityRatioText = "",
            HistoricalEquityRatio = capitalIncrease.HistoricalEquityRatio,
            CurrentEquityPercent = capitalIncrease.CurrentEquityPercent,
            CurrentEquityRatio = capitalIncrease.CurrentEquityRatio,
            CurrentEquityRatioText = capitalIncrease.CurrentEquityRatioText ?? string.Empty,
            IsCurrentOptimizationProduct = capitalIncrease.IsCurrentOptimizationProduct,
            CompanyOptimizationProduct = capitalIncrease.CompanyOptimizationProduct,
            CompanyCodeAdjustmentStatus = capitalIncrease.CompanyCodeAdjustmentStatus,
            PreferredCompanyCode = capitalIncrease.PreferredCompanyCode,
            OldCompanyCode = capitalIncrease.OldCompanyCode
        };

        investor = await ShowInvestorEditorAsync(GetInvestorEditorTitle(investor.ShareholderType.ToString()), investor, investor.ShareholderType.ToString(), true);
        if (investor is not null)
        {
            try
            {
                var existingInvestors = await _financingService.GetCapitalIncreaseInvestorsAsync();
                var otherInvestors = existingInvestors.Where(item => item.CapitalIncreaseId != capitalIncrease.Id);
                // Saves the full existing list with the new investor appended.
                await _financingService.SaveCapitalIncreaseInvestorsAsync([.. existingInvestors, investor]);
                await LoadInvestorListAsync(capitalIncrease.Id);

                switch (_contributionMode)
                {
                    // Cash mode saves the draft only once the investor table holds at least two
                    // entries; before that it asks the user to add another investor.
                    case CapitalIncreaseContributionMode.Cash:
                        {
                            if (InvestorDraggable.InvestorQuantity >= 2)
                                await SaveDraftAndReturnAsync();
                            else
                                await DisplayAlertAsync("持续更新代办工作", $"改{GetInvestorLabel(investor.ShareholderType.ToString())}成功，请继续填写让资本进入对应转让方的战略投资者，第二方战略投资者。", "确定");
                        }
                        break;
                    case CapitalIncreaseContributionMode.InKind:
                        {
                            await SaveDraftAndReturnAsync();
                        }
                        break;
                    default:
                        // Any mode other than Cash or InKind throws; the catch below shows the
                        // message.
                        throw new ArgumentOutOfRangeException($"增资方式,{_contributionMode}");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("让渡录入", $"{ex.Message}", "确定");
            }
        }
    }

    /// <summary>
    /// Pushes a form editor for the investor and waits on it in a loop. A null result means cancel.
    /// Save or submit copies the form values and relations onto the same instance and returns it.
    /// The Delete custom action removes a persisted investor, but never one flagged as new, and
    /// returns null. Any other action, or an exception (shown as an alert), keeps waiting on the
    /// same editor.
    /// </summary>
    private async Task<CapitalIncreaseInvestorInfo?> ShowInvestorEditorAsync(
        string title,
        CapitalIncreaseInvestorInfo investor,
        string sheetType,
        bool isNew = false)
    {
        // The editor's store key is tied to the investor id, so each investor gets its own key.
        var storeKey = $"InvestorForm::{investor.Id}";

        var capitalIncrease = await LoadCurrentCapitalIncreaseAsync();

        var definition = CapitalIncreaseTransferFormDefinition.CreateInvestorDefinition(capitalIncrease, investor, Round2);
        
        var page = new MobileFormEditorPage(definition, storeKey, () => _balanceSheetService.Path, title);
        await Navigation.PushAsync(page);

        while (true)
        {
            var result = await page.WaitForResultAsync();
            if (result is null)
            {
                return null;
            }

            try
            {
                switch (result.ActionName)
                {
                    case MobileFormEditorPage.SaveActionName:
                    case MobileFormEditorPage.SubmitActionName:
                        ApplyInvestorFormValues(capitalIncrease, investor, result.Values);

                        if (result.Relations is not null)
                        {
                            investor.Level = result.Relations.Level;
                            investor.Parent = result.Relations.Parent;
                        }

                        return investor;
                    case MobileFormEditorPage.CustomActionName when Equals(result.CommandParameter, "Delete"):
                        if (investor.Id != Guid.Empty && !isNew)
                            await _financingService.DeleteCapitalIncreaseInvestorAsync(investor.Id);

                        return null;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("让渡录入", ex.Message, "确定");
            }
        }
    }

    /// <summary>
    /// Handles only the "UtilityRecord" and "FollowUpRecord" keys and returns false for any other
    /// key, so the caller can deal with it. For a handled key it returns true even when no id
    /// resolves. When an id does resolve, it becomes the active utility, is marked in the session,
    /// and navigation to the finance task page starts without being awaited.
    /// </summary>
    private bool TryOpenUtilityRecord(ListFormChangedEventArgs e)
    {
        if (e.ChangedKey is not "UtilityRecord" and not "FollowUpRecord")
            return false;

        var utilityId = ResolveUtilityIdFromValue(e.CurrentValue);
        if (utilityId is null)
            return true;

        _activeUtilityId = utilityId;
        MobileSessionNavigator.MarkSelectedUtility(utilityId.Value.ToString());
        _ = Shell.Current.GoToAsync($"//MobileFinanceTaskPage?utilityId={Uri.EscapeDataString(utilityId.Value.ToString())}");
        return true;
    }

    /// <summary>
    /// A result object gives its Id; anything else is trimmed text parsed as a Guid, and null or
    /// unparsable text gives null.
    /// </summary>
    private static Guid? ResolveUtilityIdFromValue(object? value)
    {
        if (value is ListFormResultObject resultObject) return resultObject.Id;

        return Guid.TryParse(value?.ToString()?.Trim(), out var utilityId)
            ? utilityId
            : null;
    }

    /// <summary>
    /// Each summary line shows "--" when the summary is null. The carry-over line reads
    /// _isBalanceUpdated, so that flag must be set before this is called. At most 12 tasks that are
    /// not completed are listed, with a placeholder when there are none.
    /// </summary>
    private string BuildSummaryText(MobileFinanceDealSummary? utilitySummary)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"报建文件类型:{utilitySummary?.ConstructionReportFileType.EnumToCaption() ?? "--"}");
        builder.AppendLine($"报建通知书文号:{utilitySummary?.ApprovalNumber ?? "--"}");
        builder.AppendLine($"分公司:{utilitySummary?.Division.EnumToDisplayString() ?? "--"}");
        builder.AppendLine($"业务类别:{utilitySummary?.BusinessCategory.EnumToCaption() ?? "--"}");
        builder.AppendLine($"是否已有让资本:{utilitySummary?.HasTransferredCapital.EnumToCaption() ?? "--"}");
        builder.AppendLine($"增资款{(_isBalanceUpdated ? "已结转" : "未结转")}");

        var pendingTasks = (utilitySummary?.Tasks ?? [])
            .Where(item => item.Status != DealTaskStatus.Completed)
            .Take(12)
            .ToArray();

        builder.AppendLine("增资后续待代办:");
        builder.AppendLine(pendingTasks.Length == 0
            ? "（暂无待办）"
            : string.Join(Environment.NewLine, pendingTasks.Select(item => $"[{item.Status.EnumToCaption()}]{item.Title}")));

        return builder.ToString();
    }

    /// <summary>
    /// Maps the mode text: InKind gives MultipleLine, and any other value, including null or
    /// unparsable text, gives SingleLine. Enum.TryParse also accepts numeric text.
    /// </summary>
    private static CapitalIncreaseTransferMode ParseTransferMode(string? value)
    {
        return Enum.TryParse<CapitalIncreaseContributionMode>(value, out var mode)
                   && mode == CapitalIncreaseContributionMode.InKind
            ? CapitalIncreaseTransferMode.MultipleLine
            : CapitalIncreaseTransferMode.SingleLine;
    }

    /// <summary>
    /// Unparsable or null text defaults to Cash.
    /// </summary>
    private static CapitalIncreaseContributionMode ParseInvestmentMode(string? value)
    {
        return Enum.TryParse<CapitalIncreaseContributionMode>(value, out var mode)
            ? mode
            : CapitalIncreaseContributionMode.Cash;
    }

    private static decimal Round2(decimal amount) => decimal.Round(amount, 2);

    /// <summary>
    /// Example: a current amount of 1,000 with an amount of 200 gives 800 for InKind and 1,200 for
    /// any other mode.
    /// </summary>
    private static decimal ApplyFinancingDirection(BalanceSheetAccountInfo account, CapitalIncreaseContributionMode mode, decimal amount)
    {
        if (mode == CapitalIncreaseContributionMode.InKind)
            return account.CurrentAmount - amount;

        return account.CurrentAmount + amount;
    }

    private static decimal ApplyReversalDirection(BalanceSheetAccountInfo account, decimal amount)
    {
        return account.CurrentAmount - amount;
    }

    /// <summary>
    /// Builds a new account instance with the codes, report placement, open and close values, year
    /// figures and each month's debit and credit copied over. Checks on it do not touch the account
    /// objects held by the caller.
    /// </summary>
    private static BalanceSheetAccountInfo CloneBalanceAccount(BalanceSheetAccountInfo item)
    {
        return new BalanceSheetAccountInfo
        {
            AccountCode = item.AccountCode,
            SubAccountName = item.SubAccountName,
            StatementType = item.StatementType,
            ReportGroup = item.ReportGroup,
            ReportSide = item.ReportSide,
            DisplayOrder = item.DisplayOrder,
            Open = item.Open,
            Close = item.Close,
            Year = item.Year,
            YeardecreaseAmount = item.YeardecreaseAmount,
            BeforedecreaseAmount = item.BeforedecreaseAmount,
            BeforedecreaseAmountStartDate = item.BeforedecreaseAmountStartDate,
            BeforedecreaseAmountEndDate = item.BeforedecreaseAmountEndDate,
            DicberDebitAmount = item.DicberDebitAmount,
            DicberCreditAmount = item.DicberCreditAmount,
            NovmberDebitAmount = item.NovmberDebitAmount,
            NovmberCreditAmount = item.NovmberCreditAmount,
            OctoberDebitAmount = item.OctoberDebitAmount,
            OctoberCreditAmount = item.OctoberCreditAmount,
            SeptemberDebitAmount = item.SeptemberDebitAmount,
            SeptemberCreditAmount = item.SeptemberCreditAmount,
            AugustDebitAmount = item.AugustDebitAmount,
            AugustCreditAmount = item.AugustCreditAmount,
            JulyDebitAmount = item.JulyDebitAmount,
            JulyCreditAmount = item.JulyCreditAmount,
            JuneDebitAmount = item.JuneDebitAmount,
            JuneCreditAmount = item.JuneCreditAmount,
            MayDebitAmount = item.MayDebitAmount,
            MayCreditAmount = item.MayCreditAmount,
            AprilDebitAmount = item.AprilDebitAmount,
            AprilCreditAmount = item.AprilCreditAmount,
            MarchDebitAmount = item.MarchDebitAmount,
            MarchCreditAmount = item.MarchCreditAmount,
            FebruaryDebitAmount = item.FebruaryDebitAmount,
            FebruaryCreditAmount = item.FebruaryCreditAmount,
            JanuaryDebitAmount = item.JanuaryDebitAmount,
            JanuaryCreditAmount = item.JanuaryCreditAmount
        };
    }

    /// <summary>
    /// Picks one of four messages based on HasTransferredCapital and _isBalanceUpdated. The
    /// not-yet-updated messages report the number of selected source rows, and the transferred
    /// variant also reports the total number of rows.
    /// </summary>
    private void UpdateStatusText(CapitalIncreaseRecord capitalIncrease)
    {
        if (capitalIncrease.HasTransferredCapital)
        {
            var selectedCount = _assignableCapitalOptions.Count(item => item.IsSelected);
            StatusTextLabel.Text = _isBalanceUpdated
                ? "增资款已结转，后续工作区已修改完成。"
                : $"已从增资记录加载 {_assignableCapitalOptions.Count} 个资本来源，当前已选 {selectedCount} 个，可继续填写让资本客户，并维护让资本进入客户的稳定股东名录。";
        }
        else
        {
            var selectedCount = _assignableCapitalOptions.Count(item => item.IsSelected);
            StatusTextLabel.Text = _isBalanceUpdated
                ? "新增资本已结转，后续工作区已修改完成。"
                : $"新增资本后续办理已记录{selectedCount}个资本来源";
        }
    }

    /// <summary>
    /// Prefers the record id stored in the draft and throws if that record no longer exists.
    /// Otherwise it takes the first record for the resolved utility. The error message depends on
    /// whether any utility could be resolved.
    /// </summary>
    private async Task<CapitalIncreaseRecord> LoadCurrentCapitalIncreaseAsync()
    {
        var payload = await _draftService.GetPayloadAsync();
        if (payload.CapitalIncreaseId is not null)
        {
            return await _financingService.GetCapitalIncreaseAsync(payload.CapitalIncreaseId.Value)
                   ?? throw new InvalidOperationException("未找到当前增资记录。");
        }

        var resolvedUtilityId = await ResolveUtilityIdAsync();
        return (await _financingService.GetCapitalIncreasesAsync(await ResolveUtilityIdAsync()))
                        .FirstOrDefault()
                    ?? throw new InvalidOperationException(resolvedUtilityId is null
                        ? "当前没有可用工作区，请先新建增资工作区。"
                        : "当前工作区下没有增资记录，请先维护报建并生成增资信息。");
    }

    /// <summary>
    /// Maps three shareholder type names to labels; every other value, including Independent and
    /// null, gets the fallback label.
    /// </summary>
    private static string GetInvestorLabel(string? type) =>
        type switch
        {
            nameof(ShareholderType.Strategic) => "让资本增资协议主体",
            nameof(ShareholderType.Operational) => "往来公司增资协议主体",
            nameof(ShareholderType.Joint) => "有转让方的往来工作",
            _ => "续签客户登记材料"
        };

    /// <summary>
    /// Uses the same three type names as GetInvestorLabel, with its own fallback title.
    /// </summary>
    private static string GetInvestorEditorTitle(string? type) =>
        type switch
        {
            nameof(ShareholderType.Strategic) => "让资本增资方信息",
            nameof(ShareholderType.Operational) => "往来公司增资方信息",
            nameof(ShareholderType.Joint) => "往来公司-让资本客户登记",
            _ => "登记材料"
        };
}

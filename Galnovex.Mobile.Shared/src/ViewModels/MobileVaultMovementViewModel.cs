/*
 * Records money moving into a vault or back out of it. LoadAsync lists the non-archived vaults
 * from the board and keeps the previous selection when that vault is still listed. SaveAsync
 * checks the input, records the movement, clears the inputs and reloads, so each vault's subtitle
 * shows its updated reserved label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Moves money into a vault or back out of it (RecordMoneyVaultMovement). The use case's two kinds:
/// Withdrawal takes free money into the vault (stored as a manual reservation), Release returns it.
/// </summary>
public sealed partial class MobileVaultMovementViewModel : MobileViewModelBase
{
    private readonly LoadMoneyVaultsBoard _loadBoard;
    private readonly RecordMoneyVaultMovement _recordMovement;

    [ObservableProperty] private IReadOnlyList<MobilePickerItem> vaults = [];
    [ObservableProperty] private MobilePickerItem? selectedVault;
    [ObservableProperty] private MobilePickerItem? selectedKind;
    [ObservableProperty] private string amountText = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileVaultMovementViewModel(LoadMoneyVaultsBoard loadBoard, RecordMoneyVaultMovement recordMovement)
    {
        _loadBoard = loadBoard;
        _recordMovement = recordMovement;
        // Deposit is the preselected kind.
        SelectedKind = Kinds[0];
    }

    public IReadOnlyList<MobilePickerItem> Kinds { get; } =
    [
        MobileFormHelpers.Pick("deposit", "vaultMovement.deposit", "Depositar (reservar dinero libre)"),
        MobileFormHelpers.Pick("release", "vaultMovement.release", "Retirar (liberar reserva)"),
    ];

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            var board = await _loadBoard.ExecuteAsync(cancellationToken: ct);
            // The id is read before Vaults is replaced, because the old selected item will not be
            // in the new list.
            var selectedId = SelectedVault?.Id;
            Vaults = board.Vaults.Where(v => !v.IsArchived)
                .Select(v => new MobilePickerItem { Id = v.Id, Name = v.Name, Subtitle = v.ReservedLabel }).ToList();
            // If the previous vault is gone, the first vault is selected, or nothing when the list
            // is empty.
            SelectedVault = Vaults.FirstOrDefault(v => v.Id == selectedId) ?? Vaults.FirstOrDefault();
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        // Input is checked before RunAsync. A null vault, unparsable text or an amount of zero or
        // less shows one shared message.
        if (SelectedVault is null || !MobileMoneyFormatter.TryParseAmount(AmountText, out var amount) || amount <= 0)
        {
            ErrorMessage = GalnovexLocale.T("vaultMovement.invalid", "Elige una bóveda e indica un monto mayor a cero.");
            return;
        }

        await RunAsync(async () =>
        {
            // The flag is true only when the selected kind's Subtitle is "release". A null kind
            // counts as a deposit.
            await _recordMovement.ExecuteAsync(SelectedVault.Id, SelectedKind?.Subtitle == "release", amount, Description ?? "");
            AmountText = "";
            Description = "";
            // The reload's own RunAsync catches its failures, so the success message is set even
            // if the reload fails.
            await LoadAsync(CancellationToken.None);
            SuccessMessage = GalnovexLocale.T("vaultMovement.saved", "Movimiento registrado.");
        }, b => IsSaving = b);
    }
}

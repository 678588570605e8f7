/*
 * Fund choice paired with its share percentage text.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileVaultFundAllocationItem
{
    public MobilePickerItem? SelectedFund { get; set; }

    public string SharePercentText { get; set; } = "";
}

/*
 * Tests for the percentage rules that split money among funds, goals and vaults. The tests place
 * totals into zero, partial, complete and over statuses, with 0.01 above 100 still counting as
 * complete. Assignment checks and template checks are compared: they differ on zero and on partial
 * totals. Splitting the unassigned remainder is checked, and so is clamping and capping an
 * allocated amount to the range 0 to 100 percent.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Tests.Domain;

public sealed class DistributionRulesTests
{
    /// <summary>
    /// 100.01 still counts as complete. 100.02 is over, and its excess is measured from 100, which
    /// gives 0.02.
    /// </summary>
    [Theory]
    [InlineData(0, DistributionTotalStatus.Zero, 100, 0)]
    [InlineData(60, DistributionTotalStatus.Partial, 40, 0)]
    [InlineData(100.01, DistributionTotalStatus.Complete, 0, 0)]
    [InlineData(100.02, DistributionTotalStatus.Over, 0, 0.02)]
    public void Totals_fall_in_their_status(decimal total, DistributionTotalStatus status, decimal remaining, decimal excess)
    {
        var eval = DistributionPercentageRules.Evaluate(total);
        Assert.Equal(status, eval.Status);
        Assert.Equal(remaining, eval.Remaining);
        Assert.Equal(excess, eval.Excess);
    }

    [Fact]
    public void Assignment_and_template_checks_differ_on_partial_and_zero()
    {
        // An assignment may be partial (60), but a near-zero total (0.009) or an over total is
        // refused. A template may be saved at 0 but not at 101.
        DistributionPercentageRules.EnsureAssignmentTotal(60m);
        Assert.Throws<InvalidOperationException>(() => DistributionPercentageRules.EnsureAssignmentTotal(0.009m));
        Assert.Throws<InvalidOperationException>(() => DistributionPercentageRules.EnsureAssignmentTotal(100.02m));
        DistributionPercentageRules.EnsureTemplateSave(0m);
        Assert.Throws<InvalidOperationException>(() => DistributionPercentageRules.EnsureTemplateSave(101m));
        // The onboarding check returns a message for 60 and null for 99.99, so that total is
        // accepted.
        Assert.NotNull(DistributionPercentageRules.ValidateOnboardingTemplateExact(60m));
        Assert.Null(DistributionPercentageRules.ValidateOnboardingTemplateExact(99.99m));
        Assert.False(DistributionPercentageRules.CanConfirmAssignment(0m));
        Assert.True(DistributionPercentageRules.CanSaveTemplate(0m));
    }

    [Fact]
    public void Remaining_is_split_with_the_last_fund_taking_the_rest()
    {
        // Fund 9 is not in the selection and keeps its 50. The duplicate id 3 is counted once.
        var current = new Dictionary<long, decimal> { [1] = 0m, [9] = 50m };
        var split = DistributionPercentageRules.SplitRemainingEqually(current, new long[] { 1, 2, 3, 3 });

        // Splitting 100 in thirds rounds to 33.33, and the last fund takes the 0.01 left over.
        Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, new[] { split[1], split[2], split[3] });
        Assert.Equal(50m, split[9]);
        var complete = new Dictionary<long, decimal> { [1] = 100m };
        // When nothing is left to split, the very same dictionary instance comes back, not a copy.
        Assert.Same(complete, DistributionPercentageRules.SplitRemainingEqually(complete, new long[] { 1 }));
    }

    [Fact]
    public void Share_rules_clamp_and_cap_at_one_hundred()
    {
        // 40% of 250 is 100. A negative base is clamped to 0, and 120% is capped at 100%, so the
        // full 250 is reserved.
        Assert.Equal(100m, GoalFundShareRules.ComputeAllocatedAmount(250m, 40m));
        Assert.Equal(0m, GoalVaultShareRules.ComputeAllocatedAmount(-50m, 40m));
        Assert.Equal(250m, VaultFundShareRules.ComputeReservedAmount(250m, 120m));
        // 100.004 passes as a full total, while 100.02 and 101 return the over-allocation message.
        Assert.Null(GoalFundShareRules.ValidateFundShareTotal(100.004m));
        Assert.Equal(GoalVaultShareRules.OverAllocatedMessage, GoalVaultShareRules.ValidateVaultShareTotal(100.02m));
        Assert.Equal(VaultFundShareRules.OverAllocatedMessage, VaultFundShareRules.ValidateFundShareTotal(101m));
    }
}

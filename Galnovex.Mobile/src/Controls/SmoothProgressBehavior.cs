using System.ComponentModel;

namespace Galnovex.Mobile.Controls;

/// <summary>Animates a progress bar to each new value instead of jumping (when the bar is on screen).</summary>
public sealed class SmoothProgressBehavior : Behavior<ProgressBar>
{
    private double _shown;
    private bool _animating;

    protected override void OnAttachedTo(ProgressBar bar)
    {
        base.OnAttachedTo(bar);
        _shown = bar.Progress;
        bar.PropertyChanged += OnPropertyChanged;
    }

    protected override void OnDetachingFrom(ProgressBar bar)
    {
        bar.PropertyChanged -= OnPropertyChanged;
        base.OnDetachingFrom(bar);
    }

    private async void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ProgressBar.Progress) || _animating || sender is not ProgressBar bar)
            return;

        var target = bar.Progress;
        // Without a handler there is nothing to animate on: the new value stays as set.
        if (bar.Handler is null || Math.Abs(target - _shown) < 0.001)
        {
            _shown = target;
            return;
        }

        _animating = true;
        bar.Progress = _shown;
        await bar.ProgressTo(target, 350, Easing.CubicOut);
        _shown = target;
        _animating = false;
    }
}

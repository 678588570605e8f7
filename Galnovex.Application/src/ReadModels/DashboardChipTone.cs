/*
 * Three tones for dashboard chips, declared in order from Good to Critical.
 */
namespace Galnovex.Application.ReadModels;

public enum DashboardChipTone
{
    Good,
    Warn,
    Critical,
}

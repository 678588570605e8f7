/*
 * Access states for the product; None is zero, so it is the default value.
 */
namespace Galnovex.Application.Abstractions;

public enum ProductAccessMode
{
    None = 0,
    Licensed = 1,
    TrialActive = 2,
    TrialExpired = 3
}

/*
 * Declares MobileLegacyFeaturePage as a sealed class with no members.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;

namespace Galnovex.Mobile.Views;

public sealed class MobileLegacyFeaturePage;

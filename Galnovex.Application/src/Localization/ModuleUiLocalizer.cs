using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Localization;

/// <summary>
/// Puts a module list's headings through <see cref="GalnovexLocale"/> (keys
/// <c>module.{moduleId}.title|subtitle|eyebrow</c>); the store's Spanish text is the fallback.
/// </summary>
public static class ModuleUiLocalizer
{
    public static ModuleListReadModel Localize(string moduleId, ModuleListReadModel model) => model with
    {
        Title = GalnovexLocale.T($"module.{moduleId}.title", model.Title),
        Subtitle = GalnovexLocale.T($"module.{moduleId}.subtitle", model.Subtitle),
        Eyebrow = GalnovexLocale.T($"module.{moduleId}.eyebrow", model.Eyebrow),
    };
}

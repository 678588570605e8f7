using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
#if ANDROID && DEBUG
using Android.Util;
#endif
using Microsoft.Maui.Controls;
using Galnovex.Application.DTOs;
using Galnovex.Application.Interfaces;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.ViewModels;
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileMovementsPage : ContentView, IMobileTab
{
    private readonly IMobileMovementService _movementService;
    private readonly IOfflineQueueService _offlineQueue;
    private readonly MobileAuthService _authService;
    private readonly ObservableCollection<MobileMovementUnitViewModel> _prendas
        = new ObservableCollection<MobileMovementUnitViewModel>();
    private readonly ObservableCollection<BaseUnitGalnovex> _unitsCatalog
        = new ObservableCollection<BaseUnitGalnovex>();

    private MovementDto?    _currentMovement;
    private bool            _isLoading;
    private string?         _pendingArticle;
    private BaseUnitGalnovex? _selectedUnit;

    public MobileMovementsPage(
        IMobileMovementService movementService,
        IOfflineQueueService   offlineQueue,
        MobileAuthService      authService)
    {
        InitializeComponent();
        _movementService = movementService;
        _offlineQueue    = offlineQueue;
        _authService     = authService;

        PrendasCollection.ItemsSource  = _prendas;
        UnitCatalogCollection.ItemsSource = _unitsCatalog;

        // Botones con clic en header USIR — idéntico a Desktop
        UsirNewButton.Clicked    += (_, __) => SelectPendingUsirMode(_newReadingValue);
        UsirUsedButton.Clicked   += (_, __) => SelectPendingUsirMode(_usedReadingValue);
        UsirDamageButton.Clicked += (_, __) => SelectPendingUsirMode(_damageReadingValue);
        UsirMissingButton.Clicked+= (_, __) => SelectPendingUsirMode(_missingReadingValue);

#if ANDROID && DEBUG
        System.Diagnostics.Debug.WriteLine("[GALNOVEX][MOBILE-TRACE] MobileMovementsPage: evento clic conectado");
#endif
    }

    // ── IMobileTab ───────────────────────────────────────────────────────────
    public void OnTabActivated()
    {
        // Si ya tenemos un movimiento cargado (página disponible desde caché), solo refrescamos
        if (_currentMovement != null && !_isLoading)
            _ = LoadMovementAsync();
        // Si no hay movimiento cargado, mostramos EmptyPanel (estado inicial)
        else if (_currentMovement == null && !_isLoading)
        {
            CabeceraPanel.IsVisible    = false;
            MovementFormPanel.IsVisible = false;
            MovementTransportistaPanel.IsVisible = false;
            SetCabeceraState(false);
            EmptyPanel.IsVisible       = true;
        }
    }

    public void OnTabDeactivated()
    {
    }

    // ── Carga del movimiento ─────────────────────────────────────────────────
    public async Task LoadMovementAsync(int? id = null)
    {
        if (_isLoading) return;
        _isLoading = true;
        try
        {
            SetCatalogState(_currentMovement != null);

            var user = _authService.CurrentUser;
            ApiResponse<MovementDto> result;

            if (id.HasValue)
                result = await _movementService.GetByIdAsync(id.Value);
            else if (user != null)
                result = await _movementService.GetCurrentForUserAsync(
                            user.IdUser, user.Rol, user.Subrol);
            else
                return;

            if (result.Success && result.Data != null)
                Dispatcher.Dispatch(() => BindMovement(result.Data));
            else
                Dispatcher.Dispatch(() =>
                {
                    CabeceraPanel.IsVisible       = false;
                    MovementFormPanel.IsVisible   = false;
                    MovementTransportistaPanel.IsVisible = false;
                    SetCabeceraState(false);
                    EmptyPanel.IsVisible    = true;
                    _currentMovement = null;
                    _prendas.Clear();
                    _pendingArticle = null;
                });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(
                $"[GALNOVEX][LoadMovement] Error: {ex.GetType().Name} - {ex.Message}");
        }
        finally { _isLoading = false; }
    }

    // ── Binding del movimiento ───────────────────────────────────────────────
    private void BindMovement(MovementDto dto)
    {
        _currentMovement = dto;
        MovementHeaderUi.Bind(dto);
        BindPrendas(dto);

        var isTransportista = _authService.CurrentUser?.Rol == GalnovexRole.Transportista
            || string.Equals(_authService.CurrentUser?.Subrol, GalnovexSubrole.Transportista, StringComparison.OrdinalIgnoreCase);
        MovementFormPanel.IsVisible   = !isTransportista;
        MovementTransportistaPanel.IsVisible = isTransportista;
        SetCabeceraState(true);
        SetCatalogState(true);
        EmptyPanel.IsVisible          = false;
    }

    private void BindPrendas(MovementDto dto)
    {
        var prendasDto = dto.Prendas != null && dto.Prendas.Count > 0
            ? dto.Prendas
            : dto.Unidades != null && dto.Unidades.Count > 0
                ? dto.Unidades.Select(u => new MovementUnitDto
                {
                    Id             = u.Id,
                    ArticleCode    = u.ArticleCode,
                    ArticleName    = u.ArticleName,
                    NewReading     = u.NewReading,
                    UsedReading    = u.UsedReading,
                    DamageReading  = u.DamageReading,
                    MissingReading = u.MissingReading,
                    ScanOrder      = u.ScanOrder
                }).ToList()
                : new();

        _prendas.Clear();
        foreach (var unit in prendasDto)
        {
            var logo = LogoResolver.ResolveByArticle(unit.ArticleCode, unit.ArticleName);
            _prendas.Add(new MobileMovementUnitViewModel
            {
                Id             = unit.Id,
                ArticleCode    = unit.ArticleCode,
                ArticleName    = unit.ArticleName,
                LogoText       = unit.Logo ?? logo,
                LogoSource     = LogoResolver.ResolveImageSource(logo),
                NewReading     = unit.NewReading,
                UsedReading    = unit.UsedReading,
                DamageReading  = unit.DamageReading,
                MissingReading = unit.MissingReading,
                Status         = unit.Status ?? unit.Estado ?? string.Empty,
                StatusNew      = unit.StatusNew,
                StatusUsed     = unit.StatusUsed,
                StatusDamage   = unit.StatusDamage,
                StatusMissing  = unit.StatusMissing,
                ScanOrder      = unit.ScanOrder > 0
                    ? unit.ScanOrder
                    : unit.UnitNumber
            });
        }
    }
}

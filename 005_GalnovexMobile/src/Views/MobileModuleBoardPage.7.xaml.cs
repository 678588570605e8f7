namespace Galnovex.Mobile.Views;

public partial class MobileModuleBoardPage : ContentPage
{
}

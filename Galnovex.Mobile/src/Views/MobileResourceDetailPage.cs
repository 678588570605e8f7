/*
 * Declares MobileResourceDetailPage as a static class with no members.
 */
namespace Galnovex.Mobile.Views;

public static class MobileResourceDetailPage;

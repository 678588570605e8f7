/*
 * Declares MobileButtons as a static class with no members.
 */
namespace Galnovex.Mobile.Controls;

public static class MobileButtons;

/*
 * Declares MobileBadge as a public class with no members.
 */
namespace Galnovex.Mobile.Controls;

public class MobileBadge;

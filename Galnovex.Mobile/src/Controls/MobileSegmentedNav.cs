/*
 * Declares MobileSegmentedNav as a public class with no members.
 */
namespace Galnovex.Mobile.Controls;

public class MobileSegmentedNav;

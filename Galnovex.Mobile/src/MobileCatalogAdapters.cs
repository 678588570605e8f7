/*
 * Declares MobileCatalogAdapters as a static class with no members.
 */
namespace Galnovex.Mobile;

public static class MobileCatalogAdapters;

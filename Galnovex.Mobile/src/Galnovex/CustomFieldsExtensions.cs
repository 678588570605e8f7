/*
 * Declares CustomFieldsExtensions as a static class with no members.
 */
namespace Galnovex;

public static class CustomFieldsExtensions;

/// <summary>
/// Look-up of the library's message strings by id.
/// </summary>
/// <remarks>
/// The string table is not part of the sources, so every id gives back an empty string.
/// </remarks>
internal static class ResourceStrings
{
    /// <summary>Gets the string stored under the given id.</summary>
    public static string GetString(int id)
    {
        return string.Empty;
    }
}

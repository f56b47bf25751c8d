/// <summary>
/// Veldevio's named resources, one plain message per name.
/// </summary>
public static class Resources
{
    /// <summary>
    /// These are const fields, so the text is compiled into each caller, and a changed value
    /// reaches only code rebuilt against it.
    /// </summary>
    public const string CommonConnectionclosecheckparallel = "The database connection is not open.";
    public const string Ftodpostrun32bitissue = "This export does not run in a 32-bit process on a 64-bit system.";
    public const string Errdetails = "Ftodinvar";
    public const string Nodatafound = "No data found.";
    public const string Ftodintvarfilerepl = "Each line of the variation file must have ten comma-separated fields.";
    public const string Ftodpostrunimported = "FT ODIN variation file";
}

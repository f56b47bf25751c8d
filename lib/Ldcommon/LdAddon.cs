namespace LdAddon
{
    /// <summary>
    /// The add-on library's session object; Veldevio takes it as a parameter and calls nothing on it.
    /// </summary>
    public class ldclasslibrary
    {
    }
}

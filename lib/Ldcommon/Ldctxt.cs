/*
 * Holds the message texts as const fields, so each use compiles the text into the calling code.
 * ErrorMessage, InmethodNamed, Atlinenumber and Getfileerrormsg carry leading or trailing spaces
 * so they can be concatenated with other text.
 */
namespace Ldctxt
{
    /// <summary>
    /// The shared message texts, one plain message per name.
    /// </summary>
    public static class ldctxt
    {
        public const string Cannotconnect = "Cannot connect to the database.";
        public const string NotSupportedon32Bit = "Not supported in a 32-bit process on a 64-bit system.";
        public const string UserdefinedOutofRange = "The user-defined field number is out of range.";
        public const string Getfileerrormsg = "The folder ";
        public const string Norecordfound = "No record found.";
        public const string ErrorMessage = "Error: ";
        public const string InmethodNamed = " in method ";
        public const string Atlinenumber = " at line ";
    }
}

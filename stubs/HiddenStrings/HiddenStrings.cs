// Stand-in for the maker's hidden string table. The code reads it by number under four names
// (A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f, NullToConstant,
// Lorrivik.MessageManager.GetSysMessage and InitConnect.Common.displayMessage); the numbers are
// offsets into one table whose text is not in the source. Nothing is decoded here: the number
// comes back as text ("205"), which the code then carries as a message code.
namespace A
{
    public static class c5017699bd238949a5e6169185bb7bd00
    {
        public static string cefacc22d6b4f97f3e9b910add22e9b3f(int tnOffset)
        {
            return tnOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Lorrivik
{
    public static class MessageManager
    {
        public static string GetSysMessage(int tnOffset)
        {
            return A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(tnOffset);
        }
    }
}

namespace InitConnect
{
    public static class Common
    {
        public static string displayMessage(int tnOffset)
        {
            return A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(tnOffset);
        }
    }
}

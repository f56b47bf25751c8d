using System;

namespace BLL
{
    /// <summary>
    /// Base class of the business-logic classes: disposable, and the way in to the string table.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        /// <summary>
        /// Reads the hidden string table by number.
        /// </summary>
        protected static string NullToConstant(int tnOffset)
        {
            return A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(tnOffset);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool tlDisposing)
        {
        }
    }
}

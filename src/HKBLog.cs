/*
 * Writes a message and the full exception text to standard error.
 */
using System;

namespace HarePoint.KnowledgeBase.Diagnostics
{
    public static class HKBLog
    {
        public static void WriteException(Exception ex, string message)
        {
            Console.Error.WriteLine("{0}: {1}", message, ex);
        }
    }
}

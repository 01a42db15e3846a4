using System;

namespace Lorvevo.Free
{
    /// <summary>
    /// Console and text helpers. The two trailing int arguments of each method play no part in the result.
    /// </summary>
    public static class EnvironmentHelper
    {
        public static void WriteText(string text, int unusedA, int unusedB)
        {
            Console.WriteLine(text);
        }

        public static bool IsEmptyText(string text, int unusedA, int unusedB)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}

using System;

namespace Lorvevo.Free
{
    /// <summary>
    /// The program's own strings are hidden behind numbers: each hidden string stands as its number.
    /// The two trailing int arguments of each method play no part in the result.
    /// </summary>
    public static class StringResolver
    {
        public static string DecodeString(int id)
        {
            return id.ToString();
        }

        public static bool IsMatch(string text, string hidden, int unusedA, int unusedB)
        {
            return string.Equals(text, hidden, StringComparison.Ordinal);
        }

        public static void WriteBlankLine(int unusedA, int unusedB)
        {
            Console.WriteLine();
        }

        public static int ConvertToInt(object value, int unusedA, int unusedB)
        {
            return Convert.ToInt32(value);
        }
    }
}

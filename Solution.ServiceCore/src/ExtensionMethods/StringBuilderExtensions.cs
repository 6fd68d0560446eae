/*
 * Adds a format-string overload of AppendLine that formats the arguments first and then appends
 * the line.
 */
using System.Text;

namespace Solution.ServiceCore.ExtensionMethods
{
    public static class StringBuilderExtensions
    {
        public static void AppendLine(this StringBuilder sb, string format, params object[] parameters)
        {
            sb.AppendLine(string.Format(format, parameters));
        }
    }
}

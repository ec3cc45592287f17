/*
 * Checks wireless key strings for WEP and preshared keys. Each public validator first sets Format
 * from the character classes: 2 when the string matches both the printable-ASCII and hex patterns,
 * 1 when it matches only the hex pattern, and 0 otherwise. It then requires printable ASCII and a
 * length allowed for that Format. Format stays set after the call, and both length checkers read
 * it.
 */
using Jalrovik.CSharp.Common.Helpers;
using System.Text.RegularExpressions;

namespace Jalrovik.CSharp.Common.ViewModelHelpers
{
    public class InputValidators
    {
        /// <summary>
        /// Indexes 0 and 1 are the WEP lengths for Format 0, and indexes 2 and 3 are for Format 1;
        /// any other Format accepts all four.
        /// </summary>
        private int[] validLength = { 5, 13, 10, 26 };

        private int minLength = 8;
        private int maxLength = 63;

        /// <summary>
        /// Matches space through tilde only. Both patterns also match the empty string, which every
        /// length check then rejects.
        /// </summary>
        private static readonly Regex ASCIIChecker = new Regex(@"^[\x20-\x7E]*$");
        private static readonly Regex HEXChecker = new Regex(@"^[A-Fa-f0-9]*$");

        public int Format { get; set; }

        private bool IsMatchASCII(string s)
        {
            return ASCIIChecker.Match(s).Success;
        }

        private bool IsMatchHEX(string s)
        {
            return HEXChecker.Match(s).Success;
        }

        private bool WEPKeyLengthChecker(string s)
        {
            bool returnVal;

            if (Format == 0)
            {
                returnVal = (s.Length == validLength[0] || s.Length == validLength[1]);
            }
            else if (Format == 1)
            {
                returnVal = (s.Length == validLength[2] || s.Length == validLength[3]);
            }
            else
            {
                returnVal = (s.Length == validLength[0] || s.Length == validLength[1] || s.Length == validLength[2] || s.Length == validLength[3]);
            }

            return returnVal;
        }

        private bool PresharedKeyLengthChecker(string s)
        {
            bool returnVal;
            if (Format == 0)
            {
                // Format 0 accepts 8 to 63 characters inclusive, Format 1 exactly 64, and any
                // other Format 8 to 64.
                returnVal = (s.Length >= minLength && s.Length <= maxLength);
            }
            else if (Format == 1)
            {
                returnVal = (s.Length == 64);
            }
            else
            {
                returnVal = (s.Length >= minLength && s.Length <= 64);
            }

            return returnVal;
        }

        /// <summary>
        /// Example: "ABCDE" is hex and ASCII, so Format is 2 and length 5 passes. "abcdefghij" has
        /// non-hex letters, so Format is 0 and its length 10 fails. A null string throws from
        /// Regex.Match.
        /// </summary>
        public bool WEPValidator(string s)
        {
            if (IsMatchASCII(s) && IsMatchHEX(s))
            {
                Format = 2;
            }
            else if (IsMatchHEX(s))
            {
                Format = 1;
            }
            else
            {
                Format = 0;
            }
            return IsMatchASCII(s) && WEPKeyLengthChecker(s);
        }

        public bool PresharedKeyValidator(string s)
        {
            if (IsMatchASCII(s) && IsMatchHEX(s))
            {
                Format = 2;
            }
            else if (IsMatchHEX(s))
            {
                Format = 1;
            }
            else
            {
                Format = 0;
            }
            return IsMatchASCII(s) && PresharedKeyLengthChecker(s);
        }

        public InputValidators()
        { }
    }
}

using System;
using System.Xml;

namespace PELVEMEX.Util
{
    /// <summary>
    /// Contains methods for validating input string parameters.
    /// </summary>
    public sealed class StringValidation
    {
        /// <summary>
        /// Warning text prefix.
        /// </summary>
        internal static readonly string ValueTooLong = "ValueTooLong";

        /// <summary>
        /// Error text prefix.
        /// </summary>
        internal static readonly string InvalidString = "InvalidString";

        /// <summary>
        /// technically, any character up to 0xFFFF is valid in xml, but XmlWriter.CheckChar
        /// adds some checks to make sure all strings passed through it are valid.  CheckChar
        /// says the following are invalid:
        /// 
        ///  characters in the range: 0x00 to 0x1F, except for 0x0A, 0x09, 0x0D
        ///  characters in the range: 0x7F to 0x9F
        ///  characters: 0xFFFE, 0xFFFF
        /// </summary>
        internal static readonly string IllegalXmlString = "\x00\x01\x02\x03\x04\x05\x06\x07\x08\x0b\x0c\x0e\x0f\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1a\x1b\x1c\x1d\x1e\x1f\x7f\x80\x81\x82\x83\x84\x85\x86\x87\x88\x89\x8a\x8b\x8c\x8d\x8e\x8f\x90\x91\x92\x93\x94\x95\x96\x97\x98\x99\x9a\x9b\x9c\x9d\x9e\x9f\ufffe\uffff";


        internal static readonly char[] IllegalXmlCharacters = IllegalXmlString.ToCharArray();
        internal static readonly char[] IllegalDomainNameCharacters = (@"<>""%?&" + IllegalXmlString).ToCharArray();
        internal static readonly char[] IllegalGenericNameCharacters = (@"~!@#$^&*()=+[]{}\|;:'""<>/" + IllegalXmlString).ToCharArray();
        internal static readonly char[] IllegalUpdateContainerTitleCharacters = (@"<>""%?" + IllegalXmlString).ToCharArray();

        /// <summary>
        /// Does not throw an exception if the value is invalid, instead
        /// this method returns true or false to indicate validity.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>True if value is valid, otherwise false.</returns>
        public static bool IsValidDomainNameString(string value)
        {
            bool fValid = true;

            try
            {
                ValidateDomainNameString("value", value);
            }
            catch (ArgumentException)
            {
                fValid = false;
            }

            return fValid;
        }

        /// <summary>
        /// Throws information is the value is validated as invalid.
        /// </summary>
        /// <param name="paramName">The name of the parameter being validated.</param>
        /// <param name="value">The value to validate.</param>
        public static void ValidateDomainNameString(string paramName, string value)
        {
            ValidateDomainNameString(paramName, value, 256);
        }

        public static void ValidateDomainNameString(string paramName, string value, int maxLength)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (value.Length > maxLength)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong);
            }
            else if (0 == value.Length)
            {
                throw new ArgumentException(InvalidString, paramName);
            }
            else if (-1 != value.IndexOfAny(IllegalDomainNameCharacters))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        public static void ValidateDomainNameStringForUri(string paramName, string value)
        {
            ValidateDomainNameString(paramName, value);

            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Host = value;

            try
            {
                Uri dummy = uriBuilder.Uri;
            }
            catch (UriFormatException exc)
            {
                throw new ArgumentException(InvalidString, paramName, exc);
            }
        }

        /// <summary>
        /// Does not throw an exception if the value is invalid, instead
        /// this method returns true or false to indicate validity.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>True if value is valid, otherwise false.</returns>
        public static bool IsValidProcessorArchitectureString(string value)
        {
            bool fValid = true;

            try
            {
                ValidateProcessorArchitectureString("value", value);
            }
            catch (ArgumentException)
            {
                fValid = false;
            }

            return fValid;
        }

        /// <summary>
        /// Throws information is the value is validated as invalid.
        /// </summary>
        /// <param name="paramName">The name of the parameter being validated.</param>
        /// <param name="value">The value to validate.</param>
        public static void ValidateProcessorArchitectureString(string paramName, string value)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (value.Length > 50)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong);
            }
            else if (0 == value.Length)
            {
                throw new ArgumentException(InvalidString, paramName);
            }
            else if (!IsAlphaNumeric(value))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        /// <summary>
        /// Does not throw an exception if the value is invalid, instead
        /// this method returns true or false to indicate validity.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>True if value is valid, otherwise false.</returns>
        public static bool IsValidLanguageString(string value)
        {
            bool fValid = true;

            try
            {
                ValidateLanguageString("value", value);
            }
            catch (ArgumentException)
            {
                fValid = false;
            }

            return fValid;
        }

        /// <summary>
        /// Throws information is the value is validated as invalid.
        /// </summary>
        /// <param name="paramName">The name of the parameter being validated.</param>
        /// <param name="value">The value to validate.</param>
        public static void ValidateLanguageString(string paramName, string value)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (value.Length > 10)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong);
            }
            else if (0 == value.Length)
            {
                throw new ArgumentException(InvalidString, paramName);
            }
            else if (!IsAlphaNumericOrHyphen(value))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        public static bool IsValidGenericNameString(string value)
        {
            return null == value
                ? false
                : 0 == value.Length
                    ? false
                    : value.Length > 256
                        ? false
                        : -1 != value.IndexOfAny(IllegalGenericNameCharacters)
                            ? false
                            : true;
        }

        public static void ValidateGenericNameString(string paramName, string value)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (value.Length > 256)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong);
            }
            else if (!IsValidGenericNameString(value))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        public static bool IsValidComputerIdString(string value)
        {
            return null == value
                ? false
                : 0 == value.Length
                    ? false
                    : value.Length > 256
                        ? false
                        : !IsAlphaNumericOrHyphen(value)
                            ? false
                            : true;
        }

        public static void ValidateComputerIdString(string paramName, string value)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (!IsValidComputerIdString(value))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        public static void ValidateUpdateContainerTitleString(string paramName, string value)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (value.Length > 200)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong);
            }
            else if (-1 != value.IndexOfAny(IllegalUpdateContainerTitleCharacters))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        /// <summary>
        /// Throws information is the value is validated as invalid.
        /// </summary>
        /// <param name="paramName">The name of the parameter being validated.</param>
        /// <param name="value">The value to validate.</param>
        public static void ValidateString(string paramName, string value)
        {
            ValidateString(paramName, value, -1);
        }

        /// <summary>
        /// Throws information is the value is validated as invalid.
        /// </summary>
        /// <param name="paramName">The name of the parameter being validated.</param>
        /// <param name="value">The value to validate.</param>
        /// <param name="maxLength">The maximum allowed length for the value parameter, or -1 for any length.</param>
        public static void ValidateString(string paramName, string value, int maxLength)
        {
            if (null == value)
            {
                throw new ArgumentNullException(paramName, value);
            }
            else if (-1 != maxLength && value.Length > maxLength)
            {
                throw new ArgumentOutOfRangeException(paramName, value, ValueTooLong + maxLength);
            }
            else if (-1 != value.IndexOfAny(IllegalXmlCharacters))
            {
                throw new ArgumentException(InvalidString, paramName);
            }
        }

        /// <summary>
        /// Checks the string to make sure it contains only alphabetic and numeric characters.
        /// </summary>
        /// <param name="s">The string to be checked.</param>
        /// <returns>False if a non-alphabetic or numeric character is found in the string, otherwise true.</returns>
        private static bool IsAlphaNumeric(string s)
        {
            if (null == s)
            {
                throw new ArgumentNullException("s", s);
            }

            for (int i = 0; i < s.Length; ++i)
            {
                char c = s[i];

                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9'))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the string to make sure it contains only alphabetic, numeric, or hyphen characters.
        /// </summary>
        /// <param name="s">The string to be checked.</param>
        /// <returns>False if a non-alphabetic, numeric, or hyphen character is found in the string, otherwise true.</returns>
        private static bool IsAlphaNumericOrHyphen(string s)
        {
            if (null == s)
            {
                throw new ArgumentNullException("s", s);
            }

            for (int i = 0; i < s.Length; ++i)
            {
                char c = s[i];

                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '-')
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsValidWsusVersion(string s)
        {
            if (null == s)
            {
                throw new ArgumentNullException("s", s);
            }

            int cDots = 0;
            int cDigitGroup = 0;
            char chLast = '\0';

            for (int index = 0; index < s.Length; index++)
            {
                char ch = s[index];

                if ('.' == ch)
                {
                    cDots++;
                }
                else if (Char.IsDigit(ch))
                {
                    if ('.' == chLast || '\0' == chLast)
                    {
                        cDigitGroup++;
                    }
                }
                else
                {
                    return false;
                }

                chLast = ch;
            }

            return 3 == cDots && 4 == cDigitGroup;
        }
    }
}

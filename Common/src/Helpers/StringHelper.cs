/*
 * Gathers static string utilities for a file-sharing client: locating characters, producing
 * non-clashing file or folder names, hashing and Base64, encoding an upload header, formatting
 * sizes and flags, and building a ticket summary. GenerateAlias relies on CheckDuplicated for
 * every candidate name and on GetExtension for the suffix it keeps. The class holds no state
 * beyond constants, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Net.Http.Headers;


namespace Common.Helpers
{
    public static class StringHelper
    {
        #region Const Members
        const string FILENAME_ALIAS = "{0} ({1}){2}";

        const string TRUE_STRING = "1";
        const string FALSE_STRING = "0";
        #endregion

        /// <summary>
        /// A positive n counts matches forward from index 0, and a negative n counts backward from
        /// the last index. For example, "a.b.c" with '.' gives 1 for n=1, and 3 for both n=2 and
        /// n=-1. Empty input with a negative n starts at -1, which equals the end bound, so it
        /// returns -1.
        /// </summary>
        public static int NthIndexOf(this string input, char charToFind, int n)
        {
            switch(Math.Sign(n))
            {
                case -1:
                    return NthIndexOf(input, charToFind, n, input.Length - 1, -1);

                case 1:
                    return NthIndexOf(input, charToFind, n, 0, input.Length);

                default:
                    break;
            }

            throw new ArgumentOutOfRangeException("n", "param cannot be equal to 0");
        }

        /// <summary>
        /// Steps by the sign of n from searchFrom until it reaches searchTo, which is excluded.
        /// searchTo must therefore be reachable in that direction, and every index visited must be
        /// valid. The method returns the index where the |n|th match occurs.
        /// </summary>
        public static int NthIndexOf(string input, char charToFind, int n, int searchFrom, int searchTo)
        {            
            int countToN = 0;            
            
            for (int i=searchFrom; i!=searchTo; i+=Math.Sign(n))
            {
                if (input[i] == charToFind)
                    countToN++;

                if (countToN == Math.Abs(n))
                {
                    return i;
                }
            }

            return -1;      // not found
        }

        /// <summary>
        /// newName 유효성 체크
        /// </summary>
        /// <returns>이름 중복이면 true, 아니면 false</returns>
        public static bool CheckDuplicated(this string newName, IList<string> nameList)
        {
            // String.CompareTo is a culture-sensitive comparison, so a zero result means the two
            // names are equal under the current culture.
            foreach(var name in nameList)
            {
                if (name.CompareTo(newName) == 0)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// 생성하고자 하는 파일명 또는 폴더명을 중복되지 않는 aliase로 변경한다.
        /// </summary>
        /// <param name="original">원본 파일명</param>
        /// <param name="nameList">중복허용하지 않는 이름 리스트</param>
        /// <param name="isDirectory">폴더일경우 true, 파일명일경우 false</param>
        /// <returns>변경된 이름</returns>
        public static string GenerateAlias(this string original, IList<string> nameList, bool isDirectory)
        {
            if (false == CheckDuplicated(original, nameList))
                return original;

            // Numbering starts at 2, so the first clash on "report.txt" tries "report (2).txt". If
            // that name is also taken, it goes on to "report (3).txt".
            int aliasCount = 2;
            string aliasedName = original;
            string extension = string.Empty;

            // A folder keeps its whole name, so "v1.0" becomes "v1.0 (2)" rather than having ".0"
            // treated as an extension.
            if(false == isDirectory)
            {
                aliasedName = Path.GetFileNameWithoutExtension(original);
                extension = StringHelper.GetExtension(original);
            }

            string newName;
            do
            {
                newName = string.Format(FILENAME_ALIAS, aliasedName, aliasCount++, extension);

            } while (CheckDuplicated(newName, nameList));

            return newName;
        }

        public static string GenerateMd5(this string source)
        {
            // Encoding.Default depends on the runtime and the system, so the same text can hash
            // differently across platforms. The result is 32 uppercase hex digits.
            var sourceBytes = Encoding.Default.GetBytes(source);

            MD5CryptoServiceProvider md5CryptoProvider = new MD5CryptoServiceProvider();

            // 문자열을 해시하기
            byte[] encryptedSource = md5CryptoProvider.ComputeHash(sourceBytes);
         
            // 해시값을 16진수 문자열로 표시
            return BitConverter.ToString(encryptedSource).Replace("-", string.Empty);
        }

        public static string EncodeBase64(this string source)
        {
            // Encoding and decoding both use Encoding.Default, so a round trip holds only on the
            // same platform. DecodeBase64 throws FormatException on input that is not valid
            // Base64.
            byte[] array = Encoding.Default.GetBytes(source);
            return Convert.ToBase64String(array);
        }

        public static string DecodeBase64(this string source)
        {
            byte[] decoded = Convert.FromBase64String(source);
            return Encoding.Default.GetString(decoded);
        }
        
        public static string EncodeHeaderValue(this string src)
        {
            // https://github.com/restsharp/RestSharp/issues/1275

            string contentDisposition = $"form-data; name=\"file\"; filename=\"{src}\"";
            byte[] inputBytes = Encoding.UTF8.GetBytes(contentDisposition);
            var sb = new StringBuilder();

            // Each UTF-8 byte becomes one char, so the header text carries the raw bytes. For
            // example, "é" (0xC3 0xA9) becomes "Ã©".
            foreach (byte b in inputBytes)
            {
                sb.Append(((char)b));
            }

            return sb.ToString();
        }

        public static string Long2Readable(this long source, SizeUnits maxUnit = SizeUnits.GB)
        {
            SizeUnits unit = SizeUnits.B;

            double readable = source;

            // The test is strictly greater than 1024, so exactly 1024 stays "1024B", while 1536
            // becomes "1.5KB". The loop stops at maxUnit, so very large sizes keep growing in that
            // unit.
            while (unit < maxUnit && readable > 1024)
            {
                unit++;
                readable /= 1024;
            }

            return string.Format("{0:#,0.##}{1}", readable, unit);
        }

        public static string Bool2NumString(this bool b) => (true == b) ? TRUE_STRING : FALSE_STRING;
        /// <summary>
        /// Any value other than "0" maps to true, including null and the empty string.
        /// </summary>
        public static bool NumString2Bool(this string s) => (FALSE_STRING != s);

        public static string GetExtension(this string s)
        {
            string extension;

            try
            {
                extension = Path.GetExtension(s);
            }
            catch
            {
                // This fallback runs when Path.GetExtension throws. It returns the text from the
                // last dot with the dot included, or an empty string if there is no dot.
                var lastDotIndex = s.LastIndexOf('.');
                extension = (lastDotIndex < 0) ? string.Empty : s.Substring(lastDotIndex);
            }

            return extension;
        }

        /// <summary>
        /// The ticket members are bound at runtime, so a missing member throws, and
        /// AccessCountLimit must convert to string. The summary has three lines: password presence,
        /// then share kind for folders or the access count for files, then the date limit, with no
        /// trailing newline.
        /// </summary>
        public static string GetTicketSummary(dynamic ticket)
        {
            var summary = new StringBuilder(XSetting.Strings["common.ticket.detail.password"]);

            if(string.IsNullOrEmpty(ticket.AccessPassword))
            {
                summary.AppendLine(XSetting.Strings["common.text.none"]);
            }
            else
            {
                summary.AppendLine(XSetting.Strings["common.text.exist"]);
            }

            if(ticket.IsDirectory)
            {
                summary.Append(XSetting.Strings["common.ticket.detail.sharekind"]);
                summary.AppendLine(XSetting.Strings[$"common.sharekind.{(int)ticket.ShareKind}"]);
            }
            else
            {
                string count = ticket.AccessCountLimit;

                if (string.IsNullOrEmpty(count))
                {
                    count = XSetting.Strings["common.ticket.detail.nolimit"];
                }

                summary.AppendFormat(XSetting.Strings["common.ticket.detail.count"], ticket.AccessCount, count).AppendLine();
            }

            summary.Append(XSetting.Strings["common.ticket.detail.datelimit"]);

            if (string.IsNullOrEmpty(ticket.AccessDateLimit))
            {
                summary.Append(XSetting.Strings["common.text.none"]);
            }
            else
            {
                summary.Append(ticket.AccessDateLimit);
            }

            return summary.ToString();
        }
    }
}

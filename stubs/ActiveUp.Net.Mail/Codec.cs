// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit.Utils;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// RFC 2047 encoded words in headers, and the address strings the program keeps.
    /// </summary>
    public static class Codec
    {
        private static readonly Regex EncodedWord = new Regex(@"=\?[^?\s]+\?[BbQq]\?[^?\s]*\?=");
        private static readonly Regex SpaceBetweenEncodedWords = new Regex(@"(?<=\?=)\s+(?==\?)");
        private static readonly Regex AddressText = new Regex("[^,;<>\"]+");

        /// <summary>
        /// Decodes every encoded word; plain text comes back unchanged, null as "".
        /// </summary>
        public static string RFC2047Decode(string input)
        {
            if (input == null)
            {
                return "";
            }
            input = SpaceBetweenEncodedWords.Replace(input, "");
            return EncodedWord.Replace(input, m => Rfc2047.DecodeText(Encoding.ASCII.GetBytes(m.Value)));
        }

        /// <summary>
        /// Encodes the words that are not plain ASCII in the given charset.
        /// </summary>
        public static string RFC2047Encode(string input, string charset)
        {
            if (input == null)
            {
                return "";
            }
            if (input.All(c => c < 128))
            {
                return input;
            }
            return Encoding.ASCII.GetString(Rfc2047.EncodeText(Encoding.GetEncoding(charset), input));
        }

        /// <summary>
        /// Encodes the names in an address list ("Name" &lt;a@b&gt;, c@d; ...) or a bare name, keeping
        /// the quotes, brackets and separators as they are.
        /// </summary>
        public static string EncodingEmailAddress(string input)
        {
            if (input == null)
            {
                return "";
            }
            return AddressText.Replace(input, m =>
            {
                string text = m.Value.Trim();
                if (text.All(c => c < 128))
                {
                    return m.Value;
                }
                int start = m.Value.IndexOf(text);
                return m.Value.Substring(0, start) + RFC2047Encode(text, "utf-8") + m.Value.Substring(start + text.Length);
            });
        }

        /// <summary>
        /// Reverses <see cref="EncodingEmailAddress"/>: quotes, brackets and separators stay.
        /// </summary>
        public static string DecodingEmailAddress(string input)
        {
            return RFC2047Decode(input);
        }

        /// <summary>
        /// "Name" &lt;a@b&gt; or a@b gives a@b.
        /// </summary>
        public static string GetEmailAddress(string input)
        {
            if (input == null)
            {
                return "";
            }
            int start = input.LastIndexOf('<');
            int end = start < 0 ? -1 : input.IndexOf('>', start);
            if (end < 0)
            {
                return input.Trim();
            }
            return input.Substring(start + 1, end - start - 1).Trim();
        }

        /// <summary>
        /// "Name" &lt;a@b&gt; gives Name, without the quotes; "" when there is no name.
        /// </summary>
        public static string GetEmailAddressName(string input)
        {
            if (input == null || input.LastIndexOf('<') < 0)
            {
                return "";
            }
            return input.Substring(0, input.LastIndexOf('<')).Trim().Trim('"').Trim();
        }

        /// <summary>
        /// Chinese (or any) text made header-safe; UTF-8 keeps every character.
        /// </summary>
        public static string CNStringEncodeing(string input)
        {
            return RFC2047Encode(input, "utf-8");
        }
    }
}

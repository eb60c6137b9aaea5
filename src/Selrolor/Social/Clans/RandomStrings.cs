using System.Text;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Random texts and names for the clan mocks and for unique clan tags.
    /// </summary>
    public static class RandomStrings
    {
        const string LETTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        const string DIGITS = "0123456789";
        static readonly string[] SYLLABLES = { "ka", "ro", "mi", "te", "lu", "san", "vel", "do", "ri", "no", "ba", "zel" };

        /// <summary>
        /// A text of exactly _length letters; with _withDigits, digits may appear too.
        /// </summary>
        public static string RandomText(int _length, bool _withDigits = false)
        {
            string chars = _withDigits ? LETTERS + DIGITS : LETTERS;
            var text = new StringBuilder(_length);
            for (int i = 0; i < _length; i++)
            {
                text.Append(chars[UnityEngine.Random.Range(0, chars.Length)]);
            }
            return text.ToString();
        }

        /// <summary>
        /// A capitalised name of two to four syllables.
        /// </summary>
        public static string RandomName()
        {
            var name = new StringBuilder();
            int count = UnityEngine.Random.Range(2, 5);
            for (int i = 0; i < count; i++)
            {
                name.Append(SYLLABLES[UnityEngine.Random.Range(0, SYLLABLES.Length)]);
            }
            name[0] = char.ToUpperInvariant(name[0]);
            return name.ToString();
        }
    }
}

/*
 * Keeps the CSV special characters in one array, with the delimiter at index 0 and the quote at
 * index 1, which the Delimiter and Quote properties read and overwrite.
 */
namespace Mono.Csv
{
    public abstract class CsvFileCommon
    {
        protected CsvFileCommon()
        {
        }

        const int DelimiterIndex = 0;
        const int QuoteIndex = 1;
        protected char[] SpecialChars = new char[] { ',', '\"', '\r', '\n' };

        public char Delimiter
        {
            get { return SpecialChars[DelimiterIndex]; }
            set { SpecialChars[DelimiterIndex] = value; }
        }

        public char Quote
        {
            get { return SpecialChars[QuoteIndex]; }
            set { SpecialChars[QuoteIndex] = value; }
        }
    }
}

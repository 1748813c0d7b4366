namespace Norbezo.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Indicates if the string is null or empty
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Текст, уже вычисленный FormatExpression: повторно не кодируется
    /// </summary>
    public class eString
    {
        public eString(string source)
        {
            Source = source;
        }

        /// <summary>
        /// Вычисленный текст
        /// </summary>
        public string Source { get; }

        public override string ToString()
        {
            return Source;
        }
    }
}

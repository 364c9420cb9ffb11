namespace  Briraria.Delo.Utils.Serialization.Attributes
{
    /// <summary>
    /// Свойство класса, которое не будет сериализоваться
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreAttribute : Attribute
    {
        /// <summary>
        /// Игнорируется ли свойство при сериализации
        /// </summary>
        public bool IsIgnore { get; } = true;
    }
}

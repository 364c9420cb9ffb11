namespace  Briraria.Delo.Utils.Serialization.Attributes
{
    /// <summary>
    /// Свойство класса, которое должно быть обязательным
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RequiredAttribute : Attribute
    {
        /// <summary>
        /// Является ли свойство обязательным
        /// </summary>
        public bool IsRequired { get; } = true;
    }
}

namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// An argument whose count chooses a plural form. <see cref="LocStringFormatter"/>
    /// </summary>
    public interface IPlural
    {
        /// <summary>
        /// The count the plural form is chosen for.
        /// </summary>
        int Plural { get; }
    }
}

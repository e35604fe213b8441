namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// An argument whose grammatical gender chooses a gender form. <see cref="LocStringFormatter"/>
    /// </summary>
    public interface IGender
    {
        /// <summary>
        /// The gender as the int value of ShroudDatabase.CharacterGender.
        /// </summary>
        int Gender { get; }

        /// <summary>
        /// True when the argument stands for more than one.
        /// </summary>
        bool Plural { get; }
    }
}

namespace Quavolia.SotA.Operations
{
    public enum UserStatId : int
    {
        None = 0
    }

    /// <summary>
    /// One counted user statistic. UserStatExt reads and writes it as {"id": Id, "v": Value}, with
    /// the id as its number.
    /// </summary>
    public struct UserStat
    {
        public UserStatId Id;
        public int Value;
    }
}

namespace ShroudDatabase
{
    /// <summary>
    /// An inventory's id, in the same 24-hex-char form as MongoObjectId; Photon sends it as the
    /// same 12 bytes.
    /// </summary>
    public struct InventoryId
    {
        public readonly string Id;

        public InventoryId(string Id)
        {
            this.Id = Id;
        }
    }
}

namespace ShroudDatabase
{
	/// <summary>
	/// Links that an ExternalPartner may set for itself (LanguageManager keys them per partner).
	/// </summary>
	public enum PartnerConfigurableLinks : int
	{
		None = 0
	}
}

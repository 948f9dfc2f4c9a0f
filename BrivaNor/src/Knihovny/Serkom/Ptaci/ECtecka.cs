namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	/// <summary>
	/// Typ čtečky čipů, v pořadí seznamu UploadForm150.
	/// </summary>
	public enum ECtecka
	{
		EM4102 = 0,
		EM4305 = 1
	}
}

namespace BrivaNor.Knihovny.Serkom.Ptaci2
{
	/// <summary>
	/// Druhá generace terminálu Ptáci; protokol je stejný.
	/// </summary>
	public class Ptaci2Prot : Ptaci.PtaciProt
	{
		public Ptaci2Prot(Device dev)
			: base(dev)
		{
		}
	}
}

/*
 * Declares a transmitter callback type and an interface giving a source channel, a unit and named
 * variables.
 */
namespace Garviza.Device{
	using Garviza.Communication;
	public delegate void TransmitterDelegate(Transmitter transmitter);

	public interface IAChannel
	{
		double A { get; }
		double B { get; }
		Channel Source { get; }
		string Unit { get; set; }
        System.Collections.Generic.Dictionary<string, TVar> Vars { get; set; }
    }
}

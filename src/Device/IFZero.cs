/*
 * Declares an interface with two zero operations, one of them taking a double value.
 */
namespace Garviza.Device
{
    using Garviza.Measurement;
    using Garviza.Communication;

	public interface IFZero{
		void zero();
		void zero(double value);
	}
}

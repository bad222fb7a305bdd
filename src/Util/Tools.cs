/*
 * Declares callback delegates for logging, units and access changes, and two enums whose levels
 * count up from zero.
 */
namespace Garviza.Util {
    public delegate void EmptyDelegate();
    public delegate void LogDelegate(Logentry message);
    public delegate void UnitDelegate(Unit u);
    public delegate void AccessChanged();

    public enum LogLevel {
        normal=0,
        error=1,
        debug=2
    }

    public enum SecurityLevel {
        Normal=0,
        Professional=1,
        Dealer=2,
        Admin=3
    }
}

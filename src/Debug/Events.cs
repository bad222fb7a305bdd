/*
 * Declares a delegate type for callbacks that receive one string.
 */
namespace Garviza.Debug{

    public delegate void StringDelegate(string str);
}

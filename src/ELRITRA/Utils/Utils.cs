/*
 * Declares void delegate types named Callback, with no argument and with one argument.
 */
namespace ELRITRA.Utils
{
    public delegate void Callback();
    public delegate void Callback<T>(T value);
}

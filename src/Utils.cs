/*
 * Declares two parameterless delegate types: one returns a bool, the other returns nothing.
 */
namespace GUart
{
    public delegate bool UrtUICheck();
    public delegate void UrtUIVoid();
}

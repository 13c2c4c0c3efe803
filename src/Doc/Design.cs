/*
 * Declares an empty class in the documentation namespace.
 */
namespace GUart.Doc
{
    class Design
    {

    }
}

/*
 * Empty class with a public parameterless constructor and no other members or state.
 */
namespace Relativity.RSMF
{
    internal class RSMFLibraryUtilities
    {
        public RSMFLibraryUtilities ()
        {
        }
    }
}

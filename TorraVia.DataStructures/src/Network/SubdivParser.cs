/*
 * Declares an empty public SubdivParser class with no members.
 */
namespace TorraVia.DataStructures.Network
{
    public class SubdivParser
    {
    }
}

/*
 * Gives read-only access to values by string key through an indexer.
 */
namespace Briraria.Delo.Utils
{
    public interface IKVP
    {
        object this[string key] { get; }
    }
}

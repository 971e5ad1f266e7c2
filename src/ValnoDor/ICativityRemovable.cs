/*
 * Contract for any object that can remove a kitty by short id.
 */
namespace ValnoDor
{
    public interface ICativityRemovable
    {
        void Remove(short kittyId);
    }
}

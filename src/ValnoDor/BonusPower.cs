/*
 * Byte-sized enum whose only member, JobBoost, has value zero.
 */
namespace ValnoDor
{
    public enum BonusPower : byte
    {
        JobBoost,
    }
}

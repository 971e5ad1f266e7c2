/*
 * Byte enum of gacha rewards numbered 1 to 10; zero matches no member.
 */
namespace ValnoDor
{
    public enum GachaReward : byte
    {
        BHC = 1,
        SCS = 2,
        TG = 3,
        TR = 4,
        KR = 5,
        KSR = 6,
        CB = 7,
        KP = 8,
        HGP = 9,
        SBP = 10
    }
}

/*
 * Names each resource id as a short constant, the same type KittyResourceRequirement.ResourceId
 * holds, so the two compare without casts. Being const, every value is copied into the code that
 * uses it at build time, so changing a number means rebuilding that code too. The ids run from 1
 * to 78 and no two constants share a value.
 */
namespace ValnoDor
{
    public static class Resource
    {
        /// <summary>
        /// Ids start at 1, so a zero or default short matches no constant here.
        /// </summary>
        public const short KASH = 1;
        public const short HEART = 2;
        public const short TIMEBLOCK = 3;
        public const short TAIYAKI = 4;
        /// <summary>
        /// No constant takes 5; the ids jump from TAIYAKI at 4 to CRANE at 6.
        /// </summary>
        public const short CRANE = 6;
        public const short BOOT = 7;
        public const short CATTREE = 8;
        public const short CARDBOARDBOX = 9;
        public const short LOVELETTER = 10;
        public const short PAINTING = 11;
        public const short SWEATER = 12;
        public const short BOWL = 13;
        public const short FIREFLY = 14;
        public const short SOAP = 15;
        public const short FLOWER = 16;
        public const short SWORD = 17;
        public const short KITTYCHARM = 18;
        public const short BELL = 19;
        public const short MEATY_PIZZA = 20;
        public const short BOX = 21;
        public const short YARN_BALL = 22;
        public const short MATCHA_ICE_CREAM = 23;
        public const short BUBBLE_TEA = 24;
        public const short TACO = 25;
        public const short MUFFIN = 26;
        public const short DRUMSTICK = 27;
        public const short BREADROLL = 28;
        public const short CATNIP = 29;
        public const short DONUT = 30;
        public const short FISH_STICK = 31;
        public const short CRABCAKE = 32;
        public const short NIGIRI_SUSHI = 33;
        public const short POTTED_PLANT = 34;
        public const short BIG_STINKY_SALMON = 35;
        public const short CATPUCCINO = 36;
        public const short ROBOT_BUTLER = 37;
        public const short CATVIAR = 38;
        public const short TREASURE_CHEST = 39;
        public const short CALAMARI = 40;
        public const short GOLD_FISH = 41;
        public const short GOLDEN_YARN = 42;
        /// <summary>
        /// PENDING_TAIYAKI sits at 43, far from TAIYAKI at 4, so names that look related are not
        /// numbered near each other; look ids up by constant, not by range.
        /// </summary>
        public const short PENDING_TAIYAKI = 43;
        public const short REAL_MONEY = 44;
        /// <summary>
        /// These four pull ids follow the order of GachaBasket's members Basic, Uncommon, Premium
        /// and Ultimate, but the values differ: 45 to 48 here against 0 to 3 there.
        /// </summary>
        public const short BASIC_PULL = 45;
        public const short UNCOMMON_PULL = 46;
        public const short PREMIUM_PULL = 47;
        public const short ULTIMATE_PULL = 48;
        public const short TIMESKIP = 49;
        public const short STARTINGKITTY = 50;
        public const short XP = 51;
        public const short LEVEL = 52;
        public const short TOTALTIME = 53;
        public const short TOTALDATES = 54;
        public const short TOTALGACHA = 55;
        public const short TOTALHEARTS = 56;
        public const short TOTALKITTIES = 57;
        public const short BELLSBOUGHT = 58;
        public const short BELLSSPENT = 59;
        public const short BELLSEARNED = 60;
        public const short TAIYAKIBOUGHT = 61;
        public const short TAIYAKISPENT = 62;
        public const short TAIYAKIEARNED = 63;
        public const short PRESTIGECOUNT = 64;
        public const short SUGARBOOST = 65;
        public const short PENDING_SUGAR = 66;
        public const short BOOSTBOUGHT = 67;
        public const short BOOSTEARNED = 68;
        public const short KASHEARNED = 69;
        public const short KASHSPENT = 70;
        public const short KITTYSPOT = 71;
        public const short CATIVITYHEARTS = 72;
        public const short CATIVITYCRAFTS = 73;
        public const short HOURGLASS = 74;
        public const short DUPLICATE = 75;
        public const short LEVELREQUIREMENT = 76;
        public const short COMPLETEDCATIVITY = 77;
        /// <summary>
        /// At 78, TOTALCRAFTS holds the highest id; a new constant needs a value no other constant
        /// already uses.
        /// </summary>
        public const short TOTALCRAFTS = 78;
    }
}

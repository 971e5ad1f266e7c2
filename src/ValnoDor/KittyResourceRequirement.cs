/*
 * Pairs a short resource id with the quantity of it needed.
 */
namespace ValnoDor
{
    public struct KittyResourceRequirement
    {
        public short ResourceId;
        public double Quantity;
    }
}

/*
 * Enum of three product kinds, valued zero to two in order.
 */
namespace OBTAVEL.IAP
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}

namespace Mimenia.SDK.Entities
{
// Category of a database entity; its name is the category key of the component settings.
public enum EntityCategory : byte
{
    None = 0,
    Animal,
    Aviary,
    Customer,
    CUSTOMER = Customer,
    Ancient,
    ANCIENT = Ancient,
    Farm,
    Factory,
    Nest,
    Shop,
    Special,
    Tourist,
    Clicker,
    Road,
}
}

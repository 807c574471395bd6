using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Применяет к (клиенту) команду PlayHello (Показывает что он хочет купить)
/// </summary>
public class TutorialActionPlayHello : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/PlayHelloTargetMob";
    /// <summary>
    /// Тип клиента
    /// </summary>
    [DatabaseEntryFilter("Customer")]
    public EntityData Customer;
    /// <summary>
    /// Предмет, отображаемый в пузырьке
    /// </summary>
    public ItemData item;

    protected override void Begin()
    {
        EntityCustomer cust = null;
        foreach (var target in Owner.Targets)
        {
            // Without a break, the last target of the matching type is the one used.
            if (target.EntityData.Equals(Customer))
            {
                // The cast assumes an entity of this data type is an EntityCustomer.
                cust = (EntityCustomer)target;
            }
        }
        if(cust != null)
            cust.PlayHello(item.icon);
        Complete();
    }
}

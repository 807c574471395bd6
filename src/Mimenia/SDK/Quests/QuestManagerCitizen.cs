/*
 * Routes citizen quests to customer entities. GetTarget returns the customer holding the given
 * quest if there is one, then a random customer waiting for a quest, and otherwise a random
 * customer of any kind.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Quests
{
    public class QuestManagerCitizen : QuestManagerBasic
    {
        public const string NameShort = "cq";
        public const string NameFull = "CitizenQuests";

        public override string GetNameShort()
        {
            return NameShort;
        }
        public override string GetNameFull()
        {
            return NameFull;
        }

        public override QuestType GetQuestType()
        {
            return QuestType.Citizen;
        }

        /// <summary>
        /// Left empty, so base.OnDestroy is not run.
        /// </summary>
        protected override void OnDestroy()
        {
        }

        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            List<EntityCustomer> customers = Player.Current.Entities.GetEntities<EntityCustomer>();
            if (_quest != null)
            {
                foreach (EntityCustomer customer in customers)
                {
                    if (customer.Quest == _quest)
                        return customer;
                }
            }

            // Waiting customers are preferred. The full list is fetched again below because this
            // one is filtered in place.
            customers.RemoveAll(t => !t.IsWaitingForQuest);
            if (customers.Count > 0)
                return customers.GetRandom();
            return Player.Current.Entities.GetEntities<EntityCustomer>().GetRandom();
        }
    }
}

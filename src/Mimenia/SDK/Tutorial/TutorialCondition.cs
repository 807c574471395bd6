/*
 * Base for stages that wait for something; each counts as cost 1.
 */
using Mimenia.SDK.Tutorial;

namespace Mimenia.SDK.Tutorial
{
    public abstract class TutorialCondition : TutorialStage
    {
        public override int GetCost()
        {
            return 1;
        }
    }
}

/*
 * Shows an experience-style count as a slider, "count/max" text and a level number. Init sets the
 * starting values without animation. Setting Value picks a target (newval) and animates the
 * displayed count (cCount) toward it in fixed steps. When the player's level has changed, the
 * count first fills to the old max. The Value setter is then called again, which goes through
 * Overval: the count resets to 0 with the new max, the new level and a level-up event, and then
 * animates to the remaining amount. OnAnimationEnd is handed to Extensions.Execute at the end.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class UICountSlider : MonoBehaviour
    {
        [SerializeField]
        private Text countText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private ExpSlider slider;

        private const float UPDATE_DELTA_TIME = 0.015f;

        /// <summary>
        /// The latest target read by the Value setter; -1 until the first set.
        /// </summary>
        private int overval = -1;

        private int newval;
        private int cCount;
        /// <summary>
        /// The max for the displayed level. Zero means the text shows "Max" and updates skip
        /// animation.
        /// </summary>
        private int maxExpl;
        private int level;

        private Items.Item myItem;
        public static event Action<Items.Item> OnAnimationEnd;

        /// <summary>
        /// Starts a display of the next level: reloads the max, drops the count to 0 and aims at
        /// overval. Level text and LevelUpEvent change only if the player's level actually differs.
        /// </summary>
        private void Overval()
        {
            maxExpl = PlayerExperience.maxExp;
            cCount = 0;
            newval = overval;
            if (level != Player.Current.level)
            {
                level = Player.Current.level;
                levelText.text = level.ToString();
                if (PlayerExperience.LevelUpEvent != null) 
                    PlayerExperience.LevelUpEvent();
            }

            if (maxExpl > 0)
                GetComponent<ResourceIndicator>().FinalPulseAnimation(1);
        }


        public int Value
        {
            get { return cCount; }

            set
            {
                // With an item set, the assigned value is ignored and the player's item count is
                // read instead.
                overval = myItem == null ? value : Player.Current.Items.ItemCount(myItem.id);

                // Worked case: max 100, count 80, the level has changed, new amount 30. Since 30
                // <= 80 and 30 <= 100, and 80 < 100 with a changed level, newval becomes 100 and
                // the bar fills first. The follow-up set then hits cCount >= max and calls
                // Overval. A plain increase below max just targets overval.
                if (overval <= cCount && overval <= maxExpl)
                {
                    if (cCount >= maxExpl)
                        Overval();
                    else if (level != Player.Current.level)
                        newval = maxExpl;
                    else
                        newval = overval;
                }
                else if (overval > maxExpl)
                {
                    //добивание нынешнего, заполнение следующего, анимация
                    Overval();
                }
                else
                    newval = overval;
                // This cancels a running animation, so only one UpdateAnimation runs, and it
                // starts from wherever cCount stopped.
                StopAllCoroutines();
                if (maxExpl > 0)
                    StartCoroutine(UpdateAnimation());
                else
                    SetWithoutAnimation(newval);
            }
        }

        private void SetWithoutAnimation(int newCount)
        {
            cCount = newCount;
            // With no max, the slider shows full.
            slider.value = maxExpl > 0 ? cCount / (float)maxExpl : 1;
            countText.text = maxExpl > 0 ? cCount + "/" + maxExpl : "Max";
            levelText.text = level.ToString();
        }

        public void Init(Items.Item pItem)
        {
            newval = pItem == null ? 0 : Player.Current.Items.ItemCount(pItem.id);
            maxExpl = PlayerExperience.maxExp;
            level = Player.Current.level;
            SetWithoutAnimation(newval);
            // The item is stored only after the first display, which used the item's count
            // directly.
            myItem = pItem;
        }

        /// <summary>
        /// Larger jumps take longer: 500 takes 0.25 s, 5000 takes 0.5 s and 20000 takes 0.75 s.
        /// </summary>
        private float AnimationDurationByCount(int countToUpdate)
        {
            if (countToUpdate < 1000)
                return 0.25f;
            if (countToUpdate < 10000)
                return 0.5f;
            else
                return 0.75f;
        }

        private IEnumerator UpdateAnimation()
        {
            float progress = 0f;
            float startValue = cCount;
            float endValue = newval;
            float duration = AnimationDurationByCount(((int)Mathf.Abs(cCount - newval)));

            yield return new WaitForEndOfFrame();

            while (progress <= 1)
            {
                // Progress advances in fixed 0.015 s steps rather than by Time.deltaTime. Example:
                // a 0.25 s duration moves 0.06 per step, about 17 steps, though real time depends
                // on frame timing.
                progress += UPDATE_DELTA_TIME / duration;
                // Lerp clamps progress, so the last step lands exactly on endValue.
                cCount = (int)Mathf.Lerp(startValue, endValue, progress);
                cCount = cCount < 0 ? 0 : cCount;
                UpdateSlider();
                countText.text = maxExpl > 0 ? cCount + "/" + maxExpl : "Max";
                yield return new WaitForSeconds(UPDATE_DELTA_TIME);
            }

            // After filling to the old max, the count snaps full and Value is set again. That call
            // goes through Overval and starts a new animation for the next level.
            if (level != Player.Current.level)
            {
                cCount = maxExpl;
                Value = overval;
            }

            Extensions.Execute(OnAnimationEnd, myItem);
        }

        private void UpdateSlider()
        {
            if (maxExpl > 0)
                slider.value = (float)cCount / (float)maxExpl;
        }
    }
}

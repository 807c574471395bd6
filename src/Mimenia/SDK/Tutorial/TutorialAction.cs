/*
 * Base for tutorial stages that perform an action rather than wait for one, so each counts as cost
 * 0. It can block UI clicks by trimming the raycast hits passed to GameCamera.OnClickUI,
 * optionally letting one object through. The isBlocked flag keeps the handler subscribed at most
 * once.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Tutorial
{
    public abstract class TutorialAction : TutorialStage
    {
        private GameObject UIBlockException;
        private bool isBlocked = false;

        /// <summary>
        /// Calling this while already blocked only replaces the allowed object.
        /// </summary>
        protected void UIBlock(GameObject _allowed = null)
        {
            this.UIBlockException = _allowed;
            if (this.isBlocked)
            {
                return;
            }
            GameCamera.OnClickUI += this.UIBlocker;
            this.isBlocked = true;
        }

        protected void UIUnblock()
        {
            if (!this.isBlocked)
            {
                return;
            }
            GameCamera.OnClickUI -= this.UIBlocker;
            this.isBlocked = false;
        }

        /// <summary>
        /// Edits the hit list in place. It walks backwards so that RemoveAt does not skip entries,
        /// and with no allowed object it drops every hit.
        /// </summary>
        private void UIBlocker(List<RaycastResult> _raycastResults, PointerEventData _data)
        {
            if (this.UIBlockException == null)
            {
                _raycastResults.Clear();
                return;
            }
            for (int index = _raycastResults.Count - 1; index >= 0; index--)
            {
                if (_raycastResults[index].gameObject != this.UIBlockException)
                {
                    _raycastResults.RemoveAt(index);
                }
            }
        }

        public override int GetCost()
        {
            return 0;
        }
    }
}

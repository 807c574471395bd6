/*
 * Lets a daily bonus item's icon be dragged. On begin the icon is enlarged and moved under the
 * daily bonus window, it follows the pointer on each drag frame, and on end it returns to its home
 * transform and shrinks. Optional onDragStart and onDragEnd delegates are called on begin and end.
 */
using UnityEngine;
using UnityEngine.EventSystems;


    public class DailyDragItem : ClickableItemPrefab, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private Transform myTransform;

        private RectTransform myCanvasTransform;

        private Camera worldCamera;

        private Vector2 pos;

        public void OnBeginDrag(PointerEventData eventData)
        {
            this.MaximazeIcon();
            // The canvas transform and camera are cached here because OnDrag uses them, so OnDrag
            // depends on OnBeginDrag having run first.
            Canvas canvas = UIMainInterface.MainInterface.myCanvas;
            this.myCanvasTransform = (canvas.transform as RectTransform);
            this.worldCamera = canvas.worldCamera;
            this.image.transform.SetParent(UIDailyBonus.Instance.gameObject.transform);
            this.image.transform.SetAsLastSibling();
            if (this.onDragStart != null)
            {
                this.onDragStart();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            this.image.transform.SetAsLastSibling();
            // The mouse position is mapped into canvas-local space with the canvas camera and then
            // back to world space, so the icon stays under the cursor on a camera-rendered canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.myCanvasTransform, Input.mousePosition, this.worldCamera, out this.pos);
            this.image.transform.position = this.myCanvasTransform.TransformPoint(this.pos);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // onDragEnd runs while the icon is still at the drop point, before it is reparented
            // and reset.
            if (this.onDragEnd != null)
            {
                this.onDragEnd();
            }
            this.image.transform.SetParent(this.myTransform);
            this.image.transform.localPosition = Vector3.zero;
            this.image.transform.SetAsLastSibling();
            this.MinIcon();
        }

        public DailyDragItem.ReciepeDragOverAct onDragStart;

        public DailyDragItem.ReciepeDragOverAct onDragEnd;

        public delegate void ReciepeDragOverAct();
    }

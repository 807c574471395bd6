/*
 * Moves an arrow marker between the local x positions min and max to show how full a storage is,
 * and writes a current/capacity label.
 */
using UnityEngine.UI;
using UnityEngine;

public class StorageProgressBar : MonoBehaviour {

    [SerializeField]
    private Text count;
    public GameObject arrow;
    public float min;
    public float max;
    float mProgress;
    private float progressWidth;

    private void Awake()
    {
        // This is the track length. The progress setter recomputes it while it is still zero,
        // which covers a value being set before Awake has run.
        progressWidth = max - min;
    }

    public void calcProgress(int current, int capacity) {
        progress = Mathf.Clamp(0, current / (float)capacity, 1);
        count.text = current + "/" + capacity;
    }

    public float progress
    {
        get
        {
            return mProgress;
        }
        set
        {
            if (progressWidth == 0)
                Awake();
            mProgress = value > 1 ? 1 : value < 0 ? 0 : value;
            // Example: with min -100, max 100 and progress 0.25, the arrow goes to x = 0.25 * 200
            // - 100 = -50 and keeps its y.
            arrow.transform.localPosition = new Vector3(mProgress * progressWidth + min, arrow.transform.localPosition.y);
        }
    }
}

/*
 * Fades an Image in and out by driving its alpha through a FloatLinearTweener. The static Show and
 * Hide forward to the first instance that woke. Awake records the alpha to fade back to and wires
 * the tweener's output into the image colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIVignette : MonoBehaviour
{
  public Image            Image;
  public FloatLinearTweener Alpha;

  public static GUIVignette Main;

  private float visibleAlpha;

  private void Awake()
  {
    if (Main == null)
    {
      Main = this;
    }

    // The alpha set on the image becomes the target of every later show, so 0.6 in the editor
    // means fades stop at 0.6 rather than 1.
    visibleAlpha = Image.color.a;
    // A disabled image starts fully transparent so the first show fades up from 0 instead of
    // popping in.
    if (!Image.enabled)
    {
      Color c = Image.color;
      c.a = 0;
      Image.color = c;
    }

    Alpha.from = Image.color.a;
    Alpha.onApplyValue += delegate (float _value) 
    {
      Color c = Image.color;
      c.a = _value;
      Image.color = c; 
    };
  }

  public static void Show(float _speed = 1f)
  {
    if (Main != null)
    {
      Main.DoShow(_speed);
    }
  }

  public static void Hide(float _speed = 1f)
  {
    if (Main != null)
    {
      Main.DoHide(_speed);
    }
  }

  public void DoShow(float _speed = 1f)
  {
    Image.enabled = true;
    // Starting from the tweener's current value lets a show interrupt a running hide without a
    // jump.
    Alpha.from = Alpha.value;
    Alpha.to = visibleAlpha;
    // Clearing the finished handlers stops a pending hide callback from disabling the image after
    // this fade.
    Alpha.onFinished = null;
    Alpha.forwardSpeed = _speed;
    Alpha.reverseSpeed = _speed;
    Alpha.ResetToBeginning();
    Alpha.PlayForward();
  }

  public void DoHide(float _speed = 1f)
  {
    if (!Image.enabled)
    {
      return;
    }

    Image.enabled = true;
    Alpha.from = Alpha.value;
    Alpha.to = 0;
    Alpha.forwardSpeed = _speed;
    Alpha.reverseSpeed = _speed;
    // The image is switched off only once the fade reaches zero.
    Alpha.onFinished += delegate 
    {
      Image.enabled = false;
    };
    Alpha.ResetToBeginning();
    Alpha.PlayForward();
  }

  private void Reset()
  {
    // Fills both references, reusing components already on the object where found.
    Image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
    Alpha = GetComponent<FloatLinearTweener>() ?? gameObject.AddComponent<FloatLinearTweener>();
  }
}

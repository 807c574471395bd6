/*
 * Shows a loaded banner file as a button, with the file's texture in a RawImage and its
 * description in a Text, and passes that file to BannerRouter.click when the button is clicked.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BannerButton : Button
{
    private LoadedFile myFile;

    public Text text;
    public RawImage img;

    /// <summary>
    /// Call this before any click so that myFile is set. If img or text was not assigned, it takes
    /// the component on this object; failing that, it takes the first one found in the children,
    /// inactive ones included. Indexing [0] throws when no such component exists anywhere.
    /// </summary>
    public void init(LoadedFile pFile)
    {
        myFile = pFile;

        if (img == null)
        {
            img = GetComponent<RawImage>();
            if (img == null)
            {
                img = GetComponentsInChildren<RawImage>(true)[0];
            }
        }

        if (text == null)
        {
            text = GetComponent<Text>();
            if (text == null)
            {
                text = GetComponentsInChildren<Text>(true)[0];
            }
        }

        img.texture = myFile.asTexture;
        text.text = myFile.GetValue(FileParam.DESCR);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        BannerRouter.click(myFile);
    }
}

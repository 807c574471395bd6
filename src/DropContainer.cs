/*
 * Turns item count changes reported by the current player's inventory into visual feedback on the
 * HUD. A loss goes straight to Use. A gain is routed by display type to one of three paths: HUD
 * resource particles at once (Drop), the popup window, or a few spawned icons that bounce on the
 * ground and then each release their share as particles. Every path takes a source position from
 * an object or the mouse, converts it to screen space and then onto the plane of the RectTransform
 * that Awake caches in r, so r must be set before any handler runs.
 */
using System.Collections;
using UnityEngine;

using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine.UI;

public class DropContainer : MonoBehaviour
{
    public SpriteRenderer DropItemPrefab;
    /// <summary>
    /// Cached by Awake and used as the target plane for every screen-to-HUD conversion below.
    /// </summary>
    RectTransform          r;

    /// <summary>
    /// Event handler for inventory updates: a negative count is a spend, a positive count a gain,
    /// and a hidden type or zero count is ignored.
    /// </summary>
    void OnItemUpdate(int id, int count, GameObject _object, DisplayType _type, bool _isFirst) {
        if (_type == DisplayType.Hidden || count == 0) return;

        // Spends always start from the mouse position, because a null object is passed.
        if (count < 0) Use(id, -count, null);
        else {
            // The game camera's restriction flags can forbid popups; this is checked later, after
            // the category has resolved the type.
            bool isNoPopup = ((restriction)GameCamera.GetRestrictions() & restriction.noPopups) > 0;
            ItemData item = ItemDatabase.instance[id];
            ItemDatabase.CategorySettings settings = ItemDatabase.instance.categorySettings.Find(t => t.category == item.category);

            // A Default type defers to the item's category: a category whose own effect is also
            // Default shows the popup only on the first gain and otherwise goes to DoNotShow,
            // while any other category effect is used as is. With no matching category the type
            // stays Default, which no case below handles, so nothing is shown.
            if (_type == DisplayType.Default && settings != null) {
                switch (settings.DropEffect) {
                    case DisplayType.Default:
                        _type = _isFirst ? DisplayType.Popup : DisplayType.DoNotShow;
                        break;
                    default:
                        _type = settings.DropEffect;
                        break;
                }
            }
            if (isNoPopup && _type == DisplayType.Popup) _type = DisplayType.Normal;

            switch (_type) {
                case DisplayType.Normal:
                // DoNotShow still produces HUD particles; it only skips the popup and the bouncing
                // icons.
                case DisplayType.DoNotShow:
                    Drop(id, count, _object);
                    break;
                case DisplayType.Popup:
                    ItemDropInterface.instance.Show(id, count);
                    break;
                case DisplayType.Drop:
                    // Splits the gain into a few bouncing icons. For example, 10 gives min(10,4) =
                    // 4 parts of 10/4 = 2 each, at scale clamp(2/15) = 0.7. 45 gives round(3) = 3
                    // parts of 15 at scale 1. 200 gives round(13.3) = 13, clamped to 6 parts of 33
                    // at the maximum scale of 2.
                    int    parts    = count < 30 ? Mathf.Min(count, 4) : Mathf.Clamp(Mathf.RoundToInt(count / 15f), 1, 6);
                    int    partSize = Mathf.Max(1, count / parts);
                    float  scale    = Mathf.Clamp(partSize / 15f, 0.7f, 2);
                    Vector3 pos;

                    for (int i = parts; i > 0; i--) {
                        // Without a prefab a bare GameObject is created, and it gets its
                        // SpriteRenderer below.
                        GameObject _item = DropItemPrefab != null ? Instantiate(DropItemPrefab.gameObject) : new GameObject();
						if (_object != null)
						{
							if (_object.transform is RectTransform)
							{
								// A UI object is projected with the HUD camera and a world object
								// with the game camera, so both end up in screen pixels.
								pos = RectTransformUtility.WorldToScreenPoint(HUD.camera, _object.transform.position);
							}
							else
							{
								pos = RectTransformUtility.WorldToScreenPoint(GameCamera.instance.camera, _object.transform.position);
							}
						}
						else
						{
							pos = Input.mousePosition;
						}
                        // Converts the screen point into world navigation space, so the icon
                        // spawns on the ground under the source.
                        pos          = GameCamera.instance.ScreenPointToNavCoord(pos);

                        Transform _trans = _item.transform;
                        _trans.position  = pos;
                        _trans.localScale = Vector3.one * scale;
                        // Faces the icon to the camera, then tilts it by up to 15 degrees around
                        // world Z so repeated icons do not line up.
                        _trans.ApplyBillboardRotation();
                        _trans.Rotate(new Vector3(0, 0, Random.Range(-15f, 15f)), Space.World);
      
                        SpriteRenderer _spriteRenderer = _item.GetComponent<SpriteRenderer>();
                        if (_spriteRenderer == null) {
                            _spriteRenderer = _item.AddComponent<SpriteRenderer>();
                            _spriteRenderer.material = Materials.Get(MaterialType.Sprite);
                        }
                        _spriteRenderer.sprite = item.icon;

                        ParticleSystemRenderer _renderer = _item.GetComponent<ParticleSystemRenderer>();
                        if (_renderer != null) {
                            // A prefab with particles gets the icon's atlas texture, with offset
                            // and scale set to the sprite's UV rectangle, so only the icon's
                            // region is drawn.
                            _renderer.material.mainTexture      = item.icon.texture;
                            UnityEngine.Rect textureCoord       = item.icon.UVs();
                            _renderer.material.mainTextureOffset = textureCoord.min;
                            _renderer.material.mainTextureScale  = textureCoord.size;
                        }

                        // The coroutine is hosted on a component added to the spawned object, so
                        // it belongs to that object rather than to this container.
                        MonoBase ani = _item.AddComponent<MonoBase>();
                        ani.StartCoroutine(DropAnimation(_trans, item, partSize));
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Simulates one icon thrown up under gravity, bouncing on y = 0, for 1.5 to 2.5 seconds. It
    /// then shrinks the icon away, sends its part to the HUD as particles and destroys it.
    /// </summary>
    IEnumerator DropAnimation(Transform _trans, ItemData _item, int _partSize) {
        float   life          = Random.Range(1.5f, 2.5f);
        float   time          = 0;
        Vector3 speed         = new Vector3(Random.Range(-1.3f, 1.3f), Random.Range(3f, 6f), Random.Range(-1.3f, 1.3f));
        Vector3 gravity       = new Vector3(0, -8, 0);
        Vector3 bounceFriction = new Vector3(0.8f, -0.2f, 0.8f);
        Vector3 angleSpeed    = new Vector3(0, 0, Random.Range(-15f, 15f));

        // The squared launch speed is the reference for spin: the rotation rate is scaled by
        // current over initial squared speed, so spin fades as the icon slows.
        float   baseSpeed     = speed.sqrMagnitude;
        Vector3 baseScale     = _trans.localScale;
        float   scale         = 0;
        // Pop-in: scales up from zero, overshoots to 1.3 and settles at the base scale within 0.3
        // seconds.
        TweenScaleMulti.Begin(_trans.gameObject, 0.3f, baseScale, Vector3.zero, new Vector3(1.3f, 1.3f, 1), Vector3.one);
        while (time < life) {
            _trans.localPosition += speed * Time.deltaTime;
            _trans.Rotate((angleSpeed) * Time.deltaTime * (speed.sqrMagnitude / baseSpeed));
            speed += gravity * Time.deltaTime;
            // Bounces only while falling faster than 0.01, so a resting icon does not trigger
            // squash tweens every frame. A fall at -5 rebounds at +1 (times -0.2), and horizontal
            // speed keeps 80%.
            if (_trans.localPosition.y <= 0 && speed.y < -0.01f) {
                TweenScaleMulti.Begin(_trans.gameObject, 0.3f, baseScale, Vector3.one, new Vector3(1.1f, 0.8f, 1), new Vector3(0.95f, 1.1f, 1), Vector3.one);
                // Sets y just below the ground; the now upward speed keeps the check from firing
                // again on the next frame.
                _trans.localPosition = _trans.localPosition.SetY(-0.01f);
                speed = Vector3.Scale(speed, bounceFriction); 
            }
            time += Time.deltaTime;
            yield return null;
        }
        yield return null;
        TweenScaleMulti.Begin(_trans.gameObject, 0.3f, baseScale, Vector3.one, new Vector3(1.1f, 1.1f, 1), Vector3.one, Vector3.zero);
        // Waits out the 0.3 second shrink-to-zero tween before the particles and the puff replace
        // the icon.
        yield return new WaitForSeconds(0.3f);
        Drop(_item.id, _partSize, _trans.gameObject);

        ClickerObjectBase.PlayPuff(_trans.position, "Puff");
        Destroy(_trans.gameObject);
    }

    /// <summary>
    /// Spawns HUD resource particles for a gain at the source position. It also passes the player's
    /// current count of the item.
    /// </summary>
    void Drop(int id, int count, GameObject _object) {
        Vector3 pos;

        if (_object != null)
            if (_object.transform is RectTransform)
                pos = RectTransformUtility.WorldToScreenPoint(HUD.camera, _object.transform.position);
            else
                pos = RectTransformUtility.WorldToScreenPoint(GameCamera.instance.camera, _object.transform.position);
        else
            pos = Input.mousePosition;

        RectTransformUtility.ScreenPointToWorldPointInRectangle(r, pos, HUD.camera, out pos);
        int currentValue = Player.Current.Items.ItemCount(id);
        // Shifts coins one unit left and experience one unit right so their particle streams start
        // apart.
        pos.x += id == Player.Current.Items.Coins.id ? -1 : id == Player.Current.Items.Experience.id ? 1 : 0;
        HUD.instance.SetupResourceParticles(id, pos, count, currentValue);
    }

    /// <summary>
    /// Same conversion as Drop, for spends; it passes neither the current count nor an offset.
    /// </summary>
    void Use(int id, int count, GameObject _object) {
        Vector3 pos;

        if (_object != null)
            if (_object.transform is RectTransform)
                pos = RectTransformUtility.WorldToScreenPoint(HUD.camera, _object.transform.position);
            else
                pos = RectTransformUtility.WorldToScreenPoint(GameCamera.instance.camera, _object.transform.position);
        else
            pos = Input.mousePosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(r, pos, HUD.camera, out pos);

        HUD.instance.SetupResourceParticles(id, pos, count);
    }

    void Awake() {
        r = GetComponent<RectTransform>();
        Player.Current.Items.ItemUpdatedEventEnd += OnItemUpdate;
        // Mob use events also produce HUD particles, showing the entity's icon.
        EntityAncient.UseMob                     += EntityAncientOnUseMob;
    }

    void EntityAncientOnUseMob(EntityData entityData, Vector3 objPos) {
        // The mob position is a world point, so it is always projected with the game camera.
        Vector3 pos = RectTransformUtility.WorldToScreenPoint(GameCamera.instance.camera, objPos);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(r, pos, HUD.camera, out pos);
        HUD.instance.SetupResourceParticles(entityData.icon, pos);
    }
}

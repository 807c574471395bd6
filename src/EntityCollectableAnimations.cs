/*
 * Plays a collect effect for collectable entities by subscribing to the static
 * EntityCollectable.OnCollectAnimation event for this object's lifetime. When an entity is
 * collected, the first entry whose ItemData equals the entity's required item and has a prefab
 * supplies the effect. Its coroutine is returned to the caller, and null is returned when nothing
 * matches. The effect spawns the prefab in front of the entity and blocks clicks on the entity
 * while it pulses for two seconds. It then fades the prefab's sound, shrinks the prefab to zero
 * and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class EntityCollectableAnimations : MonoBehaviour
{
    [Serializable]
    public class ItemAnimation
    {
        public ItemData Data;
        public GameObject Prefab;
    }

    public ItemAnimation[] Animations;

    void Awake()
    {
        EntityCollectable.OnCollectAnimation += OnCollect;
    }

    void OnDestroy()
    {
        EntityCollectable.OnCollectAnimation -= OnCollect;
    }

    IEnumerator OnCollect(EntityCollectable _entityCollectable)
    {
        if (_entityCollectable == null)
            return null;

        foreach (ItemAnimation item in Animations)
            if (item.Data == _entityCollectable.ItemRequired && item.Prefab != null)
                return Animation(_entityCollectable, item.Prefab);

        return null;
    }

    IEnumerator Animation(EntityBase _owner, GameObject _prefab)
    {
        Transform trans = (Instantiate(_prefab) as GameObject).transform;
        Vector3 scl = Vector3.one * 0.95f;
        
        // The prefab is moved a quarter unit back along the camera's forward axis, toward the
        // camera, so it sits in front of the entity's view.
        trans.position = _owner.ViewObjectWorldPosition - GameCamera.instance.transform.forward * 0.25f;
        trans.gameObject.SetActive(true);

        ComponentMapObjectData map = _owner.GetData<ComponentMapObjectData>();
        if (map != null)
            map.IsClickableSet(this, false, 255);
        
        // Nine targets alternate between Vector3.one and 0.95 scale, which gives four pulses over
        // two seconds that end on Vector3.one.
        TweenScaleMulti.Begin(
            _owner.ViewGameObject, 2f, _owner.ViewObjectTransform.localScale,
            new []
            {
                Vector3.one, scl,
                Vector3.one, scl,
                Vector3.one, scl,
                Vector3.one, scl,
                Vector3.one,
            }
        );

        yield return new WaitForSeconds(2f);

        if (map != null)
            map.IsClickableReset(this);

        SoundEventHandler sound = trans.GetComponent<SoundEventHandler>();

        if (sound != null)
            sound.stopPermanent(0.4f);
        
        TweenScaleMulti.Begin(
            trans.gameObject, 0.4f, trans.localScale,
            new Vector3[] { Vector3.one, Vector3.zero }
        );

        // The destroy is delayed 0.45 seconds, just past the 0.4-second shrink, so the tween
        // finishes first.
        Destroy(trans.gameObject, 0.45f);
    }
}

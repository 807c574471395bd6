/*
 * Drives the resource particle effects. Pooled particle sets are placed on the HUD canvas at the
 * screen spot of a world point and textured with an item's icon. Gains fly to the indicator chosen
 * by item id, whose callbacks pulse it and advance its value tween, while removals start at the
 * gold indicator or near the world point. The ToWorldPoint variants also start FollowRoutine,
 * which keeps the effect over its world point as the main camera moves. Awake fills the static
 * instance, HUD camera and rect that these conversions need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    public static HUD instance;
    /// <summary>
    /// The camera found under this object, used to map screen points onto the HUD rect.
    /// </summary>
    public static Camera camera;
    public static RectTransform rect;

    [SerializeField]
    private Transform particlePrefab;

    [SerializeField]
    private ResourceIndicator goldIndicator, gemIndicator, expIndicator, storageIndicator;

    [SerializeField, Id(typeof(ItemDatabase))]
    private int goldId, gemId, expId;

    public static event Action<int> OnAnimationEnd;

    void Awake()
    {
        instance = this;
        camera = GetComponentInChildren<Camera>();
        rect = GetComponent<RectTransform>();
    }

    void Destroy()
    {
        instance = null;
    }

    /// <summary>
    /// Each item goes through the three-argument overload, which is the removal path, with its
    /// count cast to int.
    /// </summary>
    public void ShowResourceDrop(Transform worldObject, List<Item> items)
    {
        for (var i = 0; i < items.Count; i++)
        {
            SetupResourceParticlesToWorldPoint(items[i].id, worldObject.position, (int)items[i].Count);
        }
    }

    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int addedAmount,  int currentAmount)
    {
        // Converts world to screen with the main camera, then screen to a point on the HUD rect's
        // plane with the HUD camera, so the particle appears over the world object.
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, position);

        Vector3 rectPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPosition, camera, out rectPosition);

        Transform particleTransform = SetupResourceParticles(id, rectPosition, addedAmount, currentAmount);
        StartCoroutine(FollowRoutine(position, particleTransform));
    }

    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int removedAmount)
    {
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, position);

        Vector3 rectPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPosition, camera, out rectPosition);

        Transform particleTransform = SetupResourceParticles(id, rectPosition, removedAmount);
        StartCoroutine(FollowRoutine(position, particleTransform));
    }

    /// <summary>
    /// Repeats the same conversion every frame for as long as the particle is active in the
    /// hierarchy.
    /// </summary>
    IEnumerator FollowRoutine(Vector3 worldPosition, Transform particle)
    {
        var r = GetComponent<RectTransform>();
        var c = GetComponentInChildren<Camera>();

        while (particle.gameObject.activeInHierarchy)
        {
            Vector2 p = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);

            Vector3 pos;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(r, p, c, out pos);

            particle.position = pos;

            yield return null;
        }
    }

    /// <summary>
    /// The first Set callback pulses the indicator and advances its value tween. The second gives a
    /// final pulse, advances the tween and raises OnAnimationEnd with the id. The count that Set
    /// returns is passed along with currentAmount to SetTargetValue.
    /// </summary>
    public Transform SetupResourceParticles(int id, Vector3 position, int addedAmount, int currentAmount)
    {
        var targetIndicator = GetIndicator(id);

        var itemData = DataManager.items[id];

        var particles = SpawnResourceParticle(position, itemData.icon);

        int count = particles.Set(
            targetIndicator.target, 
            default(Vector3), 
            addedAmount,
            () =>
            {
                targetIndicator.Pulse();
                targetIndicator.ValueTweenProgress();
            },
            () =>
            {
                targetIndicator.FinalPulse();
                targetIndicator.ValueTweenProgress();

                OnAnimationEnd.Execute(id);
            },
            null
        );

        targetIndicator.SetTargetValue(currentAmount, count);

        return particles.transform;
    }

    public Transform SetupResourceParticles(int id, Vector3 position, int removedAmount)
    {
        // A zero amount spawns nothing and returns null.
        if (removedAmount == 0)
            return null;

        var itemData = DataManager.items[id];

        if (goldId == id)
        {
            var targetIndicator = GetIndicator(id);
            
            // For gold, particles start at the gold indicator with no target and with the world
            // position as the second argument, and the indicator's target value becomes the
            // player's current coin count.
            var particles = SpawnResourceParticle(targetIndicator.target.position, itemData.icon);


            var count = particles.Set(
                    null,
                    position, 
                    removedAmount,
                    null,
                    null,
                    () => { targetIndicator.ValueTweenProgress(); }
            );

            targetIndicator.SetTargetValue((int)Mimenia.SDK.Player.Current.Items.Coins.Count, count);

            return particles.transform;
        }

        if (gemId == id)
        {
            // Gems and all other items spawn half a unit left of and above position. Gems pass a
            // zero vector where the others pass position, and neither branch updates an indicator.
            var particles = SpawnResourceParticle(new Vector3(position.x - 0.5f, position.y + 0.5f, position.z), itemData.icon);

            particles.Set(
                null,
                new Vector3(),
                removedAmount,
                null,
                null,
                null
            );

            return particles.transform;
        }

        else
        {
            var particles = SpawnResourceParticle(new Vector3(position.x - 0.5f, position.y + 0.5f, position.z), itemData.icon);

            particles.Set(
                null, 
                position, 
                removedAmount, 
                null, 
                null,
                null
            );

            return particles.transform;
        }
    }

    /// <summary>
    /// Spawns a single-count set with the given sprite, placed the same way as the non-gold
    /// removals.
    /// </summary>
    public Transform SetupResourceParticles(Sprite image, Vector3 position)
    {
        var particles = SpawnResourceParticle(new Vector3(position.x - 0.5f, position.y + 0.5f, position.z), image);

        particles.Set(
                null, 
                position,
                1, 
                null, 
                null, 
                null
            );

        return particles.transform;
    }

    private ResourceIndicator GetIndicator(int id)
    {
        // Any id other than gold, gem or experience maps to the storage indicator.
        return id == goldId ? goldIndicator : id == gemId ? gemIndicator : id == expId ? expIndicator : storageIndicator;
    }

    private AttractedParticles SpawnResourceParticle(Vector3 position, Sprite icon)
    {
        var particle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();

        // Renderer.material gives this particle its own material instance, so changing its texture
        // leaves other particles unchanged.
        Material material = particle.GetComponent<Renderer>().material;
        material.mainTexture = icon.texture;
        Rect uvs = icon.UVs();
        // The sprite's rectangle from UVs becomes the texture offset and scale, so the material
        // shows only that sprite's region of the texture.
        material.mainTextureOffset = uvs.min;
        material.mainTextureScale = uvs.size;

        return particle;
    }
}

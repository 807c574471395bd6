// Stands in for old spine-unity's SkeletonDataAsset and SkeletonAnimation (global namespace, the
// tk2d flavour): the asset reads its Spine JSON (skeletonJSON) into a SkeletonData; the component
// holds a Skeleton and an AnimationState, plays the animation named by AnimationName and advances
// it each frame in Update. Nothing is drawn.
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	public TextAsset skeletonJSON;
	public tk2dSpriteCollectionData spriteCollection;
	public float scale = 1f;

	SkeletonData skeletonData;

	/// <summary>The skeleton read from skeletonJSON (once; an empty skeleton when there is
	/// none).</summary>
	public SkeletonData GetSkeletonData(bool quiet)
	{
		if (skeletonData == null)
		{
			var reader = new SkeletonJson { Scale = scale };
			skeletonData = reader.ReadSkeletonData(skeletonJSON != null ? skeletonJSON.text : null);
			skeletonData.Name = name;
		}
		return skeletonData;
	}
}

public class SkeletonAnimation : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;

	/// <summary>The animation set in the scene, started on Awake.</summary>
	[SerializeField]
	string animationName;

	public bool loop = true;
	public float timeScale = 1f;

	[System.NonSerialized]
	public Skeleton skeleton;

	[System.NonSerialized]
	public Spine.AnimationState state;

	void Awake()
	{
		Initialize();
	}

	/// <summary>Builds the skeleton and state from the data asset (an empty skeleton when there is
	/// none) and starts animationName.</summary>
	public void Initialize()
	{
		SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonJson().ReadSkeletonData(null);
		skeleton = new Skeleton(data);
		state = new Spine.AnimationState(data);
		if (!string.IsNullOrEmpty(animationName))
			state.SetAnimation(0, animationName, loop);
	}

	/// <summary>The animation on track 0; setting a different one starts it from the beginning
	/// (with the current loop setting), null or empty stops it.</summary>
	public string AnimationName
	{
		get
		{
			if (state == null)
				return animationName;
			TrackEntry entry = state.GetCurrent(0);
			return entry == null ? null : entry.Animation.Name;
		}
		set
		{
			if (state == null)
				Initialize();
			if (value == AnimationName)
				return;
			animationName = value;
			if (string.IsNullOrEmpty(value))
				state.ClearTrack(0);
			else
				state.SetAnimation(0, value, loop);
		}
	}

	/// <summary>Advances the animation by this frame's time and poses the skeleton.</summary>
	public virtual void Update()
	{
		Update(Time.deltaTime);
	}

	public virtual void Update(float deltaTime)
	{
		if (state == null)
			Initialize();
		state.Update(deltaTime * timeScale);
		skeleton.UpdateWorldTransform();
	}
}

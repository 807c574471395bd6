// Stands in for the Spine runtime's posed skeleton and animation state (old spine-csharp,
// namespace Spine): bones with world transforms computed from the setup pose, slots, region
// attachments (quad corners from size, offset, scale and rotation), and an AnimationState whose
// tracks advance their time by Update(delta). Animations are not applied to bones: only which one
// plays and for how long is kept.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class RegionAttachment : Attachment
	{
		public const int X1 = 0, Y1 = 1, X2 = 2, Y2 = 3, X3 = 4, Y3 = 5, X4 = 6, Y4 = 7;

		public float x, y, rotation;
		public float scaleX = 1f, scaleY = 1f;
		public float width, height;

		/// <summary>Corner positions relative to the bone: bottom-left, top-left, top-right,
		/// bottom-right (x, y pairs).</summary>
		public float[] offset = new float[8];

		/// <summary>Texture coordinates of the same corners.</summary>
		public float[] uvs = new float[8];

		public object RendererObject { get; set; }
		public float RegionOffsetX { get; set; }
		public float RegionOffsetY { get; set; }
		public float RegionWidth { get; set; }
		public float RegionHeight { get; set; }
		public float RegionOriginalWidth { get; set; }
		public float RegionOriginalHeight { get; set; }

		public RegionAttachment(string name) : base(name) { }

		/// <summary>Sets the corners' texture coordinates from the region's rectangle; rotate means
		/// the region is stored turned by 90 degrees.</summary>
		public void SetUVs(float u, float v, float u2, float v2, bool rotate)
		{
			if (rotate)
			{
				uvs[X1] = u2; uvs[Y1] = v2;
				uvs[X2] = u; uvs[Y2] = v2;
				uvs[X3] = u; uvs[Y3] = v;
				uvs[X4] = u2; uvs[Y4] = v;
			}
			else
			{
				uvs[X1] = u; uvs[Y1] = v2;
				uvs[X2] = u; uvs[Y2] = v;
				uvs[X3] = u2; uvs[Y3] = v;
				uvs[X4] = u2; uvs[Y4] = v2;
			}
		}

		/// <summary>Recomputes the corners: the width × height quad, centred, less the trimmed
		/// margins (region offset and size against the original size), scaled, rotated and moved
		/// to (x, y).</summary>
		public void UpdateOffset()
		{
			float originalW = RegionOriginalWidth != 0f ? RegionOriginalWidth : width;
			float originalH = RegionOriginalHeight != 0f ? RegionOriginalHeight : height;
			float regionW = RegionWidth != 0f ? RegionWidth : originalW;
			float regionH = RegionHeight != 0f ? RegionHeight : originalH;
			float unitX = originalW != 0f ? width / originalW * scaleX : scaleX;
			float unitY = originalH != 0f ? height / originalH * scaleY : scaleY;

			float left = -width / 2f * scaleX + RegionOffsetX * unitX;
			float bottom = -height / 2f * scaleY + RegionOffsetY * unitY;
			float right = left + regionW * unitX;
			float top = bottom + regionH * unitY;

			double radians = rotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			Corner(X1, left, bottom, cos, sin);
			Corner(X2, left, top, cos, sin);
			Corner(X3, right, top, cos, sin);
			Corner(X4, right, bottom, cos, sin);
		}

		void Corner(int i, float lx, float ly, float cos, float sin)
		{
			offset[i] = lx * cos - ly * sin + x;
			offset[i + 1] = lx * sin + ly * cos + y;
		}
	}

	public class Bone
	{
		public BoneData Data { get; private set; }
		public Bone Parent { get; private set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; }
		public float ScaleY { get; set; }

		/// <summary>The bone's 2D frame in skeleton space, as last computed by
		/// UpdateWorldTransform.</summary>
		public float WorldX { get; private set; }
		public float WorldY { get; private set; }
		public float WorldRotation { get; private set; }
		public float WorldScaleX { get; private set; }
		public float WorldScaleY { get; private set; }
		public float M00 { get; private set; }
		public float M01 { get; private set; }
		public float M10 { get; private set; }
		public float M11 { get; private set; }

		public Bone(BoneData data, Bone parent)
		{
			Data = data;
			Parent = parent;
			SetToSetupPose();
		}

		public void SetToSetupPose()
		{
			X = Data.X;
			Y = Data.Y;
			Rotation = Data.Rotation;
			ScaleX = Data.ScaleX;
			ScaleY = Data.ScaleY;
		}

		/// <summary>World frame = parent's frame applied to the local translation, rotation and
		/// scale (parents are always updated first).</summary>
		public void UpdateWorldTransform()
		{
			if (Parent != null)
			{
				WorldX = X * Parent.M00 + Y * Parent.M01 + Parent.WorldX;
				WorldY = X * Parent.M10 + Y * Parent.M11 + Parent.WorldY;
				WorldScaleX = Parent.WorldScaleX * ScaleX;
				WorldScaleY = Parent.WorldScaleY * ScaleY;
				WorldRotation = Parent.WorldRotation + Rotation;
			}
			else
			{
				WorldX = X;
				WorldY = Y;
				WorldScaleX = ScaleX;
				WorldScaleY = ScaleY;
				WorldRotation = Rotation;
			}
			double radians = WorldRotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			M00 = cos * WorldScaleX;
			M10 = sin * WorldScaleX;
			M01 = -sin * WorldScaleY;
			M11 = cos * WorldScaleY;
		}

		public override string ToString()
		{
			return Data.Name;
		}
	}

	public class Slot
	{
		public SlotData Data { get; private set; }
		public Bone Bone { get; private set; }
		public Attachment Attachment { get; set; }

		public Slot(SlotData data, Bone bone)
		{
			Data = data;
			Bone = bone;
		}

		public override string ToString()
		{
			return Data.Name;
		}
	}

	public class Skeleton
	{
		public SkeletonData Data { get; private set; }
		public List<Bone> Bones { get; private set; }
		public List<Slot> Slots { get; private set; }
		public Skin Skin { get; private set; }

		public Skeleton(SkeletonData data)
		{
			Data = data;
			Bones = new List<Bone>(data.Bones.Count);
			foreach (BoneData bd in data.Bones)
				Bones.Add(new Bone(bd, bd.Parent == null ? null : Bones[data.Bones.IndexOf(bd.Parent)]));
			Slots = new List<Slot>(data.Slots.Count);
			foreach (SlotData sd in data.Slots)
				Slots.Add(new Slot(sd, Bones[data.Bones.IndexOf(sd.BoneData)]));
			Skin = data.DefaultSkin;
			for (int i = 0; i < Slots.Count; i++)
				Slots[i].Attachment = GetAttachment(i, Slots[i].Data.AttachmentName);
			UpdateWorldTransform();
		}

		public void UpdateWorldTransform()
		{
			foreach (Bone b in Bones)
				b.UpdateWorldTransform();
		}

		public Bone FindBone(string name)
		{
			return Bones.Find(b => b.Data.Name == name);
		}

		public Slot FindSlot(string name)
		{
			return Slots.Find(s => s.Data.Name == name);
		}

		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			if (attachmentName == null)
				return null;
			Attachment a = Skin != null ? Skin.GetAttachment(slotIndex, attachmentName) : null;
			if (a == null && Data.DefaultSkin != null && Data.DefaultSkin != Skin)
				a = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
			return a;
		}
	}

	/// <summary>The animation playing on one track and how far it has run.</summary>
	public class TrackEntry
	{
		public Animation Animation { get; internal set; }
		public bool Loop { get; set; }
		/// <summary>Seconds played (keeps growing past EndTime while looping).</summary>
		public float Time { get; set; }
		/// <summary>Length of the animation.</summary>
		public float EndTime { get; set; }
		public float TimeScale { get; set; }

		internal TrackEntry()
		{
			TimeScale = 1f;
		}

		public override string ToString()
		{
			return Animation == null ? "<none>" : Animation.Name;
		}
	}

	public class AnimationState
	{
		readonly SkeletonData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public float TimeScale { get; set; }

		public AnimationState(SkeletonData data)
		{
			this.data = data;
			TimeScale = 1f;
		}

		/// <summary>The entry playing on the track, or null.</summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		/// <summary>Starts the named animation on the track from its beginning. A name the
		/// skeleton lacks (art here is a placeholder) plays as an empty animation of length 0.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = data.FindAnimation(animationName) ?? new Animation(animationName, 0f);
			var entry = new TrackEntry { Animation = animation, Loop = loop, EndTime = animation.Duration };
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			tracks[trackIndex] = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < tracks.Count)
				tracks[trackIndex] = null;
		}

		/// <summary>Advances every track by delta seconds; a track that does not loop stops at its
		/// EndTime.</summary>
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry e = tracks[i];
				if (e == null)
					continue;
				e.Time += delta * e.TimeScale;
				if (!e.Loop && e.Time > e.EndTime && e.EndTime > 0f)
					e.Time = e.EndTime;
			}
		}
	}
}

// Stands in for the Spine runtime's data classes (old spine-csharp, namespace Spine): the setup
// pose of a skeleton (bones, slots, the default skin's region attachments) and its animations'
// lengths, read by SkeletonJson from a Spine JSON export. Nothing is drawn here; these hold state.
using System;
using System.Collections.Generic;
using Prime31;

namespace Spine
{
	/// <summary>
	/// SkeletonJson.ReadSkeletonData decodes the text with Prime31's Json and fills a SkeletonData
	/// in a fixed order: bones, then slots, then skins, then animations. Each bone looks up its
	/// parent among the bones already read, so a parent must come earlier in the array, or a
	/// FormatException is thrown; each slot must likewise name a bone already read. Skin
	/// attachments are keyed by the slot's index in Slots, found by the slot's name. A skin named
	/// "default" becomes DefaultSkin, and an empty one is added when there is none, so DefaultSkin
	/// is never null after reading.
	/// </summary>
	public class BoneData
	{
		public string Name { get; private set; }
		public BoneData Parent { get; private set; }
		public float Length { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; }
		public float ScaleY { get; set; }

		public BoneData(string name, BoneData parent)
		{
			Name = name;
			Parent = parent;
			ScaleX = 1f;
			ScaleY = 1f;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class SlotData
	{
		public string Name { get; private set; }
		public BoneData BoneData { get; private set; }
		/// <summary>The attachment shown in the setup pose (null for none).</summary>
		public string AttachmentName { get; set; }

		public SlotData(string name, BoneData boneData)
		{
			Name = name;
			BoneData = boneData;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public abstract class Attachment
	{
		public string Name { get; private set; }

		protected Attachment(string name)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The attachments of a skin, by slot index and attachment name.</summary>
	public class Skin
	{
		public string Name { get; private set; }
		readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		public Skin(string name)
		{
			Name = name;
		}

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		/// <summary>The attachment, or null.</summary>
		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment a;
			attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name ?? string.Empty), out a);
			return a;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>An animation: only its name and length are kept.</summary>
	public class Animation
	{
		public string Name { get; private set; }
		public float Duration { get; set; }

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class SkeletonData
	{
		public string Name { get; set; }
		public List<BoneData> Bones { get; private set; }
		public List<SlotData> Slots { get; private set; }
		public List<Skin> Skins { get; private set; }
		public Skin DefaultSkin { get; set; }
		public List<Animation> Animations { get; private set; }

		public SkeletonData()
		{
			Bones = new List<BoneData>();
			Slots = new List<SlotData>();
			Skins = new List<Skin>();
			Animations = new List<Animation>();
		}

		public BoneData FindBone(string name)
		{
			return Bones.Find(b => b.Name == name);
		}

		public SlotData FindSlot(string name)
		{
			return Slots.Find(s => s.Name == name);
		}

		public int FindSlotIndex(string name)
		{
			return Slots.FindIndex(s => s.Name == name);
		}

		public Skin FindSkin(string name)
		{
			return Skins.Find(s => s.Name == name);
		}

		public Animation FindAnimation(string name)
		{
			return Animations.Find(a => a.Name == name);
		}
	}

	/// <summary>Reads a Spine JSON export: bones, slots, skins (region attachments) and the length
	/// of each animation (its last keyed time). Empty text gives an empty skeleton with an empty
	/// default skin.</summary>
	public class SkeletonJson
	{
		public float Scale { get; set; }

		public SkeletonJson()
		{
			Scale = 1f;
		}

		public SkeletonData ReadSkeletonData(string json)
		{
			var data = new SkeletonData();
			JsonObject root = string.IsNullOrEmpty(json) ? null : Json.decode(json) as JsonObject;
			if (root == null)
			{
				data.DefaultSkin = new Skin("default");
				data.Skins.Add(data.DefaultSkin);
				return data;
			}

			foreach (JsonObject b in List(root, "bones"))
			{
				BoneData parent = null;
				string parentName = Str(b, "parent", null);
				if (parentName != null)
				{
					parent = data.FindBone(parentName);
					if (parent == null)
						throw new FormatException("Spine JSON: parent bone not found: " + parentName);
				}
				var bone = new BoneData(Str(b, "name", ""), parent)
				{
					Length = Num(b, "length", 0f) * Scale,
					X = Num(b, "x", 0f) * Scale,
					Y = Num(b, "y", 0f) * Scale,
					Rotation = Num(b, "rotation", 0f),
					ScaleX = Num(b, "scaleX", 1f),
					ScaleY = Num(b, "scaleY", 1f),
				};
				data.Bones.Add(bone);
			}

			foreach (JsonObject s in List(root, "slots"))
			{
				string boneName = Str(s, "bone", "");
				BoneData bone = data.FindBone(boneName);
				if (bone == null)
					throw new FormatException("Spine JSON: slot bone not found: " + boneName);
				data.Slots.Add(new SlotData(Str(s, "name", ""), bone) { AttachmentName = Str(s, "attachment", null) });
			}

			var skins = Obj(root, "skins");
			if (skins != null)
			{
				foreach (var skinEntry in skins)
				{
					var skin = new Skin(skinEntry.Key);
					var slots = skinEntry.Value as JsonObject;
					if (slots != null)
					{
						foreach (var slotEntry in slots)
						{
							int slotIndex = data.FindSlotIndex(slotEntry.Key);
							var attachments = slotEntry.Value as JsonObject;
							if (slotIndex < 0 || attachments == null)
								continue;
							foreach (var attEntry in attachments)
							{
								var a = attEntry.Value as JsonObject;
								if (a == null || Str(a, "type", "region") != "region")
									continue;
								var region = new RegionAttachment(attEntry.Key)
								{
									x = Num(a, "x", 0f) * Scale,
									y = Num(a, "y", 0f) * Scale,
									scaleX = Num(a, "scaleX", 1f),
									scaleY = Num(a, "scaleY", 1f),
									rotation = Num(a, "rotation", 0f),
									width = Num(a, "width", 32f) * Scale,
									height = Num(a, "height", 32f) * Scale,
								};
								region.RegionWidth = region.RegionOriginalWidth = region.width;
								region.RegionHeight = region.RegionOriginalHeight = region.height;
								region.UpdateOffset();
								skin.AddAttachment(slotIndex, attEntry.Key, region);
							}
						}
					}
					data.Skins.Add(skin);
					if (skin.Name == "default")
						data.DefaultSkin = skin;
				}
			}
			if (data.DefaultSkin == null)
			{
				data.DefaultSkin = new Skin("default");
				data.Skins.Add(data.DefaultSkin);
			}

			var animations = Obj(root, "animations");
			if (animations != null)
			{
				foreach (var anim in animations)
					data.Animations.Add(new Animation(anim.Key, LastTime(anim.Value)));
			}
			return data;
		}

		/// <summary>The largest "time" value anywhere inside an animation's timelines.</summary>
		static float LastTime(object node)
		{
			float max = 0f;
			var obj = node as JsonObject;
			if (obj != null)
			{
				foreach (var pair in obj)
				{
					if (pair.Key == "time" && (pair.Value is long || pair.Value is double))
						max = Math.Max(max, Convert.ToSingle(pair.Value));
					else
						max = Math.Max(max, LastTime(pair.Value));
				}
			}
			var list = node as JsonArray;
			if (list != null)
			{
				foreach (object item in list)
					max = Math.Max(max, LastTime(item));
			}
			return max;
		}

		static IEnumerable<JsonObject> List(JsonObject o, string key)
		{
			object v;
			var list = o.TryGetValue(key, out v) ? v as JsonArray : null;
			if (list == null)
				yield break;
			foreach (object item in list)
			{
				var io = item as JsonObject;
				if (io != null)
					yield return io;
			}
		}

		static JsonObject Obj(JsonObject o, string key)
		{
			object v;
			return o.TryGetValue(key, out v) ? v as JsonObject : null;
		}

		static string Str(JsonObject o, string key, string def)
		{
			object v;
			return o.TryGetValue(key, out v) && v != null ? v.ToString() : def;
		}

		static float Num(JsonObject o, string key, float def)
		{
			object v;
			return o.TryGetValue(key, out v) && (v is long || v is double) ? Convert.ToSingle(v) : def;
		}
	}
}

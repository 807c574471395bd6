// Namespaces the scripts name only in using lines and use nothing from. Each is declared here
// once, empty, so those using lines resolve. Namespaces whose creation would hide a class
// (Mimenia.SDK.Debug, .Json, .Resources, .Language, .Extensions, .Animation, a global Tapjoy or
// Tutorials) are not declared: their using lines are mended in their files instead.

namespace Mimenia.SDK.Achievements { }
namespace Mimenia.SDK.Animations { }
namespace Mimenia.SDK.Audio { }
namespace Mimenia.SDK.Connection { }
namespace Mimenia.SDK.DEBUG { }
namespace Mimenia.SDK.Data { }
namespace Mimenia.SDK.Effects { }
namespace Mimenia.SDK.Events { }
namespace Mimenia.SDK.Expedition { }
namespace Mimenia.SDK.Extend { }
namespace Mimenia.SDK.Extends { }
namespace Mimenia.SDK.Extras { }
namespace Mimenia.SDK.Game { }
namespace Mimenia.SDK.Gameplay { }
namespace Mimenia.SDK.HelperClasses { }
namespace Mimenia.SDK.Jobs { }
namespace Mimenia.SDK.Leveling { }
namespace Mimenia.SDK.Localization { }
namespace Mimenia.SDK.Locations { }
namespace Mimenia.SDK.Login { }
namespace Mimenia.SDK.Loot { }
namespace Mimenia.SDK.Manager { }
namespace Mimenia.SDK.Maps { }
namespace Mimenia.SDK.Modeling { }
namespace Mimenia.SDK.Navigation { }
namespace Mimenia.SDK.Net { }
namespace Mimenia.SDK.Origins.BaseConcreteImplementations { }
namespace Mimenia.SDK.Plugins.Backup { }
namespace Mimenia.SDK.Purchases { }
namespace Mimenia.SDK.Resource { }
namespace Mimenia.SDK.Sanatorium.Model { }
namespace Mimenia.SDK.Services.Localization { }
namespace Mimenia.SDK.Services.Remote { }
namespace Mimenia.SDK.Skills { }
namespace Mimenia.SDK.WFC { }
namespace Mimenia.SDK.Web { }
namespace Mimenia.SDK.Windows { }
namespace Mimenia.SDK.World { }
namespace Mimenia.SDK.Zones { }

namespace ClickerUtils { }
namespace PathfinderNS { }
namespace Plugins { }
namespace Serialization { }

// Plug-ins the scripts import without using anything from them.
namespace Aarquie.FileManager { }
namespace Bridge { }
namespace DG.Tweening { }
namespace HutongGames.PlayMaker { }
namespace Pathfinding.Serialization.JsonFx { }
namespace TinyJSON_SRL { }
namespace UI.ScrollSlot { }
namespace VelneNix.McDLT { }
namespace WhaleFinance { }

// Engine namespaces named only in using lines: an empty namespace in the stand-in assembly is not
// seen from here.
namespace UnityEngine.Assertions { }
namespace UnityEngine.Networking { }
namespace UnityEngine.SocialPlatforms.Impl { }

using Mimenia.SDK.Entities;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A window opened for particular entities on the map.
    /// </summary>
    public interface ITargetedWindow
    {
        EntityBase[] GetTargets();
    }
}

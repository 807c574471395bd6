using System;

namespace Mimenia.SDK.Entities
{
// Animator state played for an entity state index (ComponentAnimatorSettings.States).
[Serializable]
public struct AnimState
{
    public byte Index;
    public string Name;
}
}

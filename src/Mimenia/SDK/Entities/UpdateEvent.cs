using System;

namespace Mimenia.SDK.Entities
{
// Updates a component asks for through the ComponentUpdate attribute.
[Flags]
public enum UpdateEvent
{
    Noone = 0,
    UpdateFrame = 1,
    UpdateSecond = 2,
    PerSecond = UpdateSecond,
}
}

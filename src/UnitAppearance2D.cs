/// <summary>
/// Plays three-direction sprite animations. The target offset is rotated 226° about Y; a
/// non-negative atan2(z, x) angle in radians sets the flip, and its absolute value picks up below
/// 1.25, side below 2 and down otherwise, so an offset rotated to (0, 0, -1) gives -1.57, unflipped
/// side. The state name joins the enum names, such as walk and _down into walk_down, and CrossFade
/// starts it at once at a random offset, except hit, which starts at zero and replays even when
/// current. OnMove walks, OnStop stays and TurnToPlayer faces down.
/// </summary>
public class UnitAppearance2D : UnitAppearance
{
    public enum direct
    {
        _up = 0,
        _side = 1,
        _down = 2,
    }

    public enum anim
    {
        _default = 0,
        walk = 1,
        hit = 2,
        stay = 3,
    }

    protected anim curAnimation;
    private direct curDirection = direct._down;

    protected override void Awake()
    {
        base.Awake();
        ChangeAnim(anim.stay);
    }

    protected override void CheckAnimDirection(UnityEngine.Vector3 targPosition)
    {
        UnityEngine.Vector3 offset = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0f, 226f, 0f)) *
                                     (targPosition - transform.position);
        float angle = UnityEngine.Mathf.Atan2(offset.z, offset.x);
        Reverted = angle >= 0;
        angle = UnityEngine.Mathf.Abs(angle);
        if (angle < 1.25)
        {
            ChangeAnimDirection(direct._up);
        }
        else if (angle < 2f)
        {
            ChangeAnimDirection(direct._side);
        }
        else
        {
            ChangeAnimDirection(direct._down);
        }
    }

    public void ChangeAnim(anim animId)
    {
        if (animId == curAnimation && animId != anim.hit)
        {
            return;
        }
        curAnimation = animId;

        PlayAnim(curAnimation + curDirection.ToString(), 1, curAnimation != anim.hit);
    }

    public virtual void ChangeAnimDirection(direct dirId)
    {
        if (dirId == curDirection)
        {
            return;
        }
        curDirection = dirId;
        PlayAnim(curAnimation + curDirection.ToString(), 1, curAnimation != anim.hit);
    }

    protected void PlayAnim(string animName, float speed, bool random)
    {
        animator.speed = UnityEngine.Mathf.Lerp(1f, speed, 0.5f);
        animator.CrossFade(animName, 0.0f, 0, random ? UnityEngine.Random.value : 0f);
    }

    public override void OnMove(UnityEngine.Vector3 position, float speed = 1f)
    {
        CheckAnimDirection(position);
        ChangeAnim(anim.walk);
    }

    public override void OnStop()
    {
        ChangeAnim(anim.stay);
    }

    public override void OnDeath()
    {
    }

    public override void OnAttack(UnityEngine.Vector3 position)
    {
    }

    public override void OnPause()
    {
    }

    public override void TurnToPlayer()
    {
        ChangeAnimDirection(direct._down);
    }

    public override void Flash()
    {
    }
}

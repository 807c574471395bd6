using System;

/// <summary>
/// Camera restriction flags read as their own type; the values are GameCamera.Restrictions'.
/// </summary>
[Flags]
public enum restriction
{
	noPopups = (int)GameCamera.Restrictions.NoPopups,
}

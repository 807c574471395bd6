/*
 * Base for version-update packs. A reactor applies a pack when the loaded version is below
 * UpdateTo and the current version is at or above it.
 */
using System;

[Serializable]
public class VCPackBase {
	public GameVersion UpdateTo;
}

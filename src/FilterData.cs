/*
 * Base filter data asset. Init records the owning filter, and Destroy asks that owner to destroy
 * this object.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterData : ScriptableObject {
	public FilterBase Owner;
	public bool IsNew = true;

	public virtual void Init(FilterBase _owner) {
		Owner = _owner;
	}
	public virtual void Destroy() {
		Owner.Destroy(this);
	}
}

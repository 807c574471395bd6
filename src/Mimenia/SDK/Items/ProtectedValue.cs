/*
 * Stores an int as the sum of two serialized fields. Each set splits the value again with a new
 * offset taken from a shared fixed cycle, and every read, operator and int conversion goes through
 * count.
 */
using UnityEngine;

namespace Mimenia.SDK.Items {
	[System.Serializable]
	public struct ProtectedValue {
		[SerializeField] private int Value;
		[SerializeField] private sbyte cnt1;

		public ProtectedValue(int cnt) {
			Value = 0;
			cnt1 = 0;
			count = cnt;
		}

		/// <summary>
		/// Shared by every instance and advanced before each read, so the first offset taken is the
		/// table's second entry.
		/// </summary>
		private static int _randomNum = 0;

		static private sbyte random { 
			get {
				_randomNum = (_randomNum + 1) % _randomValues.Length;
				return _randomValues[_randomNum];
			}
		}
		private static readonly sbyte[] _randomValues = {1, -51, 110, 51, 2, 92, 123, 23, 94, 97,  13, -55, -98, 53, 11, -80, -1, 1, 56, 14, -87, 23};
		
		public int count {
			get {
				return Value + cnt1;
			}
			set {
				// Example: setting 10 when the offset is 2 stores Value 8, and the getter returns
				// 8 + 2 = 10.
				cnt1  = random;
				Value = value - cnt1;
			}
		}

		public void Add(int cnt) 
		{
			count += cnt;
		}

		public void Dec(int cnt)
		{
			count -= cnt;
		}
		
		public static ProtectedValue operator ++(ProtectedValue _value) {
			_value.count++;
			return _value;
		}

		public static ProtectedValue operator --(ProtectedValue _value) {
			_value.count--;
			return _value;
		}

		public static implicit operator int(ProtectedValue _value) { return _value.count; }
		public static implicit operator  ProtectedValue(int _value) { return new ProtectedValue(_value); }

		public override string ToString() {
			return count.ToString();
		}
	}
}

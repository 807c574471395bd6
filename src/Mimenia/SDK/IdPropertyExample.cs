/*
 * On Start, prints the name of the unit entry chosen by id.
 */
using UnityEngine;

namespace Mimenia.SDK
{
	public class IdPropertyExample : MonoBehaviour
	{
		[Id(typeof(UnitDatabase))]
		public int id;

		void Start()
		{
			print(DataManager.units [id].name);
		}
	}

}

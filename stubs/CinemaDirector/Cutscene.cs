// Stands in for Cinema Director's Cutscene (namespace CinemaDirector): its tracks are not played
// here; Play runs its clock for Duration seconds (frame by frame in Update), then the cutscene ends
// and raises CutsceneFinished. Stop ends it at once without that event.
using System;
using UnityEngine;

namespace CinemaDirector
{
	public class CutsceneEventArgs : EventArgs
	{
	}

	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

	public class Cutscene : MonoBehaviour
	{
		/// <summary>Length in seconds.</summary>
		[SerializeField]
		float duration = 30f;

		float runningTime;
		bool playing;

		public event CutsceneHandler CutsceneFinished;

		public float Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		/// <summary>Starts from the beginning (goes on when already playing).</summary>
		public void Play()
		{
			if (!playing)
				runningTime = 0f;
			playing = true;
		}

		public void Stop()
		{
			runningTime = 0f;
			playing = false;
		}

		void Update()
		{
			if (!playing)
				return;
			runningTime += Time.deltaTime;
			if (runningTime < duration)
				return;
			playing = false;
			CutsceneHandler handler = CutsceneFinished;
			if (handler != null)
				handler(this, new CutsceneEventArgs());
		}
	}
}

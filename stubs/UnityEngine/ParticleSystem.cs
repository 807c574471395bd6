// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: no particles are simulated, but the
// system keeps Unity's timing in game time: it emits for `duration` (or until Stop when looping) and
// stays alive until its last particles' lifetime has run out.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop;
		public float startLifetime = 5f;
		public bool enableEmission = true;

		private bool m_Playing;
		private float m_PlayStart, m_EmitEnd = float.NegativeInfinity;

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		// Emission ends after one duration unless looping; the end is recorded as the last emit time.
		private void Refresh()
		{
			if (m_Playing && !loop && Time.time >= m_PlayStart + duration)
			{
				m_Playing = false;
				m_EmitEnd = m_PlayStart + duration;
			}
		}

		public bool isPlaying { get { Refresh(); return m_Playing; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.Refresh();
				if (ps.m_Playing) continue;
				ps.m_Playing = true;
				ps.m_PlayStart = Time.time;
			}
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.Refresh();
				if (!ps.m_Playing) continue;
				ps.m_Playing = false;
				ps.m_EmitEnd = Time.time;
			}
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.Refresh();
				ps.m_EmitEnd = float.NegativeInfinity;
			}
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.Refresh();
				if (ps.m_Playing || Time.time < ps.m_EmitEnd + ps.startLifetime) return true;
			}
			return false;
		}
	}

	public class ParticleSystemRenderer : Renderer { }
}

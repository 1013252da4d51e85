using UnityEngine;

namespace PMod.Gameplay {
	class PModGameplay : SingletonMonoBehaviour<PModGameplay> {
		private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

		private int physicsTicks;
		private Vector3? lastPosition;
		private Vector3 observedVelocity;

		public PModGameplay() {
			// Above DebugValues' 50, so that it reads this tick's figures.
			eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, GetType() + "", 100, OnGamePhysicsTick);
		}

		/// <summary>
		/// How far gWork.katamariPosition moved over the last physics tick; zero on the first tick.
		/// </summary>
		public Vector3 CurrentObservedVelocity() {
			return observedVelocity;
		}

		/// <summary>
		/// A snapshot; both frame counts count physics ticks.
		/// </summary>
		public Score.GameTime CurrentGameTime() {
			return new Score.GameTime(physicsTicks, physicsTicks);
		}

		private void OnGamePhysicsTick() {
			physicsTicks++;
			observedVelocity = gWork.katamariPosition - (lastPosition ?? gWork.katamariPosition);
			lastPosition = gWork.katamariPosition;
		}
	}
}

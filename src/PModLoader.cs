namespace PMod {
	public static class PModLoader {
		/// <summary>
		/// The call that the game's mod loader makes: the mod's parts listen on the EventBus from here on.
		/// </summary>
		public static void Load() {
			_ = SingletonMonoBehaviour<Gameplay.PModGameplay>.Instance;
			_ = SingletonMonoBehaviour<Debug.DebugValues>.Instance;
			_ = SingletonMonoBehaviour<Debug.DebugOverlay>.Instance;
		}
	}
}

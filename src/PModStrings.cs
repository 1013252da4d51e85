namespace PMod {
	class PModStrings : SingletonMonoBehaviour<PModStrings> {
		/// <summary>
		/// Rich-text colour tags: AddColor("black", "speed:") gives "&lt;color=black&gt;speed:&lt;/color&gt;".
		/// </summary>
		public static string AddColor(string color, string text) {
			return $"<color={color}>{text}</color>";
		}
	}
}

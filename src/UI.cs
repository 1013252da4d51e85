using System;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.UI {
	class UIHelper : SingletonMonoBehaviour<UIHelper> {
		/// <summary>
		/// The game's HUD.
		/// </summary>
		private Canvas HUD() {
			return SingletonMonoBehaviour<Canvas>.Instance;
		}

		public Text CreateHUDText() {
			var text = new Text();
			HUD().texts.Add(text);
			return text;
		}

		public Rect GetHUDBoundaryRect() {
			return HUD().pixelRect;
		}

		/// <summary>
		/// A point given as fractions of the HUD's width and height.
		/// </summary>
		public Vector2 GetHUDPosition(float x, float y) {
			var rect = GetHUDBoundaryRect();
			return new Vector2(rect.x + x * rect.width, rect.y + y * rect.height);
		}
	}

	/// <summary>
	/// A grid of HUD texts styled like the template. Cells are kept row by row, so entry i goes to
	/// row i / columns and column i % columns.
	/// </summary>
	class TextTable {
		private int columns;
		private Text[] cells;

		public TextTable(Vector2 position, Text template, int rows, int columns, float gap, float columnWidth) {
			this.columns = columns;
			this.cells = new Text[rows * columns];
			var ui = SingletonMonoBehaviour<UIHelper>.Instance;
			for (int i = 0; i < cells.Length; i++) {
				cells[i] = ui.CreateHUDText();
				cells[i].fontSize = template.fontSize;
				cells[i].fontStyle = template.fontStyle;
				cells[i].alignment = template.alignment;
				cells[i].position = new Vector2(position.x + i % columns * (columnWidth + gap),
					position.y - i / columns * (template.fontSize + gap));
			}
		}

		public void SetVisibility(bool visible) {
			foreach (var cell in cells) {
				cell.enabled = visible;
			}
		}

		public void ForEachInColumn(int column, Action<Text> action) {
			for (int i = column; i < cells.Length; i += columns) {
				action(cells[i]);
			}
		}

		/// <summary>
		/// Cells past the last entry are cleared.
		/// </summary>
		public void SetEntryValues(string[] entries) {
			for (int i = 0; i < cells.Length; i++) {
				cells[i].text = i < entries.Length ? entries[i] : "";
			}
		}
	}
}

namespace PMod {
	static class RectExtensions {
		public static Vector2 GetDimensions(this Rect rect) {
			return new Vector2(rect.width, rect.height);
		}
	}
}

/*
 * Collects katamari and input readings once per physics tick and shows a chosen set of them as a
 * two-column HUD table of labels and values, with an option to append the raw values to a log
 * file. DebugOverlay turns value sets on and off in a fixed cycle. DebugValues refreshes a keyed
 * store that the overlay's getters read. SpeedCalc keeps a sliding window of recent positions to
 * measure how fast the katamari closes on a target point, and the dumpers write game tables to
 * tab-separated files.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace PMod.Debug {
	class DebugOverlay : SingletonMonoBehaviour<DebugOverlay> {
		private static string DEBUG_OVERLAY_LOG_PATH = "debug-overlay.log";
		/// <summary>
		/// These statics read each singleton's Instance once, when the class is first initialised,
		/// so they keep whatever instance existed at that moment.
		/// </summary>
		private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		private static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
		private static PMod.UI.UIHelper ui = SingletonMonoBehaviour<PMod.UI.UIHelper>.Instance;
		private static DebugValues debugValues = SingletonMonoBehaviour<DebugValues>.Instance;

		private const int MAX_TABLE_ROWS = 16;

		/// <summary>
		/// Index into valuesTagOrder. Zero is NONE, which matches the null shownValues set in the
		/// constructor, so the table starts hidden.
		/// </summary>
		private int shownValuesTagIndex;
		private OverlayValue[] shownValues;
		private bool shouldLog;
		private PMod.UI.TextTable textTable;
		private string[] entries;
		private VALUES_TAG[] valuesTagOrder;
		private Dictionary<VALUES_TAG, OverlayValue[]> valuesMap;

		public DebugOverlay() {
			this.shownValuesTagIndex = 0;
			this.shownValues = null;
			this.shouldLog = false;
			this.textTable = null;
			this.valuesTagOrder = releaseValuesTagOrder;
			this.valuesMap = new Dictionary<VALUES_TAG, OverlayValue[]> {
				{ VALUES_TAG.NONE, null },
				{ VALUES_TAG.SHORT, DebugOverlay.shortValues },
				{ VALUES_TAG.SPEED, DebugOverlay.speedValues },
				{ VALUES_TAG.FULL, DebugOverlay.fullValues },
				{ VALUES_TAG.TESTING, DebugOverlay.testingValues },
			};

			// The type name is used as the subscription handle, so each class registers under its
			// own name.
			var handle = GetType() + "";
			eventBus.On(VOID_EVENT.GAME_HUD_START, handle, 0, OnGameHUDStart);
			eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, handle, -1, AfterPhysicsTick);
		}

		/// <summary>
		/// Cycles through valuesTagOrder and wraps to the start. With five tags the index goes 4 to
		/// 5, then back to 0 (NONE), which hides the table.
		/// </summary>
		public void AdvanceValueSet() {
			shownValuesTagIndex++;
			if (shownValuesTagIndex == valuesTagOrder.Length) {
				shownValuesTagIndex = 0;
			}

			shownValues = valuesMap[valuesTagOrder[shownValuesTagIndex]];
			SyncShownTable();
		}

		/// <summary>
		/// Before the HUD has started, textTable is null and this returns early. A set chosen
		/// earlier is applied later, when OnGameHUDStart calls this method.
		/// </summary>
		private void SyncShownTable() {
			if (textTable == null) {
				return;
			}

			if (shownValues == null) {
				textTable.SetVisibility(false);
				return;
			}

			// Entries are rebuilt before rendering because a new set can have a different length
			// and different labels. RenderEntries assumes entries already matches shownValues.
			InitEntries();
			RenderEntries();
			textTable.SetEntryValues(entries);
			textTable.SetVisibility(true);
		}

		private void OnGameHUDStart() {
			InitTable();
			SyncShownTable();
		}

		private void InitTable() {
			var text = ui.CreateHUDText();
			text.fontSize = 35;
			text.fontStyle = FontStyle.BoldAndItalic;
			// Each column is 8% of the HUD boundary width.
			float columnWidth = ui.GetHUDBoundaryRect().GetDimensions().x * 0.08f;
			var position = ui.GetHUDPosition(-0.05f, 0.55f);
			this.textTable = new PMod.UI.TextTable(position, text, MAX_TABLE_ROWS, 2, 2, columnWidth);

			// Labels are right-aligned and values left-aligned, so each pair meets at the boundary
			// between the columns.
			textTable.ForEachInColumn(0, t => {
				t.alignment = TextAnchor.UpperRight;
			});
			textTable.ForEachInColumn(1, t => {
				t.alignment = TextAnchor.UpperLeft;
			});
		}

		private void InitEntries() {
			if (shownValues == null) {
				return;
			}
			// Entries interleave label and value: even indices fill column 0 and odd indices fill
			// column 1. A set's rows must fit MAX_TABLE_ROWS; fullValues uses 14 of 16.
			entries = new string[shownValues.Length * 2];

			for (int i = 0; i < shownValues.Length; i++) {
				entries[i * 2] = FormatLabel(shownValues[i].label);
				// Value slots stay null until RenderEntries fills them. The odd slots are the only
				// ones rewritten after this.
				entries[i * 2 + 1] = null;
			}
		}

		/// <summary>
		/// Runs on every physics tick. Only the value column is re-rendered because the labels do
		/// not change while a set is shown. The log record holds the raw values, not the coloured
		/// display strings.
		/// </summary>
		private void AfterPhysicsTick() {
			if (textTable == null || shownValues == null) {
				return;
			}

			RenderEntries();
			textTable.SetEntryValues(entries);

			if (shouldLog) {
				DebugUtil.AppendRecord(DEBUG_OVERLAY_LOG_PATH,
					shownValues.Select(v => v.GetValue()).ToArray());
			}
		}

		private void RenderEntries() {
			for (int i = 0; i < shownValues.Length; i++) {
				entries[i * 2 + 1] = FormatValue(shownValues[i].GetValue());
			}
		}

		private abstract class OverlayValue {
			public string label;

			public abstract object GetValue();
		}

		/// <summary>
		/// Any exception from the selector is swallowed and shows as "null", with nothing logged.
		/// </summary>
		private class GWorkOverlayValue : OverlayValue {
			private Func<GlobalWork, object> getValue;
			private GlobalWork gWork = DebugOverlay.gWork;

			public GWorkOverlayValue(string label, Func<GlobalWork, object> getValue) {
				this.label = label;
				this.getValue = getValue;
			}

			public override object GetValue() {
				try {
					return getValue.Invoke(gWork);
				}
				catch {
					return null;
				}
			}
		}

		private class DebugOverlayValue : OverlayValue {
			private Func<DebugValues, object> getValue;
			private DebugValues debugValues = DebugOverlay.debugValues;

			public DebugOverlayValue(string label, Func<DebugValues, object> getValue) {
				this.label = label;
				this.getValue = getValue;
			}

			/// <summary>
			/// A key that has not been stored yet gives null from DebugValues.GetValue. Unboxing
			/// that into Vector3 or float throws, and the exception is logged here and displayed as
			/// "null".
			/// </summary>
			public override object GetValue() {
				try {
					return getValue.Invoke(debugValues);
				}
				catch (Exception e) {
					DebugUtil.DebugLog(e + "");
					return null;
				}
			}
		}

		/// <summary>
		/// Horizontal speed only: the y component is left out. For example, (3, 7, 4) gives 5.
		/// </summary>
		private static float LengthXZ(Vector3 v) {
			return (float) Math.Sqrt(v.x * v.x + v.z * v.z);
		}

		private static readonly OverlayValue[] shortValues = new OverlayValue[] {
			new DebugOverlayValue("speed",  v => v.GetObservedVelocity().magnitude ),
		};

		/// <summary>
		/// The ratio rows use float division, so a zero internal speed gives Infinity or NaN
		/// instead of an exception.
		/// </summary>
		private static readonly OverlayValue[] speedValues = new OverlayValue[] {
			new DebugOverlayValue("real speed",  v => v.GetObservedVelocity().magnitude ),
			new DebugOverlayValue("kat speed",  v => v.GetVelocity().magnitude ),
			new DebugOverlayValue("real/kat",  v => v.GetObservedVelocity().magnitude / v.GetVelocity().magnitude ),
			new DebugOverlayValue("real xz",  v => LengthXZ(v.GetObservedVelocity()) ),
			new DebugOverlayValue("kat xz",  v => LengthXZ(v.GetVelocity()) ),
			new DebugOverlayValue("real/kat xz",  v => LengthXZ(v.GetObservedVelocity()) / LengthXZ(v.GetVelocity()) ),
		};

		/// <summary>
		/// The stage id row shows the playMission value as text, followed by its integer value in
		/// parentheses.
		/// </summary>
		private static readonly OverlayValue[] fullValues = new OverlayValue[] {
			new GWorkOverlayValue("stage id",  g => $"{g.playMission} ({(int)g.playMission})" ),
			new DebugOverlayValue("diam",  v => v.GetDiamCm() ),

			new DebugOverlayValue("pos x",  v => v.GetPosition().x ),
			new DebugOverlayValue("pos z",  v => v.GetPosition().z ),
			new DebugOverlayValue("pos y",  v => v.GetPosition().y ),
			new DebugOverlayValue("real speed",  v => v.GetObservedVelocity().magnitude ),
			new DebugOverlayValue("kat speed",  v => v.GetVelocity().magnitude ),
			new DebugOverlayValue("real xz",  v => LengthXZ(v.GetObservedVelocity()) ),
			new DebugOverlayValue("kat xz",  v => LengthXZ(v.GetVelocity()) ),
			new DebugOverlayValue("ls x",  v => v.GetAnalogInput().lsX),
			new DebugOverlayValue("ls y",  v => v.GetAnalogInput().lsY),
			new DebugOverlayValue("rs x",  v => v.GetAnalogInput().rsX),
			new DebugOverlayValue("rs y",  v => v.GetAnalogInput().rsY),
			new DebugOverlayValue("matrix",  v => v.GetKatamariMatrix()),
		};

		/// <summary>
		/// PLAYER_SW_CHANGE exists only after UpdatePlayerValues has run. Until then the dictionary
		/// indexer throws, and the row shows "null".
		/// </summary>
		private static readonly OverlayValue[] testingValues = new OverlayValue[] {
			new DebugOverlayValue("Player.u8SwChange",  v => v.values[DEBUG_VALUE.PLAYER_SW_CHANGE] ),
		};

		private static string FormatLabel(string label) {
			return PModStrings.AddColor("black", $"{label}:");
		}

		private static string FormatValue(object value) {
			return PModStrings.AddColor("black", value == null ? "null" : PreformatNonnullValue(value));
		}
		
		/// <summary>
		/// Floats smaller in magnitude than 1e-6 are shown as 0 and all other floats are rounded to
		/// two places, so 3.14159 shows as 3.14. A Vector3 gets five decimals, and a float[] is
		/// joined with commas.
		/// </summary>
		private static string PreformatNonnullValue(object obj) {
			if (obj.GetType() == typeof(float)) {
				float f = (float)obj;
				obj = Math.Abs(f) < 0.000001 ? 0 : Math.Round(f, 2);
			} else if (obj.GetType() == typeof(Vector3)) {
				obj = ((Vector3)obj).ToString("F5");
			} else if (obj.GetType() == typeof(float[])) {
				var arr = (float[])obj;
				obj = string.Join(",", arr.Select(f => f.ToString()).ToArray());
			}
			return $"{obj}";
		}

		private static VALUES_TAG[] releaseValuesTagOrder = new VALUES_TAG[] { VALUES_TAG.NONE, VALUES_TAG.SHORT, VALUES_TAG.SPEED, VALUES_TAG.FULL, VALUES_TAG.TESTING };

		private static VALUES_TAG[] debugValuesTagOrder = new VALUES_TAG[] { VALUES_TAG.NONE, VALUES_TAG.SHORT, VALUES_TAG.SPEED, VALUES_TAG.FULL, VALUES_TAG.TESTING };
	}

	/// <summary>
	/// A keyed store of the latest readings, refreshed on the physics tick event. Every getter
	/// reads from the values dictionary.
	/// </summary>
	class DebugValues : SingletonMonoBehaviour<DebugValues> {
		private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
		private PMod.Gameplay.PModGameplay gameplay = SingletonMonoBehaviour<PMod.Gameplay.PModGameplay>.Instance;

		public Dictionary<DEBUG_VALUE, object> values = new Dictionary<DEBUG_VALUE, object>();

		/// <summary>
		/// The window is trimmed by the igtFrames difference between the oldest and newest states.
		/// </summary>
		private SpeedCalc targetSpeedCalc = new SpeedCalc(60); // 60 frames = 1 second

		public DebugValues() {
			var handle = GetType() + "";
			eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, handle, 50, OnGamePhysicsTick);
			eventBus.On(GAME_INPUT_EVENT.GAME_SET_STICK_STATE, handle, 50, (Action<AnalogInput>) OnGameSetStickState);

			// These keys are seeded so their getters can unbox a value before the first tick. The
			// matrix array is allocated once here and filled in place on every tick.
			values[DEBUG_VALUE.INTERNAL_VELOCITY] = new Vector3();
			values[DEBUG_VALUE.TARGET_POSITION] = new Vector3();
			values[DEBUG_VALUE.KATAMARI_MATRIX] = new float[9];
		}

		/// <summary>
		/// Returns null for a missing key. The Vector3 and float getters that cast this result
		/// throw in that case, while GetDiamCm and GetVolume fall back to 0f.
		/// </summary>
		public object GetValue(DEBUG_VALUE key) {
			return values.ContainsKey(key) ? values[key] : null;
		}

		public float GetDiamCm() {
			return (float)(values.ContainsKey(DEBUG_VALUE.DIAM_CM) ? values[DEBUG_VALUE.DIAM_CM] : 0f);
		}

		public float GetVolume() {
			return (float)(values.ContainsKey(DEBUG_VALUE.VOLUME) ? values[DEBUG_VALUE.VOLUME] : 0f);
		}

		public Vector3 GetPosition() {
			return (Vector3)GetValue(DEBUG_VALUE.POSITION);
		}

		public Vector3 GetVelocity() {
			return (Vector3)GetValue(DEBUG_VALUE.INTERNAL_VELOCITY);
		}

		public Vector3 GetObservedVelocity() {
			return (Vector3)GetValue(DEBUG_VALUE.VELOCITY);
		}

		public AnalogInput GetAnalogInput() {
			return (AnalogInput)GetValue(DEBUG_VALUE.ANALOG_INPUT);
		}

		public Vector3 GetTargetPosition() {
			return (Vector3)GetValue(DEBUG_VALUE.TARGET_POSITION);
		}

		public float GetSpeedTowardsTarget() {
			return (float)GetValue(DEBUG_VALUE.SPEED_TOWARDS_TARGET);
		}

		public float GetAvgSpeedTowardsTarget() {
			return (float)GetValue(DEBUG_VALUE.AVG_SPEED_TOWARDS_TARGET);
		}

		public float[] GetKatamariMatrix() {
			return (float[])GetValue(DEBUG_VALUE.KATAMARI_MATRIX);
		}

		/// <summary>
		/// Fixes the current position as the target, so later speed readings measure movement
		/// towards this point.
		/// </summary>
		public void TargetCurrentPosition() {
			SetTargetPosition(GetPosition());
		}

		private void SetTargetPosition(Vector3 position) {
			values[DEBUG_VALUE.TARGET_POSITION] = position;
		}

		void OnGamePhysicsTick() {
			values[DEBUG_VALUE.DIAM_CM] = gWork.katamariDiameter[0];
			values[DEBUG_VALUE.VOLUME] = gWork.katamariVolume[0];
			values[DEBUG_VALUE.POSITION] = gWork.katamariPosition;
			Vector3 v;
			// Each component is assigned through an out parameter, and together these fully
			// initialise v.
			SimulationNativeMethods.GetSpeed(0, out v.x, out v.y, out v.z);
			values[DEBUG_VALUE.INTERNAL_VELOCITY] = v;
			values[DEBUG_VALUE.VELOCITY] = gameplay.CurrentObservedVelocity();

			// The array is filled in place, so the "matrix" overlay row, which reads the same
			// array object, always sees the latest values.
			float[] matrix = (float[])values[DEBUG_VALUE.KATAMARI_MATRIX];
			SimulationNativeMethods.GetKatamariMatrix(0,
				out matrix[0], out matrix[1], out matrix[2],
				out matrix[3], out matrix[4], out matrix[5],
				out matrix[6], out matrix[7], out matrix[8]);

			// This must come after the position and velocity writes above so that the state holds
			// this tick's readings. The target speeds are computed from the window that includes
			// it.
			var state = new KatamariState(GetPosition(), GetVelocity(), gameplay.CurrentGameTime());
			this.targetSpeedCalc.RecordState(state);

			values[DEBUG_VALUE.SPEED_TOWARDS_TARGET] = this.targetSpeedCalc.SpeedTowardsTarget(GetTargetPosition());
			values[DEBUG_VALUE.AVG_SPEED_TOWARDS_TARGET] = this.targetSpeedCalc.AvgSpeedTowardsTarget(GetTargetPosition());
		}

		void OnGameSetStickState(AnalogInput gameInput) {
			values[DEBUG_VALUE.ANALOG_INPUT] = gameInput;
		}

		public void UpdatePlayerValues(int u8SwChange) {
			values[DEBUG_VALUE.PLAYER_SW_CHANGE] = u8SwChange;
		}
	}

	/// <summary>
	/// Holds one stick-state reading. OnGameSetStickState stores the object as the ANALOG_INPUT
	/// value.
	/// </summary>
	public class AnalogInput {
		public float lsX;
		public float lsY;
		public float rsX;
		public float rsY;
		public bool l3;
		public bool r3;
		public bool l3Press;
		public bool r3Press;

		public AnalogInput(float lsX, float lsY, float rsX, float rsY, bool l3, bool r3, bool l3Press, bool r3Press) {
			this.lsX = lsX;
			this.lsY = lsY;
			this.rsX = rsX;
			this.rsY = rsY;
			this.l3 = l3;
			this.r3 = r3;
			this.l3Press = l3Press;
			this.r3Press = r3Press;
		}
	}

	static class DebugUtil {
		public static string DEBUG_LOG_PATH = "debug.log";

		/// <summary>
		/// Every call opens the file in append mode, writes, and closes it, so nothing is kept open
		/// between calls.
		/// </summary>
		public static void Log(string filePath, string str) {
			var writer = new System.IO.StreamWriter(filePath, true);
			writer.Write(str);
			writer.Close();
		}

		/// <summary>
		/// One record a line, fields separated by tabs, since a field can hold commas.
		/// </summary>
		public static void AppendRecord(string filePath, object[] fields) {
			Log(filePath, string.Join("\t", fields) + "\n");
		}

		public static void TempDebugLog(string line) {
			Log(DEBUG_LOG_PATH, line + "\n");
		}

		public static void DebugLog(string line) {
			Log(DEBUG_LOG_PATH, line + "\n");
		}

		/// <summary>
		/// Runs f and logs any exception instead of letting it propagate, so the caller goes on as
		/// if f had succeeded.
		/// </summary>
		public static void TempExceptionLog(Action f) {
			try {
				f();
			}
			catch (Exception e) {
				TempDebugLog(e + "\n");
			}
		}
	}

	class ObjectDataDumper : SingletonMonoBehaviour<ObjectDataDumper> {
		public GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		public PModStrings strings = SingletonMonoBehaviour<PModStrings>.Instance;

		/// <summary>
		/// Appends a header row, then one row per monoName entry. Each call appends another header
		/// and a full set of rows to the same file.
		/// </summary>
		public void Dump() {
			DebugUtil.AppendRecord("object-data-dump.log", ObjectRecordFields());

			for(int i = 0; i < gWork.monoName.list.Count; i++) {
				DebugUtil.AppendRecord("object-data-dump.log", ObjectRecord(i));
			}
		}

		public string[] ObjectRecordFields() {
			return new string[] { "MONO_ID", "TEXT_ID1", "TEXT_ID2", "CATEGORY_ID", "SIZE",
				"SPOT_ID", "RARE", "UNIT_ID", "ANIM_NAME", "IGNORE_HOLE", "SIZE_ID", "ATTACH_PATCH" };
		}

		public string[] ObjectRecord(int idx) {
			var p = gWork.monoName.list[idx];
			// ANIM_NAME entries are joined with commas, which cannot be confused with the tab
			// field separator.
			return new string[] { p.MONO_ID, p.TEXT_ID1, p.TEXT_ID2, p.CATEGORY_ID, p.SIZE,
				p.SPOT_ID, p.RARE.ToString(), p.UNIT_ID, string.Join(",", p.ANIM_NAME), p.IGNORE_HOLE.ToString(), p.SIZE_ID, p.ATTACH_PATCH.ToString() };
		}
	}

	class PlacementDumper : SingletonMonoBehaviour<PlacementDumper> {
		private const string OUT_PATH = "placement-dump.log";
		private const int INT_FIELDS = 22;

		private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

		/// <summary>
		/// Reads INT_FIELDS integers for one placement index by asking the native side for each
		/// field position in turn.
		/// </summary>
		public int[] DumpInts(int monoControlIndex) {
			int[] dump = new int[INT_FIELDS];
			for (int i = 0; i < INT_FIELDS; i++) {
				dump[i] = SimulationNativeMethods.MonoGetPlacementData(monoControlIndex, i);
			}
			return dump;
		}

		public void LogPlacementData() {
			// A single array is reused for every row. Each row is written out by AppendRecord
			// before the next iteration overwrites it.
			object[] fields = new object[2 + INT_FIELDS];
			// Each listProp index is also used as the control index passed to DumpInts.
			for (int i = 0; i < gWork.listProp.Length; i++) {
				fields[0] = i;
				fields[1] = gWork.playMission;
				DumpInts(i).CopyTo(fields, 2);
				DebugUtil.AppendRecord(PlacementDumper.OUT_PATH, fields);
			}
		}
	}

	public class KatamariState {
		public Vector3 position;
		public Vector3 velocity;
		public Score.GameTime time;

		public KatamariState(Vector3 position, Vector3 velocity, Score.GameTime time) {
			this.position = position;
			this.velocity = velocity;
			this.time = time;
		}
	}

	/// <summary>
	/// Keeps a time-ordered list of states, with the oldest first and newest last, trimmed to a
	/// maximum igtFrames span.
	/// </summary>
	public class SpeedCalc {
		private int maxSnapshotFrames;
		private LinkedList<KatamariState> states;
		private DebugValues debugValues = SingletonMonoBehaviour<DebugValues>.Instance;

		public SpeedCalc(int maxSnapshotFrames) {
			this.maxSnapshotFrames = maxSnapshotFrames;
			Reset();
		}

		/// <summary>
		/// A non-positive window turns purging off, so the list keeps every recorded state.
		/// </summary>
		public SpeedCalc() : this(-1) {
		}

		public void Reset() {
			states = new LinkedList<KatamariState>();
		}

		public void RecordState(KatamariState state) {
			states.AddLast(state);
			PurgeOldStates();
		}

		/// <summary>
		/// LinkedList.First is null on an empty list, so this throws unless a state has been
		/// recorded.
		/// </summary>
		public KatamariState Oldest() {
			return states.First.Value;
		}

		public KatamariState Newest() {
			return states.Last.Value;
		}

		/// <summary>
		/// The span is measured in igtFrames, while the speeds below divide by
		/// katamariControlFrames.
		/// </summary>
		public int SnapshotDuration() {
			return Newest().time.igtFrames - Oldest().time.igtFrames;
		}

		public float SpeedTowardsTarget(Vector3 target) {
			// The newest state is passed as start and the previous one as end. With the previous
			// state at distance 10 and frame 100, and the newest at distance 8 and frame 101, the
			// result is (8-10)/(100-101) = 2. The value is positive while approaching the target.
			return states.Count < 2 ? 0 : SpeedTowardsTarget(target, states.Last.Value, states.Last.Previous.Value);
		}

		public float AvgSpeedTowardsTarget(Vector3 target) {
			// Compares the newest state with the oldest one in the window, which gives an average
			// closing speed over up to the window span.
			return states.Count < 2 ? 0 : SpeedTowardsTarget(target, states.Last.Value, states.First.Value);
		}

		private void PurgeOldStates() {
			if (maxSnapshotFrames <= 0) {
				return;
			}

			// With a window of 60, an oldest state at igtFrames 0 and a newest at 61, the span is
			// 61, so the oldest is removed. The new state is never removed because its own span is
			// 0.
			while (SnapshotDuration() > maxSnapshotFrames) {
				states.RemoveFirst();
			}
		}

		private float SpeedTowardsTarget(Vector3 target, KatamariState start, KatamariState end) {
			if (start == null || end == null) {
				return 0;
			}

			int framesElapsed = end.time.katamariControlFrames - start.time.katamariControlFrames;
			float startDistance = (target - start.position).magnitude;
			float endDistance = (target - end.position).magnitude;
			// The int is converted to float for this division, so two states with the same control
			// frame give Infinity or NaN, not an exception.
			return (startDistance - endDistance) / framesElapsed;
		}
	}
}

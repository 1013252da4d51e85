/*
 * Drives the mod as the game does, through the EventBus and GlobalWork, and checks the HUD texts,
 * the DebugValues and SpeedCalc results, and the log files. Shown reads the Canvas texts that are
 * enabled and non-empty. ShownValue takes the text right after a label, because each table row
 * holds a label cell followed by its value cell. TickAt sets the position before it emits the
 * tick, so PModGameplay measures that move.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using PMod;
using PMod.Debug;
using PMod.Score;
using Xunit;

// The mod's singletons are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the mod as the game does, on a new HUD and overlay, in a folder of its own for
/// the logs. The game's state and DebugValues carry over, so each test sets what it reads.
/// </summary>
public class DebugTests {
	private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
	private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
	private DebugOverlay overlay;
	private DebugValues debugValues;

	public DebugTests() {
		// The relative log paths land in this new folder, so debug.log lines appended by earlier
		// tests don't show here.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		// With both dropped, Load's Instance calls build a new overlay, whose texts go on a new,
		// empty HUD.
		SingletonMonoBehaviour<DebugOverlay>.DestroyInstance();
		SingletonMonoBehaviour<Canvas>.DestroyInstance();
		PModLoader.Load();
		overlay = SingletonMonoBehaviour<DebugOverlay>.Instance;
		debugValues = SingletonMonoBehaviour<DebugValues>.Instance;
	}

	private string[] Shown() {
		return SingletonMonoBehaviour<Canvas>.Instance.texts.Where(t => t.enabled && !string.IsNullOrEmpty(t.text))
			.Select(t => t.text).ToArray();
	}

	private string ShownValue(string label) {
		var shown = Shown();
		return shown[Array.IndexOf(shown, $"<color=black>{label}:</color>") + 1];
	}

	private void TickAt(Vector3 position) {
		gWork.katamariPosition = position;
		eventBus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);
	}

	private void Advance(int times) {
		for (int i = 0; i < times; i++) {
			overlay.AdvanceValueSet();
		}
	}

	[Fact]
	public void ValueSetIsStoredBeforeTheHUDStartsAndCyclesBackToNone() {
		// Before the HUD starts nothing is shown, but the set reached is kept. Two advances reach
		// the speed set, which appears once the HUD starts.
		Advance(2);
		Assert.Empty(Shown());

		eventBus.Emit(VOID_EVENT.GAME_HUD_START);
		Assert.Equal(new[] { "real speed", "kat speed", "real/kat", "real xz", "kat xz", "real/kat xz" }
			.Select(l => $"<color=black>{l}:</color>"), Shown().Where((t, i) => i % 2 == 0));
		// Odd-indexed texts are the value cells, which are right-aligned.
		Assert.All(SingletonMonoBehaviour<Canvas>.Instance.texts.Skip(1).Where((t, i) => i % 2 == 0),
			t => Assert.Equal(TextAnchor.UpperRight, t.alignment));

		// Two more advances reach the testing set, and one after that reaches NONE, which hides
		// everything.
		Advance(2);
		Assert.Equal("<color=black>Player.u8SwChange:</color>", Shown()[0]);
		Advance(1);
		Assert.Empty(Shown());
	}

	[Fact]
	public void TickShowsTheShownSetsValuesInTheTable() {
		eventBus.Emit(VOID_EVENT.GAME_HUD_START);
		Advance(2);
		SimulationNativeMethods.speed[0] = new Vector3(0, 2, 0);
		// The move from (1,1,1) to (4,1,5) is (3,0,4), of length 5. The native speed (0,2,0) has
		// length 2, and 5 / 2 gives 2.5.
		TickAt(new Vector3(1, 1, 1));
		TickAt(new Vector3(4, 1, 5));

		Assert.Equal("<color=black>5</color>", ShownValue("real speed"));
		Assert.Equal("<color=black>2</color>", ShownValue("kat speed"));
		Assert.Equal("<color=black>2.5</color>", ShownValue("real/kat"));
	}

	[Fact]
	public void TickAndStickStateFillTheFullSet() {
		eventBus.Emit(VOID_EVENT.GAME_HUD_START);
		Advance(3);
		gWork.katamariDiameter[0] = 42.5f;
		SimulationNativeMethods.speed[0] = new Vector3(3, 0, 4);
		SimulationNativeMethods.katamariMatrix[0] = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		eventBus.Emit(GAME_INPUT_EVENT.GAME_SET_STICK_STATE, new AnalogInput(0.25f, -1, 0.5f, 0.75f, false, false, false, false));
		// The native speed (3,0,4) has length 5. The matrix prints comma-joined in row order.
		TickAt(new Vector3(7, 8, 9));

		Assert.Equal(new[] { "42.5", "7", "9", "8", "5", "0.25", "-1", "0.5", "0.75", "1,0,0,0,1,0,0,0,1" }
			.Select(v => $"<color=black>{v}</color>"),
			new[] { "diam", "pos x", "pos z", "pos y", "kat speed", "ls x", "ls y", "rs x", "rs y", "matrix" }.Select(ShownValue));
	}

	[Fact]
	public void TargetCurrentPositionThenAMoveGivesTheSpeedTowardsIt() {
		// The first tick sets the target at the origin, however earlier tests left the position.
		// Going from x 10 to x 7 brings the katamari 3 closer in one tick.
		TickAt(new Vector3(0, 0, 0));
		debugValues.TargetCurrentPosition();
		TickAt(new Vector3(10, 0, 0));
		TickAt(new Vector3(7, 0, 0));

		Assert.Equal(3f, debugValues.GetSpeedTowardsTarget());
	}

	[Fact]
	public void PlayerValueShowsInTheTestingSet() {
		eventBus.Emit(VOID_EVENT.GAME_HUD_START);
		Advance(4);
		debugValues.UpdatePlayerValues(7);
		eventBus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);

		Assert.Equal("<color=black>7</color>", ShownValue("Player.u8SwChange"));
	}

	[Fact]
	public void SpeedCalcTrimsToItsWindowAndAveragesOverWhatItKeeps() {
		// The window is 60 frames. x falls by 3 a frame up to frame 40, where it is 180, and then
		// by 1 a frame, to 120 at frame 100. So the oldest state kept is frame 40, and (180 - 120)
		// / 60 gives 1.
		var calc = new SpeedCalc(60);
		float x = 300;
		for (int frame = 0; frame <= 100; frame++) {
			calc.RecordState(new KatamariState(new Vector3(x, 0, 0), new Vector3(), new GameTime(frame, frame)));
			x -= frame < 40 ? 3 : 1;
		}

		Assert.Equal(40, calc.Oldest().time.igtFrames);
		Assert.Equal(1f, calc.AvgSpeedTowardsTarget(new Vector3()), 4);
	}

	[Fact]
	public void SpeedCalcNeedsTwoStatesNeverTrimsWithoutALimitAndIsNegativeMovingAway() {
		var calc = new SpeedCalc();
		// With one state there is nothing to compare, so both speeds are 0.
		calc.RecordState(new KatamariState(new Vector3(1, 0, 0), new Vector3(), new GameTime(0, 0)));
		Assert.Equal(0f, calc.SpeedTowardsTarget(new Vector3()));
		Assert.Equal(0f, calc.AvgSpeedTowardsTarget(new Vector3()));

		// Without a limit, frame 0 stays after 1000 frames. Moving from 1 to 9 away from the
		// origin over 4 control frames gives -8 / 4 = -2, so the control frames, not the in-game
		// frames, are the divisor.
		calc.RecordState(new KatamariState(new Vector3(9, 0, 0), new Vector3(), new GameTime(1000, 4)));
		Assert.Equal(0, calc.Oldest().time.igtFrames);
		Assert.Equal(-2f, calc.SpeedTowardsTarget(new Vector3()));
	}

	[Fact]
	public void ObjectDumpWritesAHeaderThenARowPerMonoNameEntry() {
		// monoName is shared game state and carries over between tests, so it is cleared before
		// the one row is added.
		gWork.monoName.list.Clear();
		gWork.monoName.list.Add(new GlobalWork.MonoName.Param { MONO_ID = "M1", TEXT_ID1 = "A", TEXT_ID2 = "B", CATEGORY_ID = "C",
			SIZE = "2", SPOT_ID = "S", RARE = 1, UNIT_ID = "U", ANIM_NAME = new[] { "idle", "roll" }, IGNORE_HOLE = true, SIZE_ID = "Z", ATTACH_PATCH = 3 });
		SingletonMonoBehaviour<ObjectDataDumper>.Instance.Dump();

		Assert.Equal(new[] {
			"MONO_ID\tTEXT_ID1\tTEXT_ID2\tCATEGORY_ID\tSIZE\tSPOT_ID\tRARE\tUNIT_ID\tANIM_NAME\tIGNORE_HOLE\tSIZE_ID\tATTACH_PATCH",
			"M1\tA\tB\tC\t2\tS\t1\tU\tidle,roll\tTrue\tZ\t3" }, File.ReadAllLines("object-data-dump.log"));
	}

	[Fact]
	public void PlacementDumpWritesARowPerProp() {
		gWork.playMission = MISSION.STAGE_2;
		gWork.listProp = new object[2];
		SimulationNativeMethods.placementData = new[] { Enumerable.Range(0, 22).ToArray(), Enumerable.Range(50, 22).ToArray() };
		SingletonMonoBehaviour<PlacementDumper>.Instance.LogPlacementData();

		// Each row is the prop index, the mission name, then that prop's 22 placement fields, all
		// tab-separated.
		Assert.Equal(new[] { 0, 1 }.Select(i => string.Join("\t", new object[] { i, "STAGE_2" }
			.Concat(SimulationNativeMethods.placementData[i].Cast<object>()))), File.ReadAllLines("placement-dump.log"));
	}

	[Fact]
	public void DebugLogAppendsAndTempExceptionLogKeepsTheException() {
		DebugUtil.DebugLog("first");
		DebugUtil.DebugLog("second");
		DebugUtil.TempExceptionLog(() => throw new InvalidOperationException("boom"));

		var log = File.ReadAllText("debug.log");
		// Entries are separated by "\n", and the exception is written starting with its type and
		// message.
		Assert.StartsWith("first\nsecond\nSystem.InvalidOperationException: boom", log);
	}

	[Fact]
	public void FailingGetterShowsNullAndIsLoggedWhileTheNextRowsFill() {
		eventBus.Emit(VOID_EVENT.GAME_HUD_START);
		Advance(3);
		// Without the analog input entry, the stick getters throw NullReferenceException. Their
		// cells show null and the error is logged, and the matrix row after them still fills.
		debugValues.values.Remove(DEBUG_VALUE.ANALOG_INPUT);
		SimulationNativeMethods.katamariMatrix[0] = new float[] { 2, 0, 0, 0, 2, 0, 0, 0, 2 };
		eventBus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);

		Assert.Equal("<color=black>null</color>", ShownValue("ls x"));
		Assert.Equal("<color=black>2,0,0,0,2,0,0,0,2</color>", ShownValue("matrix"));
		Assert.Contains("NullReferenceException", File.ReadAllText("debug.log"));
	}

	[Fact]
	public void ValuesAreFormattedByType() {
		var format = typeof(DebugOverlay).GetMethod("FormatValue", BindingFlags.NonPublic | BindingFlags.Static);
		// Floats are rounded to at most two decimals, so 0.0000005 gives "0". Vector3 parts get
		// five decimals, arrays are comma-joined, and null gives "null".
		Assert.Equal(new[] { "3.14", "0", "(1.00000, -2.50000, 0.12346)", "1.5,2", "null" }.Select(v => $"<color=black>{v}</color>"),
			new object[] { 3.14159f, 0.0000005f, new Vector3(1, -2.5f, 0.123456f), new[] { 1.5f, 2f }, null }
				.Select(v => (string)format.Invoke(null, new[] { v })));
	}

	[Fact]
	public void ListenersRunHighestPriorityFirst() {
		// A bus of its own, so these listeners never reach the mod's singleton bus.
		var bus = new EventBus();
		string order = "";
		// Listeners are registered out of priority order, so the result shows the sort and not the
		// insertion order.
		bus.On(VOID_EVENT.GAME_PHYSICS_TICK, "low", -1, () => order += "low ");
		bus.On(VOID_EVENT.GAME_PHYSICS_TICK, "high", 100, () => order += "high ");
		bus.On(VOID_EVENT.GAME_PHYSICS_TICK, "middle", 50, () => order += "middle ");
		bus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);

		Assert.Equal("high middle low ", order);
	}
}

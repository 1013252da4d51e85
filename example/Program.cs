// The game's side: sets its state, starts the mod as the game's mod loader does, raises the game's
// events, and prints what the HUD shows and what the dumps wrote.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using PMod;
using PMod.Debug;

// File.Delete does nothing when a file is absent, so the first run needs no logs present, and each
// run's output starts empty.
foreach (var log in new[] { "debug.log", "object-data-dump.log", "placement-dump.log" }) {
	File.Delete(log);
}

var gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
var eventBus = SingletonMonoBehaviour<EventBus>.Instance;
var hud = SingletonMonoBehaviour<Canvas>.Instance;
// GetHUDPosition maps fractions onto this rectangle, for example (0.5, 0.5) gives (960, 540).
hud.pixelRect = new Rect(0, 0, 1920, 1080);
gWork.playMission = MISSION.STAGE_1;
gWork.monoName.list.Add(new GlobalWork.MonoName.Param { MONO_ID = "M001", TEXT_ID1 = "T_PIN", TEXT_ID2 = "T_PIN2",
	CATEGORY_ID = "C1", SIZE = "1.5", SPOT_ID = "S1", RARE = 0, UNIT_ID = "U1", ANIM_NAME = new[] { "idle", "roll" }, SIZE_ID = "Z1" });
gWork.monoName.list.Add(new GlobalWork.MonoName.Param { MONO_ID = "M002", TEXT_ID1 = "T_DIE", TEXT_ID2 = "T_DIE2",
	CATEGORY_ID = "C2", SIZE = "2", SPOT_ID = "S2", RARE = 1, UNIT_ID = "U2", ANIM_NAME = new[] { "idle" }, IGNORE_HOLE = true, SIZE_ID = "Z2", ATTACH_PATCH = 3 });
// Two props, matching the two rows of 22 fields below, which the placement dump reads by prop
// index.
gWork.listProp = new object[2];
SimulationNativeMethods.placementData = new[] { Enumerable.Range(0, 22).ToArray(), Enumerable.Range(100, 22).ToArray() };

// Load has to come before the HUD start event, because Emit on an event with no listeners calls
// nothing.
PModLoader.Load();
eventBus.Emit(VOID_EVENT.GAME_HUD_START);

var overlay = SingletonMonoBehaviour<DebugOverlay>.Instance;
var debugValues = SingletonMonoBehaviour<DebugValues>.Instance;
int frame = 0;

// Each tick, the diameter grows by 0.25. The position moves by (1.5, 0, 2), so the observed speed
// is 2.5, while the native speed grows by 0.01 in z. The matrix turns about y by 0.1 radians per
// frame.
void Tick(int ticks) {
	for (int i = 0; i < ticks; i++, frame++) {
		float angle = frame * 0.1f;
		gWork.katamariDiameter[0] = 10 + frame * 0.25f;
		gWork.katamariVolume[0] = gWork.katamariDiameter[0] * gWork.katamariDiameter[0];
		gWork.katamariPosition = new Vector3(frame * 1.5f, 0.5f, frame * 2f);
		SimulationNativeMethods.speed[0] = new Vector3(1.4f, 0, 2.1f + frame * 0.01f);
		SimulationNativeMethods.katamariMatrix[0] = new[] {
			(float)Math.Cos(angle), 0, (float)Math.Sin(angle), 0, 1, 0, -(float)Math.Sin(angle), 0, (float)Math.Cos(angle) };
		// The first stick value steps 0, 0.2, 0.4, 0.6, 0.8 with frame % 5, and the tests read it
		// as "ls x".
		eventBus.Emit(GAME_INPUT_EVENT.GAME_SET_STICK_STATE, new AnalogInput(0.2f * (frame % 5), 1, -0.5f, 0, false, false, false, false));
		debugValues.UpdatePlayerValues(frame % 3);
		eventBus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);
	}
}

// Each advance steps to the next value set. After one to five advances the overlay shows these
// sets, and the fifth, NONE, hides the HUD texts.
string[] names = { "SHORT", "SPEED", "FULL", "TESTING", "NONE" };
foreach (var name in names) {
	overlay.AdvanceValueSet();
	Tick(3);
	Console.WriteLine($"== HUD, {name} ==");
	// Texts sharing a y form one table row, so each row prints as one line, in the order its first
	// text was made.
	foreach (var row in hud.texts.Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).GroupBy(t => t.position.y)) {
		Console.WriteLine(string.Join(" ", row.Select(t => t.text)));
	}
}

// The katamari keeps moving by (1.5, 0, 2) per tick away from the targeted point, so the speed
// towards it should come out negative.
debugValues.TargetCurrentPosition();
Tick(1);
Console.WriteLine($"== Target {debugValues.GetTargetPosition().ToString("F1")}, moving away: speed towards it {debugValues.GetSpeedTowardsTarget()}, over the window {debugValues.GetAvgSpeedTowardsTarget()} ==");

SingletonMonoBehaviour<ObjectDataDumper>.Instance.Dump();
SingletonMonoBehaviour<PlacementDumper>.Instance.LogPlacementData();
foreach (var log in new[] { "object-data-dump.log", "placement-dump.log" }) {
	Console.WriteLine($"== {log} ==");
	Console.Write(File.ReadAllText(log));
}

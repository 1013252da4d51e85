// Stand-in for the game that loads the mod, a host that is not rebuilt here: its singleton base, its
// global state and its native simulation, with only the members that the mod calls. The game's side
// (the example, a test) sets the state that they answer from.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour, new() {
	private static T instance;
	private static bool creating;

	/// <summary>
	/// Makes the one T on first use. While that T is being made, Instance answers null rather than
	/// making a second one.
	/// </summary>
	public static T Instance {
		get {
			if (instance == null && !creating) {
				creating = true;
				instance = new T();
				creating = false;
			}
			return instance;
		}
	}

	/// <summary>
	/// Drops the one T, as leaving a scene does, so the next Instance makes a new one.
	/// </summary>
	public static void DestroyInstance() {
		instance = null;
	}
}

public enum MISSION { NONE, STAGE_1, STAGE_2 }

public class GlobalWork : SingletonMonoBehaviour<GlobalWork> {
	public float[] katamariDiameter = new float[1];
	public float[] katamariVolume = new float[1];
	public Vector3 katamariPosition;
	public MISSION playMission;
	public MonoName monoName = new MonoName();
	public object[] listProp = new object[0];

	public class MonoName {
		public List<Param> list = new List<Param>();

		public class Param {
			public string MONO_ID, TEXT_ID1, TEXT_ID2, CATEGORY_ID, SIZE, SPOT_ID, UNIT_ID, SIZE_ID;
			public int RARE;
			public string[] ANIM_NAME;
			public bool IGNORE_HOLE;
			public int ATTACH_PATCH;
		}
	}
}

public static class SimulationNativeMethods {
	public static Vector3[] speed = new Vector3[1];
	public static float[][] katamariMatrix = { new float[9] };
	public static int[][] placementData = new int[0][];

	public static void GetSpeed(int player, out float x, out float y, out float z) {
		x = speed[player].x;
		y = speed[player].y;
		z = speed[player].z;
	}

	public static void GetKatamariMatrix(int player, out float m0, out float m1, out float m2,
		out float m3, out float m4, out float m5, out float m6, out float m7, out float m8) {
		var m = katamariMatrix[player];
		m0 = m[0]; m1 = m[1]; m2 = m[2];
		m3 = m[3]; m4 = m[4]; m5 = m[5];
		m6 = m[6]; m7 = m[7]; m8 = m[8];
	}

	public static int MonoGetPlacementData(int monoControlIndex, int field) {
		return placementData[monoControlIndex][field];
	}
}

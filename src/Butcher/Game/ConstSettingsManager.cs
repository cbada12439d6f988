/*
 * Holds inspector-tuned constants and static helpers for blood colour and difficulty scaling.
 * Awake stores the component in a static field and then calls Config.Load. GetBloodColor and Main
 * depend on that field, so they only work after Awake has run. The difficulty multipliers read
 * SaveGame.saveData.storyDifficulty, which must already be loaded.
 */
using UnityEngine;

namespace Butcher.Game {
	public class ConstSettingsManager : MonoBehaviour {
		static private ConstSettingsManager instance;

	    [SerializeField]
	    public float levelRestartTime = 1.0f;
	    [SerializeField]
	    public float dropDestroyTime = 6f;
		[SerializeField]
		private Color startBloodColor = Color.white;
		[SerializeField]
		private Color endBloodColor = Color.white;

		private ConstSettingsManager() {}

		public static ConstSettingsManager Main {
	        get { return instance; }
	    }

	    public static Color32 GetStainBloodColor(Color32 c) {
	        // RGB is scaled to 60% and alpha to 50%, truncated to bytes; e.g. (200,100,50,255)
	        // becomes (120,60,30,127).
	        return new Color32((byte)(c.r * 0.6f), (byte)(c.g * 0.6f), (byte)(c.b * 0.6f), (byte)(c.a * 0.5f));
	    }

		public static Color32 GetBloodColor() {
			// Random.value lies in [0,1], so each call picks a random point between the two
			// inspector colours.
			return Color.Lerp(instance.startBloodColor, instance.endBloodColor, Random.value);
		}

		public static float GetDifficultyMultiplier() {
			// CASUAL gives 4, HARD 1.5, HARDER and THE_HARDEST 1, IMPOSSIBLE 0.5; any other value
			// falls through to 1.
			switch(SaveGame.saveData.storyDifficulty) {
				case Game.Difficulty.CASUAL : 		return 4f;
				case Game.Difficulty.HARD :			return 1.5f;
				case Game.Difficulty.HARDER :  		return 1.0f;
				case Game.Difficulty.THE_HARDEST :  return 1.0f;
				case Game.Difficulty.IMPOSSIBLE :	return 0.5f;
			}
			return 1.0f;
		}

		public static float GetDifficultyAmmoPickupMultiplier() {
            if (SaveGame.saveData.storyDifficulty == Difficulty.CASUAL)
                return 2f;
            return 1f;
		}

		public static float GetDifficultyHealthPickupMultiplier() {
            if (SaveGame.saveData.storyDifficulty == Difficulty.CASUAL)
                return 2f;
            return 1f;
		}

		public static float GetDifficultyReactionTimeMultiplier() {
			if(SaveGame.saveData.storyDifficulty == Difficulty.CASUAL)
				return 2f;
			return 1f;
		}

		public static float GetDifficultyAimSpeedMultiplier() {
			// Only CASUAL changes this, to a quarter of the normal aim speed.
			if(SaveGame.saveData.storyDifficulty == Difficulty.CASUAL)
				return 0.25f;
			return 1f;
		}

        private void Awake() {
        	// Main returns null until this runs.
        	instance = this;
        	Config.Load();
        }
	}
}

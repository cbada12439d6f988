/*
 * Holds every user-adjustable game setting as a static Setting field with its default value, and
 * loads or saves them all together through ConfigIO under the name "settings". Each Setting hands
 * the static Save method to its GenericSetting base as a delegate, so every setting object carries
 * a route back to writing the whole set. Load passes ConfigIOMode.SEND_SETTINGS_EVENT while Save
 * passes NONE, so only loading asks ConfigIO for its settings event. The class can also apply a
 * Unity Resolution to the screen, using the windowed setting to choose fullscreen, or turn one
 * into a short text label.
 */
using UnityEngine;
using UnityShared.IO;
using UnityShared.Input;

namespace Butcher.Game
{
    public static class Config
    {
        /// <summary>
        /// Both constructors pass Save as a method group, so building a setting does not call Save
        /// here. Only the startVal form sets a default in this class; the parameterless one leaves
        /// the starting value to the GenericSetting base.
        /// </summary>
        public class Setting<T> : ConfigIO.GenericSetting<T>
        {
            public Setting() : base(Save) { }
            public Setting(T startVal) : base(startVal, Save) { }
        }

        /// <summary>
        /// Passed to both LoadStatic and SaveStatic, so reads and writes use the same name. Static
        /// fields initialise in declaration order, so it is set before any setting below.
        /// </summary>
        private static string fileName = "settings";

        // SETTING DEFINITIONS ************************************************

        public static Setting<bool> crtEffect = new Setting<bool>(false);
        public static Setting<bool> lowHealthOverlay = new Setting<bool>(true);
        public static Setting<bool> hurtFlash = new Setting<bool>(true);
        public static Setting<bool> kioskMode = new Setting<bool>(false);
        public static Setting<bool> switchToNewWeapon = new Setting<bool>(true);
        public static Setting<bool> autoSwitchWeaponsOnNoAmmo = new Setting<bool>(true);
        public static Setting<bool> gamepadMode = new Setting<bool>(false);
        public static Setting<bool> clearBloodAfterRespawn = new Setting<bool>(false);
        public static Setting<bool> wheelForWeaponChange = new Setting<bool>(true);

        /// <summary>
        /// Volumes and contrast are fractions: audio starts at full 1, and music and contrast start
        /// at .7.
        /// </summary>
        public static Setting<float> audioVolume = new Setting<float>(1f);
        public static Setting<float> musicVolume = new Setting<float>(.7f);
        public static Setting<bool> visualDecals = new Setting<bool>(true);
        public static Setting<float> contrast = new Setting<float>(.7f);

        /// <summary>
        /// screenShrink and currentSaveSlot are ints starting at 0. windowed is read by
        /// ApplyVideoSettings below.
        /// </summary>
        public static Setting<int> screenShrink = new Setting<int>(0);
        public static Setting<bool> windowed = new Setting<bool>(false);

        public static Setting<int> currentSaveSlot = new Setting<int>(0);

        public static Setting<string> favoriteGamepad = new Setting<string>(string.Empty);

        public static Setting<bool> debugInfo = new Setting<bool>(false);

        public static Setting<bool> menuNavigateWithGamepad = new Setting<bool>(true);

        /// <summary>
        /// Keyboard and mouse defaults. A GameKeyGroup takes one or more GameKeyCode values, as
        /// playerSuicide shows with LeftControl plus S.
        /// </summary>
        public static Setting<GameKeyGroup> playerWalkLeft = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.A));
        public static Setting<GameKeyGroup> playerWalkRight = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.D));
        public static Setting<GameKeyGroup> playerJump = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.W));
        public static Setting<GameKeyGroup> playerJumpOff = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.S));
        public static Setting<GameKeyGroup> playerNextWeapon = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.E));
        public static Setting<GameKeyGroup> playerPrevWeapon = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Q));
        public static Setting<GameKeyGroup> playerFire = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Mouse0));
        public static Setting<GameKeyGroup> playerMelee = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Mouse1));
        public static Setting<GameKeyGroup> playerInteract = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Space));
        public static Setting<GameKeyGroup> playerSuicide = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LeftControl, GameKeyCode.S));
        public static Setting<GameKeyGroup> playerChainsaw = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha1));
        public static Setting<GameKeyGroup> playerShotgun = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha2));
        public static Setting<GameKeyGroup> playerRifle = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha3));
        public static Setting<GameKeyGroup> playerFlamethrower = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha4));
        public static Setting<GameKeyGroup> playerGrenadeLauncher = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha5));
        public static Setting<GameKeyGroup> playerRailgun = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.Alpha6));

        // GameKeyCodes - Player 1 (Gamepad)
        public static Setting<GameKeyGroup> player1AimLeft = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.RStickLeft));
        public static Setting<GameKeyGroup> player1AimRight = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.RStickRight));
        public static Setting<GameKeyGroup> player1AimUp = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.RStickUp));
        public static Setting<GameKeyGroup> player1AimDown = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.RStickDown));
        public static Setting<GameKeyGroup> player1WalkLeft = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LStickLeft));
        public static Setting<GameKeyGroup> player1WalkRight = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LStickRight));
        public static Setting<GameKeyGroup> player1Jump = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LTrigger));
        /// <summary>
        /// Shares its LStickDown default with player1SwimDown. The two are separate Setting objects
        /// with separate groups, so rebinding one leaves the other as it is.
        /// </summary>
        public static Setting<GameKeyGroup> player1JumpOff = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LStickDown));
        public static Setting<GameKeyGroup> player1SwimUp = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LStickUp));
        public static Setting<GameKeyGroup> player1SwimDown = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LStickDown));
        public static Setting<GameKeyGroup> player1Interact = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.BtnA));
        public static Setting<GameKeyGroup> player1PrevWeapon = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.BtnX));
        public static Setting<GameKeyGroup> player1NextWeapon = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.BtnY));

        /// <summary>
        /// Two float thresholds: jumping starts at .8, above the .5 for walking.
        /// </summary>
        public static Setting<float> player1WalkingDeadzone = new Setting<float>(.5f);
        public static Setting<float> player1JumpingDeadzone = new Setting<float>(.8f);

        public static Setting<GameKeyGroup> player1Fire = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.RTrigger));
        public static Setting<GameKeyGroup> player1Melee = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.BtnB));
        /// <summary>
        /// Defaults to both bumpers, the gamepad counterpart of the two-key playerSuicide binding.
        /// </summary>
        public static Setting<GameKeyGroup> player1Suicide = new Setting<GameKeyGroup>(new GameKeyGroup(GameKeyCode.LBumper, GameKeyCode.RBumper));

        // some paths
        public static Setting<string> scriptDLLSourcePath = new Setting<string>(string.Empty);
        public static Setting<string> editorPackage = new Setting<string>(string.Empty);
        public static Setting<string> editorLevel = new Setting<string>(string.Empty);

        // **********************************************************

        // "main" methods are here

        public static void Load()
        {
            // Works on the Config type rather than an instance, since every setting is static.
            // SEND_SETTINGS_EVENT is the one difference from Save's call.
            ConfigIO.LoadStatic(typeof(Config), fileName, ConfigIOMode.SEND_SETTINGS_EVENT);
        }

        public static void Save()
        {
            // Uses the same file name as Load but ConfigIOMode.NONE, so writing does not request
            // the settings event.
            ConfigIO.SaveStatic(typeof(Config), fileName, ConfigIOMode.NONE);
        }

        // additional methods

        public static void ApplyVideoSettings(Resolution r)
        {
            // Fullscreen is the inverse of the windowed setting. With windowed false, r is applied
            // fullscreen at its own size and refresh rate.
            Screen.SetResolution(r.width, r.height, !windowed.Value, r.refreshRate);
        }

        public static string ResolutionToString(Resolution r)
        {
            // For example, width 1920, height 1080 and refresh rate 60 become "1920x1080@60".
            return r.width + "x" + r.height + "@" + r.refreshRate;
        }
        
    }
}

/*
 * Turns keyboard and mouse or gamepad input into the movement feed of the player's
 * PlatformerActor, including aim, facing direction and weapon switching. InitConfig runs on Start
 * and again on every unpause: it reads the input mode from Config, binds each KeyCombinationEntry
 * to its configured keys, and builds them into one KeyCombination. If no joystick config is found,
 * it falls back to keyboard bindings. Update polls that combination once per frame and writes the
 * feed flags; in gamepad mode it also computes the stick bias and may lock onto a foe through
 * LockTarget. UpdateAim and OnRenderObject then read the aimInDeadZone, lockedTarget and
 * gamepadAim values that Update leaves behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Butcher;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityShared.Common;
using UnityShared.Input;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(PlatformerActor))]
	public class PlayerController : MovementController
	{
		/// <summary>
		/// Largest length of the gamepad bias vector. It also sets the suicide explosion radius and
		/// divides the target-leading offset.
		/// </summary>
		private const float aimRadius = 48f;

		/// <summary>
		/// Layers that LockTarget searches for aim targets.
		/// </summary>
		[SerializeField]
		private LayerMask foeMask;

		private PlatformerActor player;

		/// <summary>
		/// Interact state from the previous frame, so feed.interact is true only on the frame the
		/// button goes down.
		/// </summary>
		private bool oldSubmitPressed;

		/// <summary>
		/// Melee state from the previous frame, so feed.melee fires once per press while dashing
		/// uses the held state.
		/// </summary>
		private bool oldMeleePressed;

		/// <summary>
		/// Can differ from Config.gamepadMode: SetupPadConfig clears it when no joystick config
		/// exists, and then jumping and aiming take the keyboard paths.
		/// </summary>
		private bool gamepad;

		/// <summary>
		/// Cleared on unpause. While it is false, polled input is reset and jump, jump-off and
		/// interact are forced off.
		/// </summary>
		private bool canJumpOrInteractAfterPause;

		/// <summary>
		/// Reset to 0 while a walk key is held; otherwise counts up to maxDashingCooldown and stays
		/// there.
		/// </summary>
		private int directionPressFrame;

		/// <summary>
		/// Collider the gamepad aim is currently locked onto, or null. It is recomputed every frame
		/// in Update.
		/// </summary>
		private Collider lockedTarget = null;
		/// <summary>
		/// PlatformerActor on the locked collider's rigidbody, if any. Its velocity is used to lead
		/// shots.
		/// </summary>
		private PlatformerActor lockedActorTarget = null;
		/// <summary>
		/// Set through ForceGamepadAim. While it is non-null, it replaces the LockTarget search.
		/// </summary>
		private Collider forcedLockedTarget;

		private const int dashingFrameMin = 1;

		private const int dashingFrameMax = 10;

		private const int maxDashingCooldown = 60;

		/// <summary>
		/// Value of GameManager.LevelFrames at the last unpause. It times the 15-frame input
		/// suppression window.
		/// </summary>
		private long unpauseFrame;

		/// <summary>
		/// Aim offset relative to the player's SightPosition. It holds the stick bias when no
		/// target is locked, and the offset to the target when one is.
		/// </summary>
		private Vector2 gamepadAim = new Vector2(0f, 0f);

		/// <summary>
		/// Stick direction scaled to at most aimRadius, or zero inside the dead zone.
		/// </summary>
		private Vector2 gamepadBias = Vector2.zero;

		/// <summary>
		/// Every entry passed to Build is polled together through this object.
		/// </summary>
		private KeyCombination combinations = KeyCombination.CreateCombinations();

		private KeyCombinationEntry walkLeft = new KeyCombinationEntry();

		private KeyCombinationEntry walkRight = new KeyCombinationEntry();

		private KeyCombinationEntry jump = new KeyCombinationEntry();

		private KeyCombinationEntry jumpOff = new KeyCombinationEntry();

		/// <summary>
		/// The swim entries are bound and built only in gamepad mode.
		/// </summary>
		private KeyCombinationEntry swimUp = new KeyCombinationEntry();

		private KeyCombinationEntry swimDown = new KeyCombinationEntry();

		/// <summary>
		/// The four aim directions are bound only in gamepad mode; in keyboard mode the mouse
		/// drives aim.
		/// </summary>
		private KeyCombinationEntry padAimLeft = new KeyCombinationEntry();

		private KeyCombinationEntry padAimRight = new KeyCombinationEntry();

		private KeyCombinationEntry padAimUp = new KeyCombinationEntry();

		private KeyCombinationEntry padAimDown = new KeyCombinationEntry();

		private KeyCombinationEntry nextWeapon = new KeyCombinationEntry();

		private KeyCombinationEntry prevWeapon = new KeyCombinationEntry();

		private KeyCombinationEntry fire = new KeyCombinationEntry();
        private KeyCombinationEntry melee = new KeyCombinationEntry();
        private KeyCombinationEntry interact = new KeyCombinationEntry();
		private KeyCombinationEntry suicide = new KeyCombinationEntry();
        /// <summary>
        /// Direct weapon hotkeys, bound only in keyboard mode, select HUD slots 0 to 5 in Update.
        /// </summary>
        private KeyCombinationEntry chainsaw = new KeyCombinationEntry();
        private KeyCombinationEntry shotgun = new KeyCombinationEntry();
        private KeyCombinationEntry rifle = new KeyCombinationEntry();
        private KeyCombinationEntry flamethrower = new KeyCombinationEntry();
        private KeyCombinationEntry grenadeLauncher = new KeyCombinationEntry();
        private KeyCombinationEntry railgun = new KeyCombinationEntry();

		private bool aimInDeadZone = true;

        /// <summary>
        /// Static scratch list that every instance shares to collect candidates. LockTarget clears
        /// it before and after use.
        /// </summary>
        private static List<Collider> targets = new List<Collider>();

        /// <summary>
        /// Orders candidates by distance plus 12 times the angle in degrees from the aim direction,
        /// lowest score first. For example, a target 60 units away and 5 degrees off scores 120, so
        /// a target 100 units away on the aim line (score 100) sorts ahead of it.
        /// </summary>
        private struct TargetComparer : IComparer<Collider>{
            public Vector2 basePos;
            public Vector2 aimAngle;

            public int Compare(Collider a, Collider b) {
                // The Vector3 difference converts to Vector2, so depth is ignored.
                Vector2 aVec = a.bounds.center - (Vector3)basePos, bVec = b.bounds.center - (Vector3)basePos;
                float aDist = aVec.magnitude, bDist = bVec.magnitude;
                float aAngle = Mathf.Abs(Vector2.Angle(aimAngle, aVec)), bAngle = Mathf.Abs(Vector2.Angle(aimAngle, bVec));
                return ((aDist * 1f + aAngle * 12f).CompareTo(bDist * 1f + bAngle * 12f));
            }
        }

        private void Awake()
        {
            // RequireComponent guarantees that this component exists.
            player = GetComponent<PlatformerActor>();

            nextWeapon.pollMode = KeyPollMode.IS_DOWN;
            prevWeapon.pollMode = KeyPollMode.IS_DOWN;
            // These three get their IS_DOWN poll mode here, before any keys are bound; the weapon
            // hotkeys get theirs in SetupPlayerConfig.
            interact.pollMode = KeyPollMode.IS_DOWN;

            unpauseFrame = 0;
            // Starts true so that input is not suppressed when the level first loads.
            canJumpOrInteractAfterPause = true;
        }

        private void Start()
        {
            InitConfig();
        }

        protected override void OnUnpauseGame()
        {
            base.OnUnpauseGame();

            // Rereads Config so the bindings match the current settings. It then opens the
            // suppression window so a button still held from the pause menu is not taken as a jump
            // or an interaction.
            InitConfig();
            unpauseFrame = GameManager.LevelFrames;
            canJumpOrInteractAfterPause = false;
        }

        private void InitConfig()
        {            
            // Aim is relative to the player by default; UpdateAim switches it to absolute while
            // the player is a passenger.
            feed.isAbsoluteAim = false;

            gamepad = Config.gamepadMode.Value;
            if (gamepad)
            {
                gamepadAim = new Vector2((int)player.Direction, 0);

                // The dead zones from Config apply only in gamepad mode.
                walkLeft.deadZone = Config.player1WalkingDeadzone.Value;
                walkRight.deadZone = Config.player1WalkingDeadzone.Value;

                jump.deadZone = Config.player1JumpingDeadzone.Value;
                jumpOff.deadZone = Config.player1JumpingDeadzone.Value;
            }

            if (Config.gamepadMode.Value)
            {
                // Lets OnRenderObject place the cursor from gamepadAim instead of from the mouse.
                Pixelation.Instance.useCustomCursorPosition = true;
                SetupPadConfig();
            }
            else
            {
                SetupPlayerConfig();
            }
        }

        private void SetupPlayerConfig()
        {
            walkLeft.group = Config.playerWalkLeft.Value;
            walkRight.group = Config.playerWalkRight.Value;
            jump.group = Config.playerJump.Value;
            jumpOff.group = Config.playerJumpOff.Value;
            fire.group = Config.playerFire.Value;
            melee.group = Config.playerMelee.Value;
            interact.group = Config.playerInteract.Value;
            nextWeapon.group = Config.playerNextWeapon.Value;
            prevWeapon.group = Config.playerPrevWeapon.Value;
            suicide.group = Config.playerSuicide.Value;
            chainsaw.group = Config.playerChainsaw.Value;
            chainsaw.pollMode = KeyPollMode.IS_DOWN;
            shotgun.group = Config.playerShotgun.Value;
            shotgun.pollMode = KeyPollMode.IS_DOWN;
            rifle.group = Config.playerRifle.Value;
            rifle.pollMode = KeyPollMode.IS_DOWN;
            flamethrower.group = Config.playerFlamethrower.Value;
            flamethrower.pollMode = KeyPollMode.IS_DOWN;
            grenadeLauncher.group = Config.playerGrenadeLauncher.Value;
            grenadeLauncher.pollMode = KeyPollMode.IS_DOWN;
            railgun.group = Config.playerRailgun.Value;
            railgun.pollMode = KeyPollMode.IS_DOWN;

            // The swim and pad-aim entries are left out of Build, so they are not polled in this
            // mode.
            combinations.Build(walkLeft, walkRight, jump, jumpOff, fire, melee, interact, nextWeapon, prevWeapon, suicide, chainsaw, shotgun, rifle, flamethrower, grenadeLauncher, railgun);
        }

        private void SetupPadConfig()
        {
            // Converts the generic pad codes stored in Config into codes for the preferred
            // joystick. The weapon hotkeys are not bound in this mode.
            JoystickConfig activeConfig = GameManager.GetPreferredJoystickConfig();
            if (activeConfig != null)
            {
                walkLeft.group = activeConfig.FromGenericPadCode(Config.player1WalkLeft.Value);
                walkRight.group = activeConfig.FromGenericPadCode(Config.player1WalkRight.Value);
                jump.group = activeConfig.FromGenericPadCode(Config.player1Jump.Value);
                jumpOff.group = activeConfig.FromGenericPadCode(Config.player1JumpOff.Value);
                swimUp.group = activeConfig.FromGenericPadCode(Config.player1SwimUp.Value);
                swimDown.group = activeConfig.FromGenericPadCode(Config.player1SwimDown.Value);
                fire.group = activeConfig.FromGenericPadCode(Config.player1Fire.Value);
                melee.group = activeConfig.FromGenericPadCode(Config.player1Melee.Value);
                interact.group = activeConfig.FromGenericPadCode(Config.player1Interact.Value);
                nextWeapon.group = activeConfig.FromGenericPadCode(Config.player1NextWeapon.Value);
                prevWeapon.group = activeConfig.FromGenericPadCode(Config.player1PrevWeapon.Value);
                padAimLeft.group = activeConfig.FromGenericPadCode(Config.player1AimLeft.Value);
                padAimRight.group = activeConfig.FromGenericPadCode(Config.player1AimRight.Value);
                padAimUp.group = activeConfig.FromGenericPadCode(Config.player1AimUp.Value);
                padAimDown.group = activeConfig.FromGenericPadCode(Config.player1AimDown.Value);
                suicide.group = activeConfig.FromGenericPadCode(Config.player1Suicide.Value);

                combinations.Build(walkLeft, walkRight, jump, jumpOff, fire, melee, interact, nextWeapon, prevWeapon, swimUp, swimDown, suicide, padAimLeft, padAimRight, padAimUp, padAimDown);

                gamepadAim = new Vector2(0f, 0f);
                // Moves the cursor straight away for the zeroed aim, before the next render
                // callback.
                OnRenderObject();
            }
            else
            {
                // Without a joystick config, falls back to the keyboard and mouse scheme and drops
                // any target lock.
                Pixelation.Instance.useCustomCursorPosition = false;

                gamepad = false;
                lockedTarget = null;
                lockedActorTarget = null;
                SetupPlayerConfig();
            }
        }

        /// <summary>
        /// Pass null to release the override; LockTarget then resumes on the next Update.
        /// </summary>
        public void ForceGamepadAim(Collider collider) {
            forcedLockedTarget = collider;
        }

        private void SwitchToWeapon(int hudIndex) {
            player.UserSwitchToWeapon(hudIndex);
        }

        public override void Update()
        {
            // While paused, the movement and action flags are cleared and polling is skipped
            // entirely.
            if (GameManager.IsPaused)
            {
                // Stop player movement
				feed.moveLeft = false;
				feed.moveRight = false;
				feed.jump = false;
				feed.jumpOff = false;
				feed.melee = false;
				feed.run = false;
				feed.shoot = false;
				feed.dashLeft = false;
				feed.dashRight = false;
                return;
            }

            bool isPolled = combinations.Poll();

            // During the suppression window, whatever was polled is discarded.
            if (isPolled && !canJumpOrInteractAfterPause) {
                combinations.Reset();
            }

            // Suppression ends once nothing is polled or more than 15 frames have passed. For
            // example, after an unpause at frame 100 with a button held, states are reset through
            // frame 116 and read normally from frame 117.
            if (!isPolled || (GameManager.LevelFrames - unpauseFrame) > 15)
            {
                canJumpOrInteractAfterPause = true;
            }

            // Checked on every Update: it kills the player upward and centers an explosion of
            // radius aimRadius on them.
            if (suicide.state.IsPressed) {
                player.KillMessage(Vector2.up);
                GameManager.Instance.Explosion(player.CenterPosition, 2, aimRadius);
            }

            bool nextPressed = nextWeapon.state.IsPressed;
            bool prevPressed = prevWeapon.state.IsPressed;

            // Mouse wheel up counts as previous weapon and wheel down as next, with a 0.2
            // threshold.
            if (Config.wheelForWeaponChange.Value)
            {
                prevPressed |= GameInput.IsPressed(GameKeyCode.MouseWheelPlus, 0.2f);

                nextPressed |= GameInput.IsPressed(GameKeyCode.MouseWheelMinus, 0.2f);
            }

            // If both are pressed in the same frame, next wins.
            if (nextPressed)
            {
                player.UserSwitchToNextWeapon();
            }
            else if (prevPressed)
            {
                player.UserSwitchToPrevWeapon();
            }

            // Reads Config.gamepadMode directly rather than the gamepad field.
            if (Config.gamepadMode.Value)
            {
                float aimLeft = padAimLeft.state.Value;
                float aimRight = padAimRight.state.Value;
                float aimUp = padAimUp.state.Value;
                float aimDown = padAimDown.state.Value;

                // A full right stick gives (48, 0). A full diagonal gives (48, 48), whose length
                // of about 67.9 is clamped back to 48.
                gamepadBias = Vector2.ClampMagnitude(new Vector2(-aimLeft + aimRight, -aimDown + aimUp) * aimRadius, aimRadius);

                // A squared length below 64 means a length below 8, which is about a sixth of full
                // deflection.
                if (gamepadBias.sqrMagnitude < 64) {
                    gamepadBias = Vector2.zero;
                    aimInDeadZone = true;
                } else {
                    aimInDeadZone = false;
                }
            }
            else
            {
                if (chainsaw.state.IsPressed)
                {
                    SwitchToWeapon(0);
                }

                if (shotgun.state.IsPressed)
                {
                    SwitchToWeapon(1);
                }

                if (rifle.state.IsPressed)
                {
                    SwitchToWeapon(2);
                }

                if (flamethrower.state.IsPressed)
                {
                    SwitchToWeapon(3);
                }

                if (grenadeLauncher.state.IsPressed)
                {
                    SwitchToWeapon(4);
                }

                if (railgun.state.IsPressed)
                {
                    SwitchToWeapon(5);
                }
            }

            bool walkLeftPressed = walkLeft.state.IsPressed;
            bool walkRightPressed = walkRight.state.IsPressed;

            // Cleared every frame so that releasing a walk key stops movement.
            feed.dashLeft = false;
            feed.moveLeft = false;
            feed.dashRight = false;
            feed.moveRight = false;

            if (gamepad)
            {
                // While swimming, a swim stick pushed past 0.5 also counts as jump or jump-off.
                if (player.platformer.isSwimming > 0)
                {
                    feed.jump = swimUp.state.Value > 0.5f || jump.state.IsPressed;
                    feed.jumpOff = swimDown.state.Value > 0.5f || jumpOff.state.IsPressed;
                }
                else
                {
                    feed.jump = jump.state.IsPressed;
                    feed.jumpOff = jumpOff.state.IsPressed;
                }

                if (forcedLockedTarget != null) {
                    lockedTarget = forcedLockedTarget;
                    // The actor is looked up through the collider's rigidbody, as LockTarget does.
                    lockedActorTarget = forcedLockedTarget.attachedRigidbody != null ? forcedLockedTarget.attachedRigidbody.GetComponent<PlatformerActor>() : null;
                    // Forces UpdateAim to use gamepadAim even when the stick is centred.
                    aimInDeadZone = false;
                } else if (!aimInDeadZone) {
                    lockedTarget = LockTarget(gamepadBias, out lockedActorTarget);
                } else {
                    lockedTarget = null;
                }

                // Should always keep gamepadAim for switching back to manual aiming
                if (lockedTarget != null) {
                    Vector2 targetPos = (Vector2)lockedTarget.bounds.center - player.SightPosition;

                    if (lockedActorTarget != null && player.weapon != null) {
                        Vector2 targetVelocity = lockedActorTarget.platformer.velocity;
                        Vector2 leading;
                        float leadingTime;
                        if (MathExt.AimProjectileAtMovingTarget(player.weapon.autoAimSpeed, player.SightPosition, targetPos, targetVelocity, out leading, out leadingTime)) {
                            // Adds velocity times lead time divided by aimRadius. For example, a
                            // velocity of (96, 0) and a lead time of 0.5 shift the aim 1 unit
                            // along x.
                            targetPos += ((targetVelocity * leadingTime) / aimRadius);
                        }
                    }

                    gamepadAim = targetPos;
                } else {
                    gamepadAim = gamepadBias;
                }
            }
            else
            {
                // Keyboard mode treats these as pressed above a value of 0.5.
                feed.jump = jump.state.Value > 0.5f;
                feed.jumpOff = jumpOff.state.Value > 0.5f;
            }

            feed.shoot = fire.state.IsPressed;

            bool meleePressed = melee.state.IsPressed;
            feed.melee = meleePressed && !oldMeleePressed;
            oldMeleePressed = meleePressed;

            if (walkLeftPressed)
            {
                // A walk key held together with melee also sets the matching dash flag. Both
                // directions can be set in the same frame.
                feed.dashLeft = meleePressed;
                feed.moveLeft = true;

                directionPressFrame = 0;
            }
            if (walkRightPressed)
            {
                feed.dashRight = meleePressed;
                feed.moveRight = true;

                directionPressFrame = 0;
            }

            if (directionPressFrame < maxDashingCooldown)
            {
                ++directionPressFrame;
            }

            bool interactPressed = interact.state.IsPressed;
            feed.interact = interactPressed && !oldSubmitPressed;
            oldSubmitPressed = interactPressed;

            // Applied last so that the suppression overrides every earlier assignment.
            if (!canJumpOrInteractAfterPause)
            {
                feed.jump = false;
                feed.jumpOff = false;
                feed.interact = false;
            }
        }

        public override void UpdateAim()
        {
            // Inside the dead zone, gamepad aim is horizontal and follows the walk input. With no
            // walk input the previous x sign is kept, and an x of 0 becomes 1 because Mathf.Sign
            // returns 1 for zero.
            if (gamepad) {
                if (aimInDeadZone) {
                    if (feed.moveLeft) {
                        feed.aim.x = -1;
                    }

                    if (feed.moveRight) {
                        feed.aim.x = 1;
                    }

                    feed.aim.x = Mathf.Sign(feed.aim.x);
                    feed.aim.y = 0;
                }
                else {
                    if (player.weapon != null) {
                        float throwAngle;
                        // With a locked target, tries to solve a ballistic angle from the weapon's
                        // projectile speed and gravity. If no angle is found, it falls back to the
                        // plain aim vector.
                        if (lockedTarget != null && MathExt.GetThrowAngle(gamepadAim, player.weapon.autoAimSpeed, -player.weapon.autoAimGravity, out throwAngle)) {
                            feed.aim = new Vector2(-Mathf.Cos(throwAngle), -Mathf.Sin(throwAngle));
                        } else {
                            feed.aim = gamepadAim;
                        }
                    } else {
                        feed.aim = gamepadAim;
                    }
                }
            } else {
                // In fullscreen, the lower-lag mouse position is used.
                feed.aim = Screen.fullScreen ? Pixelation.Instance.GameLocalMousePositionLessLag : Pixelation.Instance.GameLocalMousePosition;

                // Center the mouse on the player's chest as it is more natural
                if (!player.IsPassenger) {
                    // Shifts the aim by the sight height so the mouse is measured from the chest;
                    // passengers skip this.
                    feed.aim.y -= player.SightPosition.y - transform.position.y;
                }
            }

            if (player.IsPassenger)
            {
                // Turns the relative aim into an absolute position by adding the followed camera
                // target's position.
                feed.aim += (Vector2)SideScroller.Instance.Following.position;
                feed.isAbsoluteAim = true;
            }
            else
            {
                feed.isAbsoluteAim = false;
            }

            // An aim x of exactly 0 leaves the facing direction unchanged.
            if (feed.aim.x < 0)
            {
                player.Direction = CharacterDirection.LEFT;
            }
            else if (feed.aim.x > 0)
            {
                player.Direction = CharacterDirection.RIGHT;
            }
        }

        // gamepadAim is relative to player
        private Collider LockTarget(Vector2 bias, out PlatformerActor lockedActor)
        {
            // Finds colliders on foeMask within 135 units of the sight position. It keeps those
            // that are on screen, have a rigidbody, lie ahead of the aim direction within 16 units
            // of its line, are visible past level obstacles and have no Corpse. It returns the
            // best one by TargetComparer, or null when none qualifies.
            Vector2 halfOfScreen = new Vector2(Pixelation.Instance.pixelWidth, Pixelation.Instance.pixelHeight) / 2f;
            Vector2 screenPosition = SideScroller.Instance.Position;

            lockedActor = null;
            Vector2 basePos = player.SightPosition;
            Collider[] hits = Physics.OverlapSphere(basePos, 45 * 3, foeMask);
            // Mixes the last aim with the new stick bias. If the two cancel out, the normalized
            // vector is zero, every dot product fails, and null is returned.
            Vector2 aimAngle = (gamepadAim + bias).normalized;
            Vector2 aimVert = new Vector2(-aimAngle.y, aimAngle.x);

            targets.Clear();
            for (int i = 0; i < hits.Length; i++)
            {
                var candidateCollider = hits[i];
                Vector2 targetPos = candidateCollider.bounds.center;

                // The visible area is centred on the camera position and spans the pixel width and
                // height.
                if ((targetPos.x < (screenPosition.x - halfOfScreen.x)) ||
                    (targetPos.y < (screenPosition.y - halfOfScreen.y)) ||
                    (targetPos.x > (screenPosition.x + halfOfScreen.x)) ||
                    (targetPos.y > (screenPosition.y + halfOfScreen.y)))
                {
                    continue;
                }

                if (candidateCollider.attachedRigidbody != null &&
                    candidateCollider != null && // need to verify collider is not destroyed
                    Mathf.Abs(Vector2.Dot(aimVert, targetPos - basePos)) < 16 &&
                    Vector2.Dot(aimAngle, targetPos - basePos) > 0)
                {
                    if (Utils.IsVisible(basePos, candidateCollider.bounds.center, GameManager.levelObstacleMask))
                    {
                        var corpse = candidateCollider.GetComponent<Corpse>();

                        if (corpse == null)
                        {
                            targets.Add(candidateCollider);
                        }
                    }
                }
            }

            if (targets.Count == 0) {
                return null;
            }

            targets.Sort(new TargetComparer {
                basePos = basePos,
                aimAngle = aimAngle,
            });

            Collider chosenTarget = targets[0];
            // The filter above guarantees a rigidbody, but it may carry no PlatformerActor,
            // leaving lockedActor null.
            lockedActor = chosenTarget.attachedRigidbody.GetComponent<PlatformerActor>();
            // Emptied so the shared static list keeps no collider references between calls.
            targets.Clear();
            return chosenTarget;
        }

        void OnRenderObject()
        {
            // Only gamepad mode positions the cursor; the mouse otherwise drives it.
            if (!gamepad)
            {
                return;
            }

            // A near-zero aim pushes the cursor far away so it is off screen.
            if (gamepadAim.magnitude < 0.5)
            {
                Pixelation.Instance.cursorPosition = Pixelation.Instance.GameWorldToScreen(player.SightPosition + Vector2.one * 100000);
                return;
            }

            Pixelation.Instance.cursorPosition = Pixelation.Instance.GameWorldToScreen(player.SightPosition + gamepadAim);
        }
	}
}

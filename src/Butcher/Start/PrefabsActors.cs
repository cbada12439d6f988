using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.AI;
using Butcher.Game.Animations;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.SpawnEffects;
using Butcher.Game.UI;
using Butcher.Game.UI.HUDElements;
using Butcher.Game.Weapons;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;

namespace Butcher.Start
{
	/// <summary>
	/// The actor spawns (player, guard, cougar, mech warrior, corpses) and the vehicle with its
	/// wreck. An actor's root carries the body (Rigidbody, Platformer, the hit collider and the
	/// body sprite whose visibility wakes it), the actor and its controller; the "Visual" child
	/// is flipped by Direction and holds the animator and the weapon pivot with the weapon spot.
	/// </summary>
	internal static class PrefabsActors
	{
		/// <summary>
		/// Each name becomes a child sound of DeathSounds whose event path is the folder plus the
		/// lowercased name, so "AfterDrown" plays "event:/actors/afterdrown".
		/// </summary>
		private static readonly string[] deathClips = { "AfterDrown", "Drowning", "LavaScream", "DrownDeath", "Death", "Fatality", "Burn", "ExtremeAgony", "Laugh" };

		/// <summary>
		/// Set at the start of Register and read by Actor and Body, so they must be filled before
		/// the first actor or corpse is built.
		/// </summary>
		private static MultipleAudioClipSet deathSounds;
		private static MultipleAudioClipSet meleeSounds;
		private static SpawnEffect humanEffect;

		public static void Register()
		{
			deathSounds = PrefabAssets.SoundSet("DeathSounds", "event:/actors/", deathClips);
			// SoundSet lowercases each name, giving "event:/actors/melee_hit" and
			// "event:/actors/melee_dry".
			meleeSounds = PrefabAssets.SoundSet("MeleeSounds", "event:/actors/melee_", "Hit", "Dry");
			GameObject effect = PrefabAssets.Asset("HumanSpawnEffect");
			// The effect's audioClip field gets the FMODAudioSource child; the next line fetches
			// the component back to keep it for Actor.
			SceneFields.Set(effect.AddComponent<HumanSpawnEffect>(), "audioClip", PrefabAssets.Sound(effect, "Sound", "event:/spawn/human"));
			humanEffect = effect.GetComponent<HumanSpawnEffect>();

			// Built before the actors because player and guard pass them into Body's corpse
			// fields; cougar and mech pass null.
			Spawn corpse = Corpse("Corpse");
			Spawn burningCorpse = Corpse("BurningCorpse");

			PlatformerActor player = Actor("Player", HostilityClass.PLAYER, new Vector2(8f, 16f), corpse, burningCorpse);
			player.difficultyMod = DifficultyModClass.NONE;
			player.startArmor = 0f;
			player.meleeHurt = 30f;
			player.meleeStrength = 1f;
			SceneFields.Set(player, "hudName", "player1");
			SceneFields.Set(player, "switchToWeaponClips", PrefabAssets.Sound(player.gameObject, "SwitchWeapon", "event:/weapons/switch"));
			player.gameObject.AddComponent<Inventory>();
			PlayerController controller = player.gameObject.AddComponent<PlayerController>();
			controller.canTurnOff = false;
			// Only the Enemy layer, which Body gives to every non-player actor, corpses included.
			SceneFields.Set(controller, "foeMask", PrefabAssets.Mask("Enemy"));

			PlatformerActor guard = Actor("Guard", HostilityClass.ENEMY, new Vector2(8f, 16f), corpse, burningCorpse);
			guard.meleeHurt = 10f;
			guard.meleeStrength = 0.5f;
			AI(guard.gameObject);
			// The others field takes the OthersDetector that AI just added, so AI must run first.
			SceneFields.Set(guard.gameObject.AddComponent<GuardController>(), "others", guard.GetComponent<OthersDetector>());

			PlatformerActor cougar = Actor("Cougar", HostilityClass.ENEMY, new Vector2(16f, 10f), null, null);
			cougar.startHealth = 60f;
			cougar.meleeHurt = 25f;
			cougar.meleeStrength = 1f;
			// Sets the component's value and also stores it, encoded, under the same name in the
			// Spawn's defaultSettings.
			cougar.DefaultWeapon = WeaponName.NONE;
			Default(cougar, "DefaultWeapon", WeaponName.NONE);
			AI(cougar.gameObject);
			CougarController cougarController = cougar.gameObject.AddComponent<CougarController>();
			SceneFields.Set(cougarController, "attackScreams", PrefabAssets.Sound(cougar.gameObject, "AttackScreams", "event:/actors/cougar_attack"));
			SceneFields.Set(cougarController, "animator", cougar.transform.Find("Visual").GetComponent<Animator>());

			// Gets no Fear or OthersDetector: only WaypointFollower and AIUtils are added below,
			// with its own walker and controller.
			PlatformerActor mech = Actor("MechWarrior", HostilityClass.ENEMY, new Vector2(20f, 24f), null, null);
			mech.startHealth = 800f;
			mech.maxHealth = 800f;
			mech.canBeSpiked = false;
			mech.canScream = false;
			mech.meleeHurt = 40f;
			mech.meleeStrength = 2f;
			mech.corpseProbability = 0f;
			mech.DefaultWeapon = WeaponName.NONE;
			Default(mech, "DefaultWeapon", WeaponName.NONE);
			HeavyWalker walker = mech.gameObject.AddComponent<HeavyWalker>();
			SceneFields.Set(walker, "landSound", PrefabAssets.Sound(mech.gameObject, "Land", "event:/actors/mech_land"));
			mech.gameObject.AddComponent<WaypointFollower>();
			mech.gameObject.AddComponent<AIUtils>();
			// The walker is added first so the controller's heavyWalker field can point at it.
			SceneFields.Set(mech.gameObject.AddComponent<MechWarriorController>(), "heavyWalker", walker);
			SceneFields.Set(mech.gameObject.AddComponent<Shock>(), "shockSounds", PrefabAssets.Sound(mech.gameObject, "ShockSounds", "event:/actors/mech_shock"));

			Vehicle();
		}

		private static void Default(Component component, string property, object value)
		{
			// Finds the Spawn on the same object, so it only works for components on the spawn
			// root; the value is kept as the string Spawner.PropertyToBase64 returns, keyed by the
			// property name.
			component.GetComponent<Spawn>().defaultSettings[property] = Spawner.PropertyToBase64(value);
		}

		/// <summary>
		/// The AI helpers a guard or cougar looks up on its own object, before its controller, whose
		/// OnEnable starts sensing through AIUtils.
		/// </summary>
		private static void AI(GameObject go)
		{
			go.AddComponent<Fear>();
			go.AddComponent<OthersDetector>();
			go.AddComponent<WaypointFollower>();
			go.AddComponent<AIUtils>();
		}

		private static PlatformerActor Actor(string name, HostilityClass hostility, Vector2 size, Spawn corpse, Spawn burningCorpse)
		{
			// Every actor is in the "actors" category, not static by default, with a guid derived
			// from its name.
			Spawn spawn = PrefabAssets.NewSpawn(name, "actors", false);
			spawn.spawnEffect = humanEffect;
			return Body(spawn.gameObject, hostility, size, corpse, burningCorpse);
		}

		private static PlatformerActor Body(GameObject go, HostilityClass hostility, Vector2 size, Spawn corpse, Spawn burningCorpse)
		{
			// Layer throws if the name is missing, so project settings must be applied before this
			// runs; corpses, built as ENEMY, land on the Enemy layer too.
			go.layer = PrefabAssets.Layer(hostility == HostilityClass.PLAYER ? "Player" : "Enemy");
			go.tag = hostility == HostilityClass.PLAYER ? "Player" : "Enemy";
			PrefabAssets.Body(go, true);
			// The box centre is at half the height so its bottom sits at the origin: an 8x16 body
			// spans y 0 to 16, matching the sprite's pivot at its bottom edge.
			PrefabAssets.Box(go, size, new Vector2(0f, size.y * 0.5f), false).sharedMaterial = LevelAssets.Flesh;
			// The casts truncate, so sizes are meant to be whole pixels.
			PrefabAssets.Art(go, (int)size.x, (int)size.y, 0.5f, 0f);
			go.AddComponent<RelativeOrder>().order = 2;
			ComplexObject complex = go.AddComponent<ComplexObject>();
			complex.sortingLayerName = "Default";

			// For an 8x16 body the pivot sits at y 9.6, the weapon spot 2 ahead of it, and the aim
			// point at y 12; pivot and spot live under Visual so they flip with it.
			GameObject visual = PrefabAssets.Child(go, "Visual", Vector2.zero);
			Animator animator = visual.AddComponent<Animator>();
			GameObject pivot = PrefabAssets.Child(visual, "WeaponPivot", new Vector2(0f, size.y * 0.6f));
			GameObject weaponSpot = PrefabAssets.Child(pivot, "WeaponSpot", new Vector2(2f, 0f));
			GameObject aimPoint = PrefabAssets.Child(go, "AimPoint", new Vector2(0f, size.y * 0.75f));

			// Gets the same size and centre as the hit box above.
			Platformer platformer = go.AddComponent<Platformer>();
			SceneFields.Set(platformer, "size", size);
			SceneFields.Set(platformer, "center", new Vector2(0f, size.y * 0.5f));
			SceneFields.Set(platformer, "materialSounds", PrefabAssets.Sound(go, "MaterialSounds", "event:/actors/steps"));

			ActorAnimation animation = go.AddComponent<ActorAnimation>();
			SceneFields.Set(animation, "animator", animator);
			SceneFields.Set(animation, "aimPoint", aimPoint.transform);
			SceneFields.Set(animation, "weaponPivot", pivot.transform);

			go.AddComponent<EventObject>();

			// Added after every component and child it is given, so all its references below
			// already exist.
			PlatformerActor actor = go.AddComponent<PlatformerActor>();
			SceneFields.Set(actor, "hostility", hostility);
			SceneFields.Set(actor, "visual", visual.transform);
			SceneFields.Set(actor, "weaponSpot", weaponSpot.transform);
			SceneFields.Set(actor, "gibParticle", PrefabsParticles.Gib);
			SceneFields.Set(actor, "explosionPart", PrefabsParticles.BurningPart);
			SceneFields.Set(actor, "corpse", corpse);
			SceneFields.Set(actor, "burningCorpse", burningCorpse);
			actor.deathSounds = deathSounds;
			SceneFields.Set(actor, "meleeSounds", meleeSounds);
			// Every actor starts with the assault rifle; cougar, mech and corpses override it to
			// NONE both here and in defaultSettings.
			actor.DefaultWeapon = WeaponName.ASSAULT_RIFLE;
			// The body's landing speed after a fall of h pixels is sqrt(2 * 0.035 * h): falls of up to
			// 128 pixels (16 tiles) are safe, from 228 pixels (the body's top fall speed) they kill.
			actor.minUnsafeFallSpeed = 3f;
			actor.maxUnsafeFallSpeed = 4f;
			return actor;
		}

		/// <summary>
		/// The body left by a dead actor, spawned by PlatformerActor.SpawnCorpse: a weaponless
		/// actor in agony, with its bowels.
		/// </summary>
		private static Spawn Corpse(string name)
		{
			Spawn spawn = PrefabAssets.NewSpawn(name, "corpses", false);
			// A corpse is a 12x6 enemy-side body with null corpse references and corpseProbability
			// 0, so it leaves no corpse of its own.
			PlatformerActor actor = Body(spawn.gameObject, HostilityClass.ENEMY, new Vector2(12f, 6f), null, null);
			SceneFields.Set(actor, "isCorpse", true);
			actor.startHealth = 40f;
			actor.corpseProbability = 0f;
			actor.canScream = false;
			actor.DefaultWeapon = WeaponName.NONE;
			Default(actor, "DefaultWeapon", WeaponName.NONE);
			// Hung under Visual so it flips with the body; it starts inactive and is handed to
			// Emboweled as its only bowels entry.
			GameObject bowels = PrefabAssets.Child(actor.transform.Find("Visual").gameObject, "Bowels", new Vector2(2f, 1f));
			PrefabAssets.Art(bowels, 6, 2);
			bowels.SetActive(false);
			spawn.gameObject.AddComponent<Corpse>();
			SceneFields.Set(spawn.gameObject.AddComponent<Emboweled>(), "bowels", new[] { bowels });
			spawn.gameObject.AddComponent<CorpseController>();
			return spawn;
		}

		/// <summary>
		/// The vehicle: a solid body moved by forces, the seats, the door, its own gun, the trigger
		/// through which actors get in, the crusher that runs actors over, and a small health HUD.
		/// </summary>
		private static void Vehicle()
		{
			// Built first because the vehicle's destroyedVariants field references this spawn.
			Spawn wreck = PrefabAssets.NewSpawn("VehicleWreck", "objects", false);
			GameObject wreckObject = wreck.gameObject;
			wreckObject.layer = PrefabAssets.Layer("PhysicalNoOneWay");
			PrefabAssets.Body(wreckObject, false);
			PrefabAssets.Box(wreckObject, new Vector2(12f, 8f), Vector2.zero, false);
			// Four 12x8 variant children, all given to Destructible.
			GameObject[] parts = new GameObject[4];
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = PrefabAssets.Child(wreckObject, "Part" + i, Vector2.zero);
				PrefabAssets.Art(parts[i], 12, 8);
			}
			Destructible destructible = wreckObject.AddComponent<Destructible>();
			SceneFields.Set(destructible, "variants", parts);
			SceneFields.Set(destructible, "breakSound", PrefabAssets.Sound(wreckObject, "Break", "event:/objects/break"));

			Spawn spawn = PrefabAssets.NewSpawn("Vehicle", "actors", false);
			GameObject go = spawn.gameObject;
			go.layer = PrefabAssets.Layer("Destroyable");
			Rigidbody body = PrefabAssets.Body(go, false);
			// The body may move in x and y and turn only about z.
			body.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			// Hull 48x20 centred at y 10, so it spans y 0 to 20.
			PrefabAssets.Box(go, new Vector2(48f, 20f), new Vector2(0f, 10f), false);

			GameObject visuals = PrefabAssets.Child(go, "Visuals", Vector2.zero);
			GameObject rotation = PrefabAssets.Child(visuals, "Rotation", Vector2.zero);
			GameObject healthy = PrefabAssets.Child(rotation, "Healthy", new Vector2(0f, 10f));
			PrefabAssets.Art(healthy, 48, 20);
			GameObject engine = PrefabAssets.Child(rotation, "Engine", new Vector2(-24f, 6f));
			Animator engineAnimator = engine.AddComponent<Animator>();
			PrefabAssets.Art(engine, 8, 8);
			engine.SetActive(false);
			// Two seats, mirrored 8 either side of centre.
			Transform[] seats = { PrefabAssets.Child(rotation, "Seat0", new Vector2(8f, 8f)).transform, PrefabAssets.Child(rotation, "Seat1", new Vector2(-8f, 8f)).transform };
			Transform door = PrefabAssets.Child(go, "Door", new Vector2(0f, -2f)).transform;
			// Above the hull (its top is at 20), so the gun's shots do not start inside the vehicle.
			Transform weaponAim = PrefabAssets.Child(rotation, "WeaponAim", new Vector2(12f, 24f)).transform;

			GameObject gunObject = PrefabAssets.Child(weaponAim.gameObject, "Gun", Vector2.zero);
			// Pivot at the left edge, so the 12-wide sprite reaches forward from WeaponAim and the
			// muzzle at x 12 is its tip.
			PrefabAssets.Art(gunObject, 12, 4, 0f, 0.5f);
			Weapon gun = gunObject.AddComponent<Weapon>();
			gun.muzzle = PrefabAssets.Child(gunObject, "Muzzle", new Vector2(12f, 0f)).transform;
			gun.weaponName = WeaponName.ASSAULT_RIFLE;
			gun.fireMode = Weapon.FireMode.FULL_AUTO;
			// The gun never runs dry; it fires a shot every 6 frames at most, doing 8 hurt per
			// bullet.
			gun.consumeAmmo = false;
			gun.isRemote = true;
			gun.bulletHurt = 8f;
			SceneFields.Set(gun, "shotDelayFrames", 6);
			gunObject.AddComponent<HitscanGun>();

			GameObject crush = PrefabAssets.Child(go, "Crusher", Vector2.zero);
			// A trigger 52x22 around the 48x20 hull: 2 past each end and 1 above and below.
			PrefabAssets.Box(crush, new Vector2(52f, 22f), new Vector2(0f, 10f), true);
			crush.AddComponent<VehicleCrusher>();

			GameObject interaction = PrefabAssets.Child(go, "Interaction", Vector2.zero);
			interaction.layer = PrefabAssets.Layer("InteractiveObjects");
			// Larger still, 56x28, so actors are found 4 past each end of the hull.
			PrefabAssets.Box(interaction, new Vector2(56f, 28f), new Vector2(0f, 10f), true);

			GameObject pickUpArea = PrefabAssets.Child(go, "PlayerPickUpArea", Vector2.zero);
			pickUpArea.layer = PrefabAssets.Layer("Player");
			PrefabAssets.Box(pickUpArea, new Vector2(48f, 20f), new Vector2(0f, 10f), true);
			// Same size as the hull on the Player layer, inactive until the vehicle turns it on.
			pickUpArea.SetActive(false);

			Vehicle vehicle = go.AddComponent<Vehicle>();
			SceneFields.Set(vehicle, "hudPrefab", VehicleHud());
			// The HUD sits 28 above the origin, 8 above the hull's top.
			SceneFields.Set(vehicle, "offset", new Vector2(0f, 28f));
			SceneFields.Set(vehicle, "healthyVariant", healthy);
			SceneFields.Set(vehicle, "sittingPlaces", seats);
			SceneFields.Set(vehicle, "doorPosition", door);
			vehicle.visuals = visuals.transform;
			vehicle.rotation = rotation.transform;
			SceneFields.Set(vehicle, "weaponAim", weaponAim);
			SceneFields.Set(vehicle, "crushCollider", crush);
			SceneFields.Set(vehicle, "destroyedVariants", wreck);
			SceneFields.Set(vehicle, "weapon", gun);
			SceneFields.Set(vehicle, "engineAnimator", engineAnimator);
			SceneFields.Set(vehicle, "playerPickUpArea", pickUpArea.GetComponent<Collider>());
			// One engine sound shared by the vehicle and VehicleEngines.
			FMODAudioSource engineSound = PrefabAssets.Sound(go, "EngineSound", "event:/vehicles/engine");
			SceneFields.Set(vehicle, "engineSound", engineSound);
			SceneFields.Set(vehicle, "damageSound", PrefabAssets.Sound(go, "DamageSound", "event:/vehicles/damage"));
			SceneFields.Set(vehicle, "sirenSound", PrefabAssets.Sound(go, "SirenSound", "event:/vehicles/siren"));

			VehicleInteraction vehicleInteraction = interaction.AddComponent<VehicleInteraction>();
			SceneFields.Set(vehicleInteraction, "parent", vehicle);
			// Only actors on the Player and Enemy layers count for getting in.
			SceneFields.Set(vehicleInteraction, "actorLayer", PrefabAssets.Mask("Player", "Enemy"));

			// Sits on the Healthy child; one exhaust at the rear, emitting backwards and slightly
			// up.
			VehicleEngines engines = healthy.AddComponent<VehicleEngines>();
			SceneFields.Set(engines, "parent", vehicle);
			SceneFields.Set(engines, "exhausts", new[] { PrefabAssets.Child(rotation, "Exhaust", new Vector2(-24f, 4f)).transform });
			SceneFields.Set(engines, "exhaustVelocities", new[] { new Vector2(-0.5f, 0.2f) });
			SceneFields.Set(engines, "engineSound", engineSound);
		}

		/// <summary>
		/// The vehicle's own HUD above it: its health, on a canvas of its own.
		/// </summary>
		private static HUD VehicleHud()
		{
			// Made with Asset, so it is not loadable by path and exists only as this reference.
			GameObject root = PrefabAssets.Asset("VehicleHUD");
			root.AddComponent<Canvas>();
			HUD hud = root.AddComponent<HUD>();
			hud.hudName = string.Empty;
			PrefabAssets.Child(root, "label", Vector2.zero).AddComponent<Text>().text = "vehicle:";
			GameObject health = PrefabAssets.Child(root, "health", Vector2.zero);
			health.AddComponent<Text>();
			HUDTextValue value = health.AddComponent<HUDTextValue>();
			// One entry, binding the HUD field name "health" to the text value shown.
			hud.entries = new[] { new HUD.HUDEntry { fieldName = "health", values = new HUDValue[] { value } } };
			return hud;
		}
	}
}

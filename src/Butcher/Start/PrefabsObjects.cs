/*
 * Builds the spawnable level objects and pickups when Register is called, one small builder method
 * per prefab. Level objects start from Object, which makes a spawn in a category and can set its
 * layer. The builders then add boxes, art, child objects and components, and fill component fields
 * by name with SceneFields.Set. Pickups call NewSpawn directly so they can attach a shared spawn
 * effect. The keys array is shared by KeySwitch and the key pickups, and Teleport reads
 * PrefabsParticles.Gib, so particle registration has to run before this Register.
 */
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Components;
using Butcher.Game.Effects;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Objects.Circuit;
using Butcher.Game.PickUps;
using Butcher.Game.SpawnEffects;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Start
{
	/// <summary>
	/// The level objects (circuit elements, triggers, doors, hazards, water, checkpoints, portals,
	/// sounds) and the pickups. Objects are static spawns by default, so circuits can connect them.
	/// </summary>
	internal static class PrefabsObjects
	{
		/// <summary>
		/// KeySwitch hands this same array to spriteVariantsToItems and sizes its sprite arrays
		/// from its length, and PickUps makes one key pickup per entry, so adding a key here adds
		/// both a switch variant and a pickup.
		/// </summary>
		private static readonly InventoryItem[] keys = { InventoryItem.RED_KEY, InventoryItem.BLUE_KEY, InventoryItem.GREEN_KEY, InventoryItem.YELLOW_KEY, InventoryItem.VIOLET_KEY };

		public static void Register()
		{
			Logic<And>("And");
			Logic<Or>("Or");
			Logic<Not>("Not");
			Logic<Xor>("Xor");
			Logic<Delay>("Delay");
			Logic<Generator>("Generator");
			Logic<Starter>("Starter");
			Logic<StartArena>("StartArena");
			Logic<EndArena>("EndArena");
			Logic<MusicBox>("MusicBox");
			Logic<MassSpawner>("MassSpawner");
			Logic<DeathTrigger>("DeathTrigger");
			Logic<PickUpTrigger>("PickUpTrigger");

			// A plain switch gets one sprite variant, and KeySwitch gets one per key.
			Switch("Switch", false);
			Switch("KeySwitch", true);
			Trigger();
			Door();
			Checkpoint();
			Water();
			Spikes();
			Shield();
			Saw();
			Piranhas();
			SmelterPump();
			TrainCar();
			Teleport();
			Portal();
			AmbientSound();
			Alarm();
			PickUps();
		}

		/// <summary>
		/// A null layer leaves the object on whatever layer NewSpawn gave it, as for circuit
		/// elements, checkpoints, portals, alarms and sounds.
		/// </summary>
		private static GameObject Object(string name, string category, string layer)
		{
			GameObject go = PrefabAssets.NewSpawn(name, category, true).gameObject;
			if (layer != null)
			{
				go.layer = PrefabAssets.Layer(layer);
			}
			return go;
		}

		/// <summary>
		/// A circuit element with no body: gates, timers, arena and music markers, spawn groups.
		/// </summary>
		private static void Logic<T>(string name) where T : Component
		{
			// No layer and no Box: a logic element gets only 8x8 art and the component T.
			GameObject go = Object(name, "circuit", null);
			PrefabAssets.Art(go, 8, 8);
			go.AddComponent<T>();
		}

		private static void Switch(string name, bool requireItem)
		{
			// The variant count sizes every sprite array below: 5 for KeySwitch, one per key, and
			// 1 for Switch.
			int variants = requireItem ? keys.Length : 1;
			GameObject go = Object(name, "objects", "InteractiveObjects");
			PrefabAssets.Box(go, new Vector2(16f, 16f), Vector2.zero, true);
			PrefabAssets.Art(go, 8, 8);
			go.AddComponent<SpriteAnimation>();
			GameObject hint = PrefabAssets.Child(go, "Hint", new Vector2(0f, 10f));
			Switch button = go.AddComponent<Switch>();
			SceneFields.Set(button, "actorLayer", PrefabAssets.Mask("Player"));
			// Each variant gets two on-sprites and two off-sprites but one inactive sprite, so
			// KeySwitch gets 10, 10 and 5 blanks and Switch gets 2, 2 and 1.
			SceneFields.Set(button, "activeOnSprites", PrefabAssets.Blanks(variants * 2, 8, 8));
			SceneFields.Set(button, "activeOffSprites", PrefabAssets.Blanks(variants * 2, 8, 8));
			SceneFields.Set(button, "inactiveSprites", PrefabAssets.Blanks(variants, 8, 8));
			// The colors alternate, green at even and red at odd indices, and there are two more
			// of them than active sprites: 12 for KeySwitch and 4 for Switch.
			Color[] colors = new Color[variants * 2 + 2];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = i % 2 == 0 ? Color.green : Color.red;
			}
			SceneFields.Set(button, "highlightColors", colors);
			SceneFields.Set(button, "hoverSounds", PrefabAssets.Sound(go, "HoverSounds", "event:/objects/switch_hover"));
			SceneFields.Set(button, "actionSounds", PrefabAssets.Sound(go, "ActionSounds", "event:/objects/switch"));
			SceneFields.Set(button, "failSounds", PrefabAssets.Sound(go, "FailSounds", "event:/objects/switch_fail"));
			SceneFields.Set(button, "hint", PrefabAssets.Art(hint, 4, 4));
			button.RequireItem = requireItem;
			// A plain switch gets an empty array rather than null, so the field is always set.
			button.spriteVariantsToItems = requireItem ? keys : new InventoryItem[0];
			go.AddComponent<EventObject>();
		}

		private static void Trigger()
		{
			GameObject go = Object("Trigger", "circuit", null);
			// A 128x128 box centred on the origin; actorMask limits it to the Player layer.
			PrefabAssets.Box(go, new Vector2(128f, 128f), Vector2.zero, true);
			SceneFields.Set(go.AddComponent<Trigger>(), "actorMask", PrefabAssets.Mask("Player"));
			go.AddComponent<EventObject>();
		}

		private static void Door()
		{
			GameObject go = Object("Door", "objects", "LevelObstacle");
			PrefabAssets.Body(go, true);
			// The 8x32 box is raised by half its height and the art pivots at bottom centre (0.5,
			// 0), so both stand on the object's position instead of being centred on it.
			PrefabAssets.Box(go, new Vector2(8f, 32f), new Vector2(0f, 16f), false);
			PrefabAssets.Art(go, 8, 32, 0.5f, 0f);
			go.AddComponent<Door>();
		}

		private static void Checkpoint()
		{
			GameObject go = Object("Checkpoint", "objects", null);
			// Same bottom-anchored layout as the door: a 16x16 box at height 8 spans 0 to 16.
			PrefabAssets.Box(go, new Vector2(16f, 16f), new Vector2(0f, 8f), true);
			PrefabAssets.Art(go, 8, 16, 0.5f, 0f);
			go.AddComponent<Animator>();
			Checkpoint checkpoint = go.AddComponent<Checkpoint>();
			SceneFields.Set(checkpoint, "activationSounds", PrefabAssets.Sound(go, "ActivationSounds", "event:/objects/checkpoint"));
			SceneFields.Set(checkpoint, "destructionSounds", PrefabAssets.Sound(go, "DestructionSounds", "event:/objects/checkpoint_destroy"));
			// Players respawn 2 units above the checkpoint's origin.
			SceneFields.Set(checkpoint, "respawnOffset", new Vector2(0f, 2f));
		}

		private static void Water()
		{
			GameObject go = Object("Water", "objects", "Water");
			PrefabAssets.Box(go, new Vector2(64f, 32f), Vector2.zero, true);
			PrefabAssets.Art(go, 64, 32);
			go.AddComponent<Buoyancy>();
		}

		/// <summary>
		/// Spikes impale or hurt what falls on them through their HookCore trigger.
		/// </summary>
		private static void Spikes()
		{
			GameObject go = Object("Spikes", "objects", "Dangers");
			// The 12x4 box is narrower and lower than the 16x8 art.
			PrefabAssets.Box(go, new Vector2(12f, 4f), Vector2.zero, true);
			SpriteRenderer renderer = PrefabAssets.Art(go, 16, 8);
			HookCore hook = go.AddComponent<HookCore>();
			// HookCore and Spikes share one SpriteRenderer, and Spikes also takes the HookCore, so
			// the hook has to be added before its field is set on spikes.
			SceneFields.Set(hook, "spriteRenderer", renderer);
			Spikes spikes = go.AddComponent<Spikes>();
			SceneFields.Set(spikes, "hookCore", hook);
			SceneFields.Set(spikes, "spriteRenderer", renderer);
			// Two normal and two bloody frames, the same 16x8 size as the art.
			SceneFields.Set(spikes, "normalSprites", PrefabAssets.Blanks(2, 16, 8));
			SceneFields.Set(spikes, "bloodSprites", PrefabAssets.Blanks(2, 16, 8));
		}

		/// <summary>
		/// A shield that stops shots and sparks where it is hit.
		/// </summary>
		private static void Shield()
		{
			GameObject go = Object("Shield", "objects", "Shield");
			// Bottom-anchored like the door: a 4x24 box raised 12.
			PrefabAssets.Box(go, new Vector2(4f, 24f), new Vector2(0f, 12f), false);
			PrefabAssets.Art(go, 4, 24, 0.5f, 0f);
			Shield shield = go.AddComponent<Shield>();
			SceneFields.Set(shield, "ohHitSound", PrefabAssets.Sound(go, "HitSound", "event:/objects/shield_hit"));
			SceneFields.Set(shield, "animator", go.AddComponent<Animator>());
		}

		private static void Saw()
		{
			GameObject go = Object("Saw", "objects", "Dangers");
			// The body is kept so it can be passed to the Saw by reference below.
			Rigidbody body = PrefabAssets.Body(go, true);
			PrefabAssets.Box(go, new Vector2(24f, 24f), Vector2.zero, true);
			PrefabAssets.Art(go, 24, 24);
			PaintableObject paintable = go.AddComponent<PaintableObject>();
			// The engine animator sits on its own child at the saw's centre, apart from the root
			// art.
			GameObject engine = PrefabAssets.Child(go, "Engine", Vector2.zero);
			Animator engineAnimator = engine.AddComponent<Animator>();
			Saw saw = go.AddComponent<Saw>();
			SceneFields.Set(saw, "cutSounds", PrefabAssets.Sound(go, "CutSounds", "event:/objects/saw_cut"));
			// Reacts to both the Player and Enemy layers, whereas switches and triggers take only
			// Player.
			SceneFields.Set(saw, "actorLayer", PrefabAssets.Mask("Player", "Enemy"));
			SceneFields.Set(saw, "engineAnimator", engineAnimator);
			SceneFields.Set(saw, "rigidbody", body);
			SceneFields.Set(saw, "paintableObject", paintable);
			// SawAnimation is a second component on the same object, with its own two movement
			// sound sets.
			SawAnimation animation = go.AddComponent<SawAnimation>();
			SceneFields.Set(animation, "movementSounds1", PrefabAssets.Sound(go, "MovementSounds1", "event:/objects/saw_move1"));
			SceneFields.Set(animation, "movementSounds2", PrefabAssets.Sound(go, "MovementSounds2", "event:/objects/saw_move2"));
		}

		private static void Piranhas()
		{
			// Filed under actors, not objects, with no layer or root art; its sprites and material
			// go to the Piranhas component instead.
			GameObject go = Object("Piranhas", "actors", null);
			PrefabAssets.Box(go, new Vector2(64f, 64f), Vector2.zero, true);
			Piranhas piranhas = go.AddComponent<Piranhas>();
			SceneFields.Set(piranhas, "biteSound", PrefabAssets.Sound(go, "BiteSound", "event:/actors/piranha_bite"));
			SceneFields.Set(piranhas, "attackSound", PrefabAssets.Sound(go, "AttackSound", "event:/actors/piranha_attack"));
			SceneFields.Set(piranhas, "splashSound", PrefabAssets.Sound(go, "SplashSound", "event:/actors/piranha_splash"));
			SceneFields.Set(piranhas, "fishSprite", PrefabAssets.Blank(4, 2));
			SceneFields.Set(piranhas, "attackSprites", PrefabAssets.Blanks(2, 4, 2));
			SceneFields.Set(piranhas, "material", new Material(Shader.Find("Sprites/Default")));
		}

		private static void SmelterPump()
		{
			// The pump has no collider.
			GameObject go = Object("SmelterPump", "objects", null);
			PrefabAssets.Art(go, 32, 32);
			// The lava strip sits 12 units below centre, 32x8, with its own material.
			GameObject lava = PrefabAssets.Child(go, "Lava", new Vector2(0f, -12f));
			SpriteRenderer lavaRenderer = PrefabAssets.Art(lava, 32, 8);
			lavaRenderer.material = new Material(Shader.Find("Sprites/Default"));
			GameObject pump = PrefabAssets.Child(go, "Pump", Vector2.zero);
			Animator pumpAnimator = pump.AddComponent<Animator>();
			SpriteRenderer[] temperature = new SpriteRenderer[3];
			// Three 4x4 gauges spaced 8 apart at height 12: x is -8, 0 and 8 for i = 0, 1 and 2.
			for (int i = 0; i < temperature.Length; i++)
			{
				temperature[i] = PrefabAssets.Art(PrefabAssets.Child(go, "Temperature" + i, new Vector2(-8f + i * 8f, 12f)), 4, 4);
			}
			SmelterPump smelter = go.AddComponent<SmelterPump>();
			SceneFields.Set(smelter, "lavaRenderer", lavaRenderer);
			SceneFields.Set(smelter, "pumpAnimator", pumpAnimator);
			// Smoke comes out at the top (y 16) and sparks between the centre and the lava (y -8).
			SceneFields.Set(smelter, "smokeEmitPos", PrefabAssets.Child(go, "SmokeEmit", new Vector2(0f, 16f)).transform);
			SceneFields.Set(smelter, "sparkEmitPos", PrefabAssets.Child(go, "SparkEmit", new Vector2(0f, -8f)).transform);
			SceneFields.Set(smelter, "temperatureSprites", temperature);
			SceneFields.Set(smelter, "pumpEngine", PrefabAssets.Sound(go, "PumpEngine", "event:/objects/pump_engine"));
			SceneFields.Set(smelter, "steamSound", PrefabAssets.Sound(go, "SteamSound", "event:/objects/pump_steam"));
			SceneFields.Set(smelter, "closeSound", PrefabAssets.Sound(go, "CloseSound", "event:/objects/pump_close"));
			go.AddComponent<EventObject>();
		}

		/// <summary>
		/// A train car: a moving platform that actors stand on.
		/// </summary>
		private static void TrainCar()
		{
			GameObject go = Object("TrainCar", "objects", "LevelObstacle");
			PrefabAssets.Body(go, true);
			// Bottom-anchored: a 64x16 box raised 8.
			PrefabAssets.Box(go, new Vector2(64f, 16f), new Vector2(0f, 8f), false);
			// Two 64x16 looks on separate children, both at the box centre; TrainCar gets the
			// array as its variants.
			GameObject[] variants = new GameObject[2];
			for (int i = 0; i < variants.Length; i++)
			{
				variants[i] = PrefabAssets.Child(go, "Variant" + i, new Vector2(0f, 8f));
				PrefabAssets.Art(variants[i], 64, 16);
			}
			// The engine sits at x -32, the left edge of the 64-wide car.
			GameObject engine = PrefabAssets.Child(go, "Engine", new Vector2(-32f, 8f));
			TrainCar car = go.AddComponent<TrainCar>();
			SceneFields.Set(car, "variants", variants);
			SceneFields.Set(car, "engineAnimator", engine.AddComponent<Animator>());
		}

		private static void Teleport()
		{
			GameObject go = Object("Teleport", "objects", null);
			// Bottom-anchored: a 16x24 box raised 12.
			PrefabAssets.Box(go, new Vector2(16f, 24f), new Vector2(0f, 12f), true);
			PrefabAssets.Art(go, 16, 24, 0.5f, 0f);
			// The active animation child is centred at y 12, the middle of the 24-high body, with
			// two 16x24 frames.
			GameObject animation = PrefabAssets.Child(go, "ActiveAnimation", new Vector2(0f, 12f));
			PrefabAssets.Art(animation, 16, 24);
			SpriteAnimation spriteAnimation = animation.AddComponent<SpriteAnimation>();
			SceneFields.Set(spriteAnimation, "spriteFrames", PrefabAssets.Blanks(2, 16, 24));
			Teleport teleport = go.AddComponent<Teleport>();
			SceneFields.Set(teleport, "teleportSounds", PrefabAssets.Sound(go, "TeleportSounds", "event:/objects/teleport"));
			SceneFields.Set(teleport, "goreSounds", PrefabAssets.Sound(go, "GoreSounds", "event:/objects/teleport_gore"));
			SceneFields.Set(teleport, "teleportActive", PrefabAssets.Sound(go, "TeleportActive", "event:/objects/teleport_active"));
			// Two 2x2 lights side by side at x -4 and 4, at y 26, just above the 24-high body.
			SceneFields.Set(teleport, "checkedLight", PrefabAssets.Art(PrefabAssets.Child(go, "CheckedLight", new Vector2(-4f, 26f)), 2, 2));
			SceneFields.Set(teleport, "uncheckedLight", PrefabAssets.Art(PrefabAssets.Child(go, "UncheckedLight", new Vector2(4f, 26f)), 2, 2));
			SceneFields.Set(teleport, "activeAnimation", spriteAnimation);
			// Gib is assigned in PrefabsParticles.Register; until that runs this reads null.
			SceneFields.Set(teleport, "gibParticle", PrefabsParticles.Gib);
			SceneFields.Set(teleport, "inactiveColor", new Color(0.5f, 0.5f, 0.5f));
			SceneFields.Set(teleport, "activeColor", Color.white);
			go.AddComponent<EventObject>();
		}

		/// <summary>
		/// A portal: its trigger child hands entering bodies to the portal, which moves them to the
		/// target portal with its own spawn effect.
		/// </summary>
		private static void Portal()
		{
			// The effect is built as its own asset before the portal so the portal can reference
			// it.
			GameObject effectObject = PrefabAssets.Asset("PortalSpawnEffect");
			PortalSpawnEffect effect = effectObject.AddComponent<PortalSpawnEffect>();
			SceneFields.Set(effect, "audioClip", PrefabAssets.Sound(effectObject, "Sound", "event:/spawn/portal"));

			GameObject go = Object("Portal", "objects", null);
			PrefabAssets.Art(go, 16, 32, 0.5f, 0f);
			// The root has no collider: the 8x24 box sits on a Trigger child centred at y 16, and
			// it is the only entry in the portal's colliders array.
			GameObject trigger = PrefabAssets.Child(go, "Trigger", new Vector2(0f, 16f));
			Collider triggerBox = PrefabAssets.Box(trigger, new Vector2(8f, 24f), Vector2.zero, true);
			GameObject animation = PrefabAssets.Child(go, "Animation", new Vector2(0f, 16f));
			SpriteRenderer animationSprite = PrefabAssets.Art(animation, 16, 32);
			Animator animator = animation.AddComponent<Animator>();
			GameObject activeLight = PrefabAssets.Child(go, "ActiveLight", new Vector2(0f, 16f));
			SpriteRenderer lightSprite = PrefabAssets.Art(activeLight, 32, 32);

			Portal portal = go.AddComponent<Portal>();
			SceneFields.Set(portal, "portalAnimator", animator);
			SceneFields.Set(portal, "activeLight", activeLight);
			SceneFields.Set(portal, "spawnEffect", effect);
			SceneFields.Set(portal, "colliders", new[] { triggerBox });
			SceneFields.Set(portal, "animationSprite", animationSprite);
			SceneFields.Set(portal, "lightSprite", lightSprite);
			SceneFields.Set(portal, "inColor", new Color(0f, 0f, 1f));
			SceneFields.Set(portal, "outColor", Color.red);
			SceneFields.Set(portal, "brokenColor", new Color(0.5f, 0.5f, 0.5f));
			// PortalTrigger is added last because it needs the finished Portal as its
			// parentPortal.
			SceneFields.Set(trigger.AddComponent<PortalTrigger>(), "parentPortal", portal);
		}

		private static void AmbientSound()
		{
			// A sound-only spawn with no collider, art or layer.
			GameObject go = Object("AmbientSound", "sounds", null);
			go.AddComponent<FMODAudioSource>();
			go.AddComponent<AmbientSound>();
		}

		/// <summary>
		/// A blinking alarm light.
		/// </summary>
		private static void Alarm()
		{
			GameObject go = Object("Alarm", "objects", null);
			PrefabAssets.Art(go, 8, 8);
			// Two 8x8 frames animate the body; the light child has two 32x32 sprites and a
			// Light2D, all handed to AlarmAnimation.
			SpriteAnimation animation = go.AddComponent<SpriteAnimation>();
			SceneFields.Set(animation, "spriteFrames", PrefabAssets.Blanks(2, 8, 8));
			GameObject light = PrefabAssets.Child(go, "Light", Vector2.zero);
			SpriteRenderer lightRenderer = PrefabAssets.Art(light, 32, 32);
			AlarmAnimation alarm = go.AddComponent<AlarmAnimation>();
			SceneFields.Set(alarm, "spriteAnimation", animation);
			SceneFields.Set(alarm, "lightSprites", PrefabAssets.Blanks(2, 32, 32));
			SceneFields.Set(alarm, "light", light.AddComponent<Light2D>());
			SceneFields.Set(alarm, "lightRenderer", lightRenderer);
		}

		private static void PickUps()
		{
			// One PickupSpawnEffect asset is built here and given to every pickup below.
			GameObject effectObject = PrefabAssets.Asset("PickupSpawnEffect");
			PickupSpawnEffect effect = effectObject.AddComponent<PickupSpawnEffect>();
			SceneFields.Set(effect, "audioClip", PrefabAssets.Sound(effectObject, "Sound", "event:/spawn/pickup"));

			foreach (WeaponName weapon in new[] { WeaponName.CHAINSAW, WeaponName.SHOTGUN, WeaponName.ASSAULT_RIFLE, WeaponName.FLAMETHROWER, WeaponName.GRENADE_LAUNCHER, WeaponName.RAILGUN })
			{
				// The name takes the enum text as is, so WeaponName.ASSAULT_RIFLE gives
				// PickUpASSAULT_RIFLE.
				SceneFields.Set(PickUp("PickUp" + weapon, effect), "weapon", weapon);
			}
			Items(PickUp("RifleRounds", effect), InventoryItem.RIFLE_ROUND, 30);
			Items(PickUp("ShotgunShells", effect), InventoryItem.SHOTGUN_SHELL, 10);
			foreach (InventoryItem key in keys)
			{
				// Key names drop the underscores, so RED_KEY gives REDKEY, and the message is the
				// item's display string.
				GenericPickUp pickUp = Items(PickUp(key.ToString().Replace("_", string.Empty), effect), key, 1);
				SceneFields.Set(pickUp, "message", Inventory.ItemToDisplayString(key));
			}
			Items(PickUp("DoubleJumpUpgrade", effect), InventoryItem.DOUBLE_JUMP_UPGRADE, 1);
			// Health restores 25; BigHealth restores 100 and sets exceed100, which the plain
			// health pickup leaves unset.
			SceneFields.Set(PickUp("Health", effect), "health", 25f);
			GenericPickUp bigHealth = PickUp("BigHealth", effect);
			SceneFields.Set(bigHealth, "health", 100f);
			SceneFields.Set(bigHealth, "exceed100", true);
			SceneFields.Set(PickUp("Armor", effect), "armor", 50f);
		}

		/// <summary>
		/// Uses NewSpawn directly rather than Object, because it needs the Spawn to attach the
		/// effect. The 12x12 box is raised 6 and the 8x8 art is bottom-centred, so the pickup rests
		/// on its position.
		/// </summary>
		private static GenericPickUp PickUp(string name, SpawnEffect effect)
		{
			Spawn spawn = PrefabAssets.NewSpawn(name, "pickups", true);
			spawn.spawnEffect = effect;
			GameObject go = spawn.gameObject;
			PrefabAssets.Box(go, new Vector2(12f, 12f), new Vector2(0f, 6f), true);
			PrefabAssets.Art(go, 8, 8, 0.5f, 0f);
			GenericPickUp pickUp = go.AddComponent<GenericPickUp>();
			SceneFields.Set(pickUp, "pickUpSound", PrefabAssets.Sound(go, "PickUpSound", "event:/objects/pickup"));
			return pickUp;
		}

		/// <summary>
		/// Sets a single-entry items list and returns the same pickup, so calls can nest as they do
		/// for the keys.
		/// </summary>
		private static GenericPickUp Items(GenericPickUp pickUp, InventoryItem item, int amount)
		{
			SceneFields.Set(pickUp, "items", new[] { new Inventory.AmountConfig(item, amount) });
			return pickUp;
		}
	}
}

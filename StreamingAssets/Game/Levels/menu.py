# The game menu. ButcherMenuRunner runs this script once when the menu first wakes (onGenerateMenu)
# and again on every show (onShowMenu), with args = [SubMenu top, ButcherMenuRunner.ScriptCallbacks].
# The pages are SubMenus added under the top menu; adding a page under an existing name replaces it.
# The level browser and the save slots are pages of the scene; the leaderboard, the skull trophies
# and the controls help are widgets of the scene that the pages built here show inside them.
from System import Action, Array, Int32
from UnityShared.Menu import KeySetting

top = args[0]
callbacks = args[1]
game = GameManager.Instance

browser_page = top.transform.Find("Inside/LevelBrowserPage").GetComponent[SubMenu]()
browser = browser_page.GetComponentInChildren[LevelBrowser](True)
saves_page = top.transform.Find("Inside/SaveSlotsPage").GetComponent[SubMenu]()
leaderboard = top.GetComponentInChildren[Leaderboard](True)
trophies = top.GetComponentInChildren[SkullTrophies](True)
controls_slider = top.GetComponentInChildren[ControlsSlider](True)

# The hideouts of the base game in the level browser: key, name, and levels (name, caption, speedrun).
HIDEOUTS = [
	("gate", "Gate", [("gate1", "Gate 1", True)]),
]

pages = []


def detach(widget):
	# Back on the canvas and hidden, so that replacing the page that showed it does not destroy it.
	widget.gameObject.SetActive(False)
	widget.transform.SetParent(top.transform, False)


for widget in (leaderboard, trophies, controls_slider):
	detach(widget)


def attach(page, widget):
	widget.transform.SetParent(page.transform, False)
	widget.gameObject.SetActive(True)


def add_page(parent, name, title):
	page = parent.AddSubMenu(name)
	if title:
		page.AddLabel(title)
	pages.append(page)
	return page


def add_button(page, caption, action):
	return page.AddButton(caption, MenuCallback(Action(action)))


def add_back(page):
	page.AddButton("Back", "back")


def add_page_button(page, caption, target):
	add_button(page, caption, lambda: target.Activate())


def difficulties():
	result = [Difficulty.CASUAL, Difficulty.HARD, Difficulty.HARDER, Difficulty.THE_HARDEST]
	if SaveGame.saveData.isSecretDifficultyActivated:
		result.append(Difficulty.IMPOSSIBLE)
	return result


def add_difficulty_buttons(page, choose):
	for difficulty in difficulties():
		add_button(page, SaveGame.DifficultyToString(difficulty), lambda d=difficulty: choose(d))


# Main menu actions

def can_continue():
	data = SaveGame.saveData
	return data.currentPackage == "" and data.currentLevel != "" and GamePackage.baseGame.LevelExists(data.currentLevel)


def continue_game():
	game.ResetCountingTime()
	game.StartGame(GamePackage.baseGame, SaveGame.saveData.currentLevel, SaveGame.saveData.gameTime)


def start_new_game(difficulty):
	SaveGame.saveData.storyDifficulty = difficulty
	game.ResetGame()
	game.ResetCountingTime()
	game.RunGameIntro()


def show_level_browser(parent, hideout):
	browser_page.SetParent(parent)
	browser.SetMode(LevelBrowser.Mode.MENU)
	browser_page.Activate()
	browser.PrepareSlide()
	if hideout:
		browser.Select(hideout)


def show_save_slots(parent):
	saves_page.SetParent(parent)
	saves_page.Activate()


def choose_level(package, hideout, level, can_speedrun):
	detach(leaderboard)
	page = add_page(browser_page, "level", browser.GetLevelDisplayParameters(package, level).levelCaption)
	add_difficulty_buttons(page, lambda d: browser.StartLevel(d, package, hideout, level))
	if can_speedrun:
		add_button(page, "Speedrun", lambda: browser.StartSpeedrun(hideout, level))
		leaderboard.ShowForLevel(browser, package, level)
		attach(page, leaderboard)
	add_back(page)
	page.Activate()


# Options and controls, in the main menu and in the pause menu

def add_checkbox(page, caption, setting):
	page.AddCheckbox(caption, BoolSetting(setting))


def add_percent(page, caption, setting):
	page.AddValueSetting(caption, NormalizedSetting(setting, 0.01))


def build_options(parent):
	options = add_page(parent, "options", "Options")

	video = add_page(options, "options_video", "Video")
	if Screen.resolutions.Length > 0:
		video.AddValueSetting("Resolution", ResolutionSetting(Action[Resolution](Config.ApplyVideoSettings)))
	video.AddValueSetting("Display", DisplayNumberSetting(Action[Display, Int32](lambda display, index: display.Activate())))
	add_checkbox(video, "Windowed", Config.windowed)
	video.AddValueSetting("Screen shrink", IntRangeSetting(Config.screenShrink, 0, 5))
	add_percent(video, "Contrast", Config.contrast)
	add_checkbox(video, "CRT effect", Config.crtEffect)
	add_checkbox(video, "Decals", Config.visualDecals)
	add_checkbox(video, "Hurt flash", Config.hurtFlash)
	add_checkbox(video, "Low health overlay", Config.lowHealthOverlay)
	add_back(video)

	audio = add_page(options, "options_audio", "Audio")
	add_percent(audio, "Sound volume", Config.audioVolume)
	add_percent(audio, "Music volume", Config.musicVolume)
	add_back(audio)

	gameplay = add_page(options, "options_gameplay", "Gameplay")
	add_checkbox(gameplay, "Switch to new weapon", Config.switchToNewWeapon)
	add_checkbox(gameplay, "Switch weapon on no ammo", Config.autoSwitchWeaponsOnNoAmmo)
	add_checkbox(gameplay, "Mouse wheel changes weapon", Config.wheelForWeaponChange)
	add_checkbox(gameplay, "Clear blood after respawn", Config.clearBloodAfterRespawn)
	add_checkbox(gameplay, "Gamepad mode", Config.gamepadMode)
	add_checkbox(gameplay, "Menu navigation with gamepad", Config.menuNavigateWithGamepad)
	add_checkbox(gameplay, "Debug info", Config.debugInfo)
	add_back(gameplay)

	add_page_button(options, "Video", video)
	add_page_button(options, "Audio", audio)
	add_page_button(options, "Gameplay", gameplay)
	add_back(options)
	return options


KEYBOARD = [
	("Keyboard movement", [
		("Walk left", Config.playerWalkLeft), ("Walk right", Config.playerWalkRight),
		("Jump", Config.playerJump), ("Jump off", Config.playerJumpOff),
		("Interact", Config.playerInteract), ("Suicide", Config.playerSuicide)]),
	("Keyboard weapons", [
		("Fire", Config.playerFire), ("Melee", Config.playerMelee),
		("Next weapon", Config.playerNextWeapon), ("Previous weapon", Config.playerPrevWeapon)]),
	("Weapon keys", [
		("Chainsaw", Config.playerChainsaw), ("Shotgun", Config.playerShotgun),
		("Rifle", Config.playerRifle), ("Flamethrower", Config.playerFlamethrower),
		("Grenade launcher", Config.playerGrenadeLauncher), ("Railgun", Config.playerRailgun)]),
]

GAMEPAD = [
	("Gamepad movement", [
		("Walk left", Config.player1WalkLeft), ("Walk right", Config.player1WalkRight),
		("Jump", Config.player1Jump), ("Jump off", Config.player1JumpOff),
		("Swim up", Config.player1SwimUp), ("Swim down", Config.player1SwimDown)]),
	("Gamepad aim", [
		("Aim left", Config.player1AimLeft), ("Aim right", Config.player1AimRight),
		("Aim up", Config.player1AimUp), ("Aim down", Config.player1AimDown)]),
	("Gamepad actions", [
		("Fire", Config.player1Fire), ("Melee", Config.player1Melee),
		("Interact", Config.player1Interact), ("Previous weapon", Config.player1PrevWeapon),
		("Next weapon", Config.player1NextWeapon), ("Suicide", Config.player1Suicide)]),
]


def build_controls(parent):
	controls = add_page(parent, "controls", "Controls")
	attach(controls, controls_slider)
	controls_slider.ShowPage(1 if Config.gamepadMode.Value else 0)
	for index, (title, entries) in enumerate(KEYBOARD):
		page = add_page(controls, "controls_keyboard_" + str(index), title)
		for caption, setting in entries:
			page.AddValueSetting(caption, KeySetting[GameKeyGroup](setting, caption, KeySettingMode.KEY_SETTING))
		add_back(page)
		add_page_button(controls, title, page)
	for index, (title, entries) in enumerate(GAMEPAD):
		page = add_page(controls, "controls_gamepad_" + str(index), title)
		for caption, setting in entries:
			page.AddGamepadSetting(caption, KeySetting[GameKeyGroup](setting, caption, KeySettingMode.GAMEPAD))
		if index == 1:
			add_percent(page, "Walking deadzone", Config.player1WalkingDeadzone)
			add_percent(page, "Jumping deadzone", Config.player1JumpingDeadzone)
		add_back(page)
		add_page_button(controls, title, page)
	if any(pad.name != "" for pad in GameManager.detectedPads):
		add_button(controls, "Calibrate gamepad", lambda: GameMenu.ProbeIgnoredJoystickKeys(GameManager.GetPreferredJoystickConfig()))
	add_back(controls)
	return controls


# The two menus

def build_main():
	main = add_page(top, "main", None)
	if can_continue():
		add_button(main, "Continue", continue_game)
	new_game = add_page(main, "new_game", "New game")
	add_difficulty_buttons(new_game, start_new_game)
	add_back(new_game)
	add_page_button(main, "New game", new_game)
	add_button(main, "Level browser", lambda: show_level_browser(main, None))
	add_button(main, "Level editor", lambda: game.EditEmptyLevel())
	add_button(main, "Generated arena", lambda: game.StartGeneratedArena())
	add_page_button(main, "Options", build_options(main))
	add_page_button(main, "Controls", build_controls(main))
	add_button(main, "Save slots", lambda: show_save_slots(main))
	add_button(main, "Quit", Application.Quit)
	attach(main, trophies)
	trophies.UpdateSkulls()
	return main


def resume():
	game.SetPaused(False)


def quit_to_menu():
	game.State = GameState.MAIN_MENU


def build_pause():
	pause = add_page(top, "pause", "Paused")
	add_button(pause, "Resume", resume)
	add_page_button(pause, "Options", build_options(pause))
	add_page_button(pause, "Controls", build_controls(pause))
	add_button(pause, "Quit to menu", quit_to_menu)
	pause.SetAction("back", Action(resume))
	return pause


def on_show_menu(data):
	in_game = data is not None and data.isInGame
	shown = build_pause() if in_game else build_main()
	browser.onLevelChoose = Action[IGamePackage, str, str, bool](choose_level)
	for page in pages:
		page.gameObject.SetActive(False)
	shown.Activate()
	if not in_game and data is not None:
		if data.showLevelBrowser:
			show_level_browser(shown, data.browserHideoutName)
		elif data.switchSaveSlot:
			show_save_slots(shown)


def apply_windowed(value):
	# The resolution in use, not Screen.currentResolution (the desktop's mode).
	Config.ApplyVideoSettings(Resolution(width=Screen.width, height=Screen.height, refreshRate=Screen.currentResolution.refreshRate))


def on_generate_menu():
	for key, name, levels in HIDEOUTS:
		shown = [LevelBrowser.LevelDisplayParameters(hideoutName=key, levelName=level, levelCaption=caption.upper(), canSpeedrun=speedrun)
			for level, caption, speedrun in levels if GamePackage.baseGame.LevelExists(level)]
		if shown:
			config = LevelBrowser.HideoutConfig()
			config.hideoutName = key
			config.hideoutDisplayName = name.upper()
			config.levels = Array[LevelBrowser.LevelDisplayParameters](shown)
			browser.AddHideout(config)
	Config.windowed.onChange += apply_windowed


def create_difficulty_select(name, parent, choose, back):
	# For DLC menu scripts: the difficulty page under parent, shown at once; back, if given, is the
	# page's back action.
	page = add_page(parent, name, name)
	add_difficulty_buttons(page, choose)
	if back is not None:
		page.SetAction("back", back)
	add_back(page)
	page.Activate()


def on_load_dlc(packages):
	# Each DLC's own menu script adds its hideouts before the browser is initialized.
	data = ButcherMenuRunner.DLCConfigData()
	data.levelBrowser = browser
	data.mainMenu = top
	data.api = ButcherMenuRunner.DLCMenuApi()
	data.api.CreateDifficultySelect = Action[str, SubMenu, Action[Difficulty], Action](create_difficulty_select)
	for package in packages:
		package.RunScript("menu", data)
	browser.Initialize()


callbacks.onGenerateMenu = Action(on_generate_menu)
callbacks.onLoadDLC = Action[Array[GamePackage]](on_load_dlc)
callbacks.onShowMenu = Action[object](on_show_menu)

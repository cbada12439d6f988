# menu_demo, the level that runs behind the main menu: it starts the main menu's music, the track
# the intro starts, so that a level's music does not play on after QUIT TO MENU.
# Runs with args = [LevelAPI, ScriptCallbacks].
from System import Action

level = args[0]
callbacks = args[1]


def start():
	level.Music.Play("menu/main_menu")


callbacks.start = Action(start)

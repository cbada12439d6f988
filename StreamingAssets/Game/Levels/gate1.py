# gate1, the story's only level: the player walks from the start to the exit at the right wall of
# the room, and the level ends there. Runs with args = [LevelAPI, ScriptCallbacks].
from System import Action

level = args[0]
callbacks = args[1]

# The exit, in pixels: the room's right wall stands at x 480.
EXIT_X = 440

done = [False]


def start():
	level.Music.Play("levels/gate1")


def update():
	player = level.player
	if done[0] or player is None or player.IsDead:
		return
	if player.transform.position.x >= EXIT_X:
		done[0] = True
		if SaveGame.GetContextMode() == SaveContextMode.LIVE:
			# The story's last level: its stats are kept, the game is marked completed and saved, and the
			# outro ends the story.
			level.SaveLevelStatsManually()
			SaveGame.saveData.isGameCompleted = True
			SaveGame.Save()
			GameManager.Instance.RunOutro()
		else:
			# Played from the level browser, as a speedrun or from the editor, it ends as any level does.
			level.NextLevel("gate1")


callbacks.start = Action(start)
callbacks.update = Action(update)

# gate1, the first level of the story: the player walks from the start to the exit at the right
# wall of the room, and the level ends there. Runs with args = [LevelAPI, ScriptCallbacks].
from System import Action

level = args[0]
callbacks = args[1]

# The exit, in pixels: the room's right wall stands at x 480.
EXIT_X = 440
# gate1 is the only level of the story so far, so the story goes on with it again.
NEXT_LEVEL = "gate1"

done = [False]


def start():
	level.Music.Play("levels/gate1")


def update():
	player = level.player
	if done[0] or player is None or player.IsDead:
		return
	if player.transform.position.x >= EXIT_X:
		done[0] = True
		level.NextLevel(NEXT_LEVEL)


callbacks.start = Action(start)
callbacks.update = Action(update)

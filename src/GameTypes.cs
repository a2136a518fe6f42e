/*
 * The small shared types of the game: car groups, race and menu states, input methods, fade
 * directions, and one lap time collected for the game centre.
 */
using System;

// Gui.ToggleCarCategory maps 0 to 3 to the groups that start at cars 0, 10, 20 and 25.
public enum CarCategory
{
	Monster_Trucks,
	Rat_Buggies,
	Heavy_Trucks,
	Busses
}

public enum RaceStatus
{
	MENU,
	COUNTDOWN,
	STARTED,
	PAUSED,
	FINISHED
}

public enum RaceMode
{
	CUP,
	FREEDRIVE
}

public enum MenuState
{
	MAIN,
	GAME,
	PAUSE,
	NO_ACTION,
	CUP_SELECTION,
	RACE_OVER
}

// In the cycle order of InputManager.ToggleInputMethod.
public enum InputMethod
{
	FOUR_BUTTONS,
	ACCELEROMETER,
	CURSOR_KEYS,
	FLING_STEER_LEFT,
	FLING_STEER_RIGHT
}

public enum FadeDirection
{
	OFF,
	IN,
	OUT
}

[Serializable]
public class GameCenterHighscore
{
	public float time;
	public string ladder;
}
